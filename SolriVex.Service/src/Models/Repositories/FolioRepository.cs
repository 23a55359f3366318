using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using SolriVex.Common.Enums;
using SolriVex.Models.Folio;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Service.Controllers;
using SolriVex.Web.Helpers;

namespace SolriVex.Service.Models.Repositories
{
    /// <summary>
    /// Reads folios (file documents) through the practice system's folio search, and hands out
    /// signed URLs for them.
    /// </summary>
    public class FolioRepository
    {
        public List<Folio> Get(int? folioNo, string fileInd, int? fileNo, string author, int maxRecords, string filterUser, string filterUserCwa)
        {
            return new FoliosManager().SearchByVarious(folioNo, fileInd, fileNo, author, maxRecords, filterUser, filterUserCwa)
                .AsEnumerable().Select(ToModel).ToList();
        }

        /// <summary>
        /// The folio when the user may see it, else null. The authorisation time is not used.
        /// </summary>
        public Folio Get(int folioNo, string user, TimeSpan authorizeTime)
        {
            return Get(folioNo, null, null, null, 0, user, null).FirstOrDefault();
        }

        /// <summary>
        /// The address of SignedURLController's folio attachment at the host the request came to, signed for the folio
        /// and the user for the service's authorisation time.
        /// </summary>
        public string GetFolioSignedURL(string requestUri, int folioNo, string user)
        {
            return Sign(Route(new Uri(requestUri), SignedURLController.AttachmentRoute), folioNo, user, Constants.UrlAuthorizeTime).AbsoluteUri;
        }

        /// <summary>
        /// The folio that the signed URL was handed out for (0: an upload URL), while its record holds; else null.
        /// </summary>
        public int? GetSignedURLFolio(Uri signedUrl)
        {
            try
            {
                return new FoliosManager().GetSignedURLFolio(signedUrl.AbsoluteUri);
            }
            catch (ServiceException)
            {
                return null;
            }
        }

        /// <summary>
        /// The matter's folios that the user may see through client web access; Url is set only for
        /// folios with an attachment.
        /// </summary>
        public IEnumerable<FolioDTO> GetMatterFolios(int matterNo, string user)
        {
            return new FoliosManager().SearchByVarious(null, "M", matterNo, null, 0, null, user).AsEnumerable()
                .Select(r => new FolioDTO(r.Field<int>("Folio_No"), r.Field<string>("wt_summary"), r.Field<DateTime>("mfo_date_crt"),
                    r.Field<string>("fs_storage") ?? "", r.Field<string>("mfo_author"),
                    r.Field<string>("wt_attachments") == "Y" ? r.Field<int>("Folio_No").ToString() : null));
        }

        /// <summary>
        /// The address at which the user may upload folios into the container until the authorisation
        /// time passes: SignedURLController's upload at the host the request came to, naming the container
        /// and the user, signed as a folio's signed URL is (for no folio yet, number 0).
        /// </summary>
        public Uri GetUploadUrl(FolioContainerType containerType, int containerId, string user, TimeSpan authorizeTime)
        {
            var upload = Route(HttpContext.Current.Request.Url, SignedURLController.UploadRoute)
                .AddQueryParam("fileInd", containerType.GetCode()).AddQueryParam("fileNo", containerId.ToString()).AddQueryParam("user", user);
            return Sign(upload, 0, user, authorizeTime);
        }

        /// <summary>The service's route at the scheme, host and port of the request.</summary>
        private static Uri Route(Uri request, string route)
        {
            return new Uri(request, VirtualPathUtility.ToAbsolute("~/" + route));
        }

        /// <summary>
        /// The folio's stored attachment (its latest storage record), or null when it has none.
        /// </summary>
        public DmsDataSet.FolioDocumentRow GetAttachment(int folioNo)
        {
            return new FoliosStorageManager().SearchByFolio(folioNo).FolioDocument.LastOrDefault();
        }

        /// <summary>
        /// The URL with a random signature added, recorded against the folio and the user; the record
        /// holds for the authorisation time in whole hours, which the signed URL's check reads.
        /// </summary>
        private static Uri Sign(Uri url, int folioNo, string user, TimeSpan authorizeTime)
        {
            var signature = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(signature);
            var signedUrl = new Uri(url.AddQueryParam("signature", Convert.ToBase64String(signature)).AbsoluteUri);
            new FoliosManager().CreateSignedURL(folioNo, signedUrl.AbsoluteUri, (int)Math.Ceiling(authorizeTime.TotalHours), user);
            return signedUrl;
        }

        private static Folio ToModel(DataRow r)
        {
            return new Folio
            {
                FolioNo = r.Field<int>("Folio_No"),
                ChangeUser = r.Field<string>("mfo_act_user"),
                ChangeDate = r.Field<DateTime>("mfo_act_date"),
                FileInd = r.Field<string>("mfo_file_ind"),
                FileNo = r.Field<int>("mfo_matter"),
                DateOfWriting = r.Field<DateTime>("mfo_date_crt"),
                Precis = r.Field<string>("wt_summary") ?? "",
                ClientWebAccessFlag = r.Field<string>("mfo_client_web_access") == "Y",
                Author = r.Field<string>("mfo_author"),
                DocumentTemplate = r.Field<string>("mfo_type"),
                DerivedValues = new FolioDerivedValues
                {
                    VersionNo = r.Field<int?>("mfo_ver_no") ?? 0,
                    OriginalVersionNo = r.Field<int?>("mfo_orig_fol_no") ?? 0,
                    HasAttachment = r.Field<string>("wt_attachments") == "Y",
                    AttachmentFileExtension = r.Field<string>("fs_storage"),
                    AttachmentServer = r.Field<string>("fs_server")
                }
            };
        }
    }
}
