using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Hosting;
using System.Web.Http;
using Independentsoft.Msg;
using SolriVex.DMS.FileUpload;
using SolriVex.DMS.Models;
using SolriVex.DMS.Tools;
using SolriVex.DocumentManagement.Helpers;
using SolriVex.DocumentManagement.Models;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.DMS.Controllers
{
    /// <summary>
    /// Folios and their stored files (DmsClient's and DmsClientUI's folio calls). An upload comes as its metadata and
    /// its one file (FileUpload), the file in App_Data until it is stored; above 2 GiB the clients send it in chunks,
    /// which are joined (Join) and stored with the last.
    /// </summary>
    [RoutePrefix("api/folios")]
    public class FoliosController : ApiController
    {
        private readonly FoliosRepository _repository = new FoliosRepository();

        private string UserId => User.Identity.Name;

        private string IfNoneMatch => Request.Headers.IfNoneMatch.FirstOrDefault()?.Tag;

        /// <summary>
        /// A new folio, with its attachment when a file comes with it; a folio that has a number already (Id) gets
        /// the file as its attachment. Answers the folio's address; 403 when the user may not file on the folio's file
        /// (a client web user only on the matters it sees). In chunks, each is answered with the folio's address: a
        /// new folio's chunks carry no number (the clients send the model of the first again, its number 0 and its
        /// change date stamped once for the upload), so they are joined on the user and that change date; the folio is
        /// made with the first chunk and given its file with the last.
        /// </summary>
        [HttpPost, Route("")]
        public HttpResponseMessage Post(FileUpload<Folio> upload)
        {
            var folio = upload.MetaData;
            folio.HasAttachment = upload.FileList.Count > 0;
            if (folio.HasAttachment && string.IsNullOrWhiteSpace(folio.AttachmentFileExtension))
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "The attachment's file extension is missing.");
            }

            int folioNo = folio.Id;
            var filed = folioNo > 0 ? new FoliosManager().GetFoliosRecord(folioNo).Folios[0] : null;
            if (!new AuthorisationRepository().UserIsAuthorisedToAssociateFolio(UserId, filed?.mfo_file_ind ?? folio.FileInd, filed?.mfo_matter ?? folio.FileNo))
            {
                return Request.CreateErrorResponse(HttpStatusCode.Forbidden, "You do not have permission to perform this operation");
            }
            string file = upload.FileList.FirstOrDefault();
            if (folioNo == 0 && folio.FileChunkNo > 0)
            {
                string sender = Uri.EscapeDataString(UserId) + "_" + folio.ChangeDate.Ticks + "_";
                if (folio.FileChunkNo > 1)
                {
                    string buffer = Directory.GetFiles(Chunks, sender + "Fno_*__" + (folio.FileChunkNo - 1)).SingleOrDefault() ?? MissingChunk(folio.FileChunkNo);
                    folioNo = int.Parse(Path.GetFileName(buffer).Substring(sender.Length + 4).Split('_')[0]);
                }
                else
                {
                    folio.HasAttachment = false;
                    folioNo = _repository.AddFolioSkippingConstraintChecks(folio, UserId, null);
                }
                file = Join(sender + "Fno_" + folioNo, file, folio.FileChunkNo, folio.FileChunkLast);
                if (file != null)
                {
                    _repository.AddAttachment(folioNo, folio, file, UserId);
                }
            }
            else if (folioNo > 0)
            {
                file = Join("Fno_" + folioNo, file, folio.FileChunkNo, folio.FileChunkLast);
                var refused = file == null ? null : Attach(folioNo, file, folio.AttachmentFileExtension, folio.OverrideFileName,
                    folio.AttachmentClientWebAccessVisible, folio.AttachmentCheckSum, folio.AttachmentMailSentOn);
                if (refused != null) return refused;
            }
            else
            {
                folioNo = _repository.AddFolioSkippingConstraintChecks(folio, UserId, file);
            }
            var response = Request.CreateResponse(HttpStatusCode.Created, new FolioCreated(folioNo));
            response.Headers.Location = new Uri(Request.RequestUri, RequestContext.VirtualPathRoot.TrimEnd('/') + "/api/folios/" + folioNo);
            return response;
        }

        [HttpPut, Route("{id:int}")]
        public void Put(int id, Folio folio)
        {
            _repository.UpdateFolio(id, folio, UserId);
        }

        /// <summary>The attachment (chunk by chunk above 2 GiB), or only its headers when the caller's ETag matches.</summary>
        [HttpGet, Route("{id:int}/attachment/{chunk:int=0}")]
        public HttpResponseMessage GetAttachment(int id, int chunk)
        {
            var info = new FoliosStorageManager().GetFolioInfoForDms(id, UserId);
            if (info == null || !File.Exists(info.AttachmentFileLocation))
            {
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, $"Folio {id} has no attachment.");
            }
            if (!PathHelper.IsFolioPathForThisDatabase(info.AttachmentFileLocation, info.AttachmentFileStatus ?? ""))
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, PathHelper.FormatInvalidDatabaseErrorMessage(id));
            }
            return FileTransferHelper.CreateFileTransferResponse(info.AttachmentFileLocation, id, chunk, info.AttachmentFileName, false, IfNoneMatch);
        }

        /// <summary>Gives a folio without one its attachment (in chunks: with the last).</summary>
        [HttpPost, Route("{id:int}/attachment")]
        public HttpResponseMessage AddAttachment(int id, FileUpload<AddAttachmentRequest> upload)
        {
            var request = upload.MetaData;
            string file = Join("Fno_" + id, upload.FileList.Single(), request.FileChunkNo, request.FileChunkLast);
            return (file == null ? null : Attach(id, file, request.AttachmentFileExtension, request.AttachmentFileName,
                request.AttachmentClientWebAccessVisible, request.AttachmenCheckSum, request.AttachmentMailSentOn)) ?? Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>Stores the file as the attachment of a folio that has none; else the refusal.</summary>
        private HttpResponseMessage Attach(int id, string file, string extension, string fileName, bool clientWebAccess, string checksum, DateTime? mailSentOn)
        {
            new FoliosManager().GetFoliosRecord(id);
            if (FoliosRepository.GetAttachment(id) != null)
            {
                return Request.CreateErrorResponse(HttpStatusCode.Conflict, $"Folio {id} already has an attachment.");
            }
            _repository.AddAttachment(id, file, extension, fileName, clientWebAccess, checksum, mailSentOn, null, UserId);
            return null;
        }

        /// <summary>Deletes the attachment and its storage record, as last read (If-Match: the ETag of its change date).</summary>
        [HttpDelete, Route("{id:int}/attachment")]
        public HttpResponseMessage DeleteAttachment(int id)
        {
            var attachment = FoliosRepository.GetAttachment(id);
            if (attachment == null)
            {
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, $"Folio {id} has no attachment.");
            }
            if (!Matches(attachment.fs_act_date))
            {
                return Request.CreateErrorResponse(HttpStatusCode.PreconditionFailed, "The folio attachment was changed by another user.");
            }
            var delete = new DeleteDataSet();
            delete.Delete.AddDeleteRow(attachment.fs_id, attachment.fs_act_date, UserId);
            new FoliosStorageManager().DeleteFolioStorage(delete);
            File.Delete(attachment.fs_locator);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>Drops the server's copy of a downloaded chunk.</summary>
        [HttpDelete, Route("{id:int}/DeleteTempBufferName/{chunk:int}")]
        public void DeleteTempBufferName(int id, int chunk)
        {
            File.Delete(HostingEnvironment.MapPath("~/App_Data/") + "Fno_" + id + "__" + chunk);
        }

        /// <summary>
        /// Checks the attachment out to the caller's user at the caller's folder and file name, answering the file
        /// (or only its name when it is not to be downloaded).
        /// </summary>
        [HttpPost, Route("{id:int}/CheckOutAttachment")]
        public HttpResponseMessage CheckOut(int id, CheckOutAttachmentRequest request)
        {
            var info = new FoliosStorageManager().GetFolioInfoForDms(id, UserId);
            var attachment = FoliosRepository.GetAttachment(id);
            if (info == null || attachment == null)
            {
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, $"Folio {id} has no attachment.");
            }
            string fileName = string.IsNullOrWhiteSpace(request.ClientCheckOutFileName) ? info.AttachmentFileName : request.ClientCheckOutFileName;
            new FoliosStorageManager().CheckoutDocument(attachment.fs_id, string.IsNullOrWhiteSpace(request.ClientUserId) ? UserId : request.ClientUserId,
                $"[{request.ClientMachineName}]{Path.Combine(request.ClientCheckOutDir, fileName)}", attachment.fs_storage, UserId);
            return FileTransferHelper.CreateFileTransferResponse(attachment.fs_locator, id, 0, fileName, !request.DownloadAttachment, IfNoneMatch);
        }

        /// <summary>Replaces the checked-out attachment with the caller's file and checks it in, as last read (in chunks: with the last).</summary>
        [HttpPut, Route("{id:int}/CheckInAttachment")]
        public HttpResponseMessage CheckIn(int id, FileUpload<CheckInAttachmentRequest> upload)
        {
            var request = upload.MetaData;
            var attachment = FoliosRepository.GetAttachment(id);
            if (attachment == null)
            {
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, $"Folio {id} has no attachment.");
            }
            if (ETagHelper.CreateETag(request.StorageRecordChangeDate) != ETagHelper.CreateETag(attachment.fs_act_date))
            {
                return Request.CreateErrorResponse(HttpStatusCode.PreconditionFailed, "The folio attachment was changed by another user.");
            }
            string file = Join("Fno_" + id, upload.FileList.Single(), request.FileChunkNo, request.FileChunkLast);
            if (file == null)
            {
                return Request.CreateResponse(HttpStatusCode.OK);
            }
            new FoliosStorageManager().Checkin(attachment.fs_id, UserId, DateTime.Now, new FileInfo(file).Length, null);
            File.Copy(file, attachment.fs_locator, true);
            File.Delete(file);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>Gives this folio (which has none) a copy of another folio's attachment.</summary>
        [HttpPost, Route("{id:int}/CopyAttachment")]
        public HttpResponseMessage CopyAttachment(int id, CopyAttachmentRequest request)
        {
            var source = FoliosRepository.GetAttachment(request.FromFolioId);
            if (source == null)
            {
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, $"Folio {request.FromFolioId} has no attachment.");
            }
            new FoliosManager().GetFoliosRecord(id);
            if (FoliosRepository.GetAttachment(id) != null)
            {
                return Request.CreateErrorResponse(HttpStatusCode.Conflict, $"Folio {id} already has an attachment.");
            }
            _repository.AddAttachment(id, source.fs_locator, source.fs_storage, source.fs_file_name, source.fs_client_web_access == "Y", source.fs_checksum,
                source.Isfs_mail_sent_onNull() ? (DateTime?)null : DateTime.Parse(source.fs_mail_sent_on),
                source.Isfs_mail_attachment_countNull() ? (int?)null : int.Parse(source.fs_mail_attachment_count), UserId, true);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// A .docx attachment that holds an older Word document (not a zip package) is renamed .doc, unless it is
        /// checked out, when the check has to wait.
        /// </summary>
        [HttpPost, Route("{id:int}/AttachmentDocxCheck")]
        public FolioAttachmentDocxResult AttachmentDocxCheck(int id)
        {
            var attachment = FoliosRepository.GetAttachment(id);
            if (attachment == null || !attachment.fs_storage.Equals("docx", StringComparison.OrdinalIgnoreCase) || IsZip(attachment.fs_locator))
            {
                return FolioAttachmentDocxResult.NoAction;
            }
            if (attachment.wt_checked_out == "Y")
            {
                return FolioAttachmentDocxResult.NeedsRetry;
            }
            var manager = new FoliosStorageManager();
            var stored = manager.GetFoliosStorageRecord(attachment.fs_id);
            var row = stored.Folios_Storage[0];
            row.fs_storage = "doc";
            row.fs_locator = Path.ChangeExtension(attachment.fs_locator, ".doc");
            File.Move(attachment.fs_locator, row.fs_locator);
            manager.UpdateFoliosStorage(stored, UserId);
            return FolioAttachmentDocxResult.Renamed;
        }

        /// <summary>The e-mail attachment's message: its file name and its attachments.</summary>
        [HttpGet, Route("{id:int}/emailinfo")]
        public OutlookMessageInfo GetEmailInfo(int id)
        {
            return EmailInfo(id, out _, out _);
        }

        /// <summary>The message's info and, unless the caller's ETag (its time) matches, its file.</summary>
        [HttpGet, Route("{id:int}/email")]
        public HttpResponseMessage GetEmail(int id)
        {
            var info = EmailInfo(id, out string path, out _);
            var time = File.GetLastWriteTimeUtc(path);
            bool cached = IfNoneMatch == ETagHelper.CreateETag(time, false, null);
            return FileTransferHelper.CreateFileTransferResponse(info, time, info.FileName, cached ? null : File.OpenRead(path));
        }

        /// <summary>One attachment of the message, by its number in the info's list.</summary>
        [HttpGet, Route("{id:int}/emailattachment/{number:int}")]
        public HttpResponseMessage GetEmailAttachment(int id, int number)
        {
            EmailInfo(id, out string path, out List<Attachment> attachments);
            if (number < 0 || number >= attachments.Count)
            {
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, $"The e-mail of folio {id} has no attachment {number}.");
            }
            string copy = Path.GetTempFileName();
            attachments[number].Save(copy, true);
            var data = new MemoryStream(File.ReadAllBytes(copy));
            File.Delete(copy);
            return FileTransferHelper.CreateFileTransferResponse(data, File.GetLastWriteTimeUtc(path), Path.GetFileName(attachments[number].FileName), false, IfNoneMatch, true);
        }

        private OutlookMessageInfo EmailInfo(int id, out string path, out List<Attachment> attachments)
        {
            var info = new FoliosStorageManager().GetFolioInfoForDms(id, UserId);
            if (info == null || !File.Exists(info.AttachmentFileLocation) || !info.AttachmentFileLocation.EndsWith(".msg", StringComparison.OrdinalIgnoreCase))
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, $"Folio {id} has no e-mail attachment."));
            }
            path = info.AttachmentFileLocation;
            attachments = new Message(path).Attachments;
            return new OutlookMessageInfo
            {
                FileName = info.AttachmentFileName,
                Attachments = attachments.Select((a, i) => new OutlookMessageAttachmentInfo { AttachmentNumber = i, FileName = Path.GetFileName(a.FileName), DisplayName = a.DisplayName }).ToList()
            };
        }

        private bool Matches(DateTime changeDate)
        {
            var ifMatch = Request.Headers.IfMatch.FirstOrDefault()?.Tag;
            return ifMatch == null || ifMatch == ETagHelper.CreateETag(changeDate);
        }

        /// <summary>Where the chunks of uploads are joined: the docs directory.</summary>
        private static string Chunks => Directory.CreateDirectory(DmsConfig.DocsDirectory).FullName;

        /// <summary>
        /// Joins a chunk (numbered from 1) to the upload's buffer, named as the clients name theirs: {name}__{n} once
        /// chunk n is in. Answers the joined file with the last chunk, else null; the file itself when the upload is
        /// not in chunks (number 0).
        /// </summary>
        private string Join(string name, string file, int chunkNo, bool last)
        {
            if (chunkNo < 1)
            {
                return file;
            }
            string buffer = Path.Combine(Chunks, name + "__" + chunkNo);
            if (chunkNo == 1)
            {
                File.Delete(buffer);
                File.Move(file, buffer);
            }
            else
            {
                string previous = Path.Combine(Chunks, name + "__" + (chunkNo - 1));
                if (!File.Exists(previous)) MissingChunk(chunkNo);
                using (var joined = new FileStream(previous, FileMode.Append))
                using (var chunk = File.OpenRead(file))
                {
                    chunk.CopyTo(joined);
                }
                File.Delete(file);
                File.Delete(buffer);
                File.Move(previous, buffer);
            }
            return last ? buffer : null;
        }

        private string MissingChunk(int chunkNo)
        {
            throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, $"Chunk {chunkNo - 1} of the upload is missing."));
        }

        private static bool IsZip(string path)
        {
            var head = new byte[2];
            using (var stream = File.OpenRead(path))
            {
                return stream.Read(head, 0, 2) == 2 && head[0] == 'P' && head[1] == 'K';
            }
        }
    }
}
