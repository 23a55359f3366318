namespace SolriVex.DocumentManagement.Models
{
    using System;
    using System.IO;

    /// <summary>
    /// An ETag is an opaque identifier assigned by a web server to a specific version of
    /// a resource found at a URL. If the resource representation at that URL ever changes,
    /// a new and different ETag is assigned.
    /// https://developer.mozilla.org/en-US/docs/Web/HTTP/Headers/ETag
    /// </summary>
    public class ETagHelper
    {
        /// <summary>
        /// TimeOnly and CreationTime leave size null, so the tag changes only when the last write
        /// time does. The client's cached copies carry the server's Last-Modified as their write
        /// time, so a copy's tag equals the one the server built from its own file: Contents and
        /// Attachment (the copy of a served file) match FileName (the server's file), and
        /// CreationTime (a cached email, whose creation time the client resets on each use) matches
        /// the server's time-only email tag.
        /// </summary>
        public static string CreateETag(string filePath, EtagBasis basis)
        {
            var info = new FileInfo(filePath);
            // Milliseconds are never included here, so two writes within the same second with
            // equal size give the same tag.
            return CreateETag(info.LastWriteTimeUtc, false, basis == EtagBasis.TimeOnly || basis == EtagBasis.CreationTime ? (long?)null : info.Length);
        }

        public static string CreateETag(DateTime date, bool includeMiliseconds = false, long? size = null)
        {
            string format;
            // Unspecified times are formatted as given; Local and Utc are converted to UTC and
            // suffixed Z, e.g. "2020-01-02 03:04:05Z 1024".
            if (date.Kind == DateTimeKind.Unspecified)
            {
                format = includeMiliseconds ? "yyyy-MM-dd HH:mm:ss.ffff" : "yyyy-MM-dd HH:mm:ss";
            }
            else
            {
                format = includeMiliseconds ? "yyyy-MM-dd HH:mm:ss.ffffZ" : "yyyy-MM-dd HH:mm:ssZ";
                date = date.ToUniversalTime();
            }

            // The result is wrapped in double quotes, as HTTP ETag values require.
            return string.Format("\"{0}{1}\"", date.ToString(format), size.HasValue ? " " + size.Value.ToString() : "");
        }
    }

    public enum EtagBasis
    {
       TimeAndSize,
       TimeOnly,
       Contents,
       CreationTime,
       FileName,
       Attachment
    }
}
