using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Web.Http;
using System.Xml.Linq;
using SolriVex.DMS.Models;
using SolriVex.DocumentManagement.Models;
using SolriVex.PracticeManagement.ApplicationService.Folios;

namespace SolriVex.DMS.Controllers
{
    /// <summary>The search in the documents this service keeps (FolioSearchHelper's in-document search).</summary>
    public class FoliosSearchController : ApiController
    {
        private static readonly string[] Operators = { "AND", "OR", "NOT", "NEAR" };

        /// <summary>
        /// The folios of this server that the request selects (file, dates, register types, template) whose
        /// document holds every word of the search text (its quotes, '*' and brackets dropped, the operators
        /// ignored), newest first.
        /// </summary>
        [HttpPost, Route("api/FoliosSearch")]
        public List<FolioSearchResult> Post(FolioSearchRequest request)
        {
            var words = request.SearchText.ToUpper().Split(new[] { ' ', '"', '*', '(', ')' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(w => !Operators.Contains(w)).ToList();
            var candidates = new FoliosStorageManager().GetStorageRecordsByServer(FoliosRepository.Server, request.DateFrom, request.DateTo,
                string.Join(",", request.RegisterTypes ?? new List<string>()), request.PrecedentType, request.FileInd, request.FileNo ?? 0,
                null, User.Identity.Name, 0);
            var results = new List<FolioSearchResult>();
            foreach (var folio in candidates)
            {
                var attachment = FoliosRepository.GetAttachment(folio.Folio_No);
                if (attachment == null || !File.Exists(attachment.fs_locator)) continue;
                string text = Text(attachment.fs_locator).ToUpper();
                if (words.All(text.Contains))
                {
                    results.Add(new FolioSearchResult { FolioNo = folio.Folio_No, DateCreated = folio.mfo_date_crt });
                    if (request.MaxRecords > 0 && results.Count >= request.MaxRecords) break;
                }
            }
            return results;
        }

        /// <summary>The text of a document: of an Office package its parts' text, else the file as text.</summary>
        private static string Text(string path)
        {
            try
            {
                using (var package = ZipFile.OpenRead(path))
                {
                    return string.Join(" ", package.Entries.Where(e => e.FullName.EndsWith(".xml"))
                        .Select(e => { using (var s = e.Open()) return XDocument.Load(s).Root.Value; }));
                }
            }
            catch (InvalidDataException)
            {
                return File.ReadAllText(path);
            }
        }
    }
}
