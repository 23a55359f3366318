/*
 * Describes one file through any of several sources: inline data, a URL, HTML, an S3 key and
 * bucket, or a template ID. It also carries the file's extension and name.
 */
namespace PelvaNix.SignIt.Client.Models
{
    public class FileParam
    {
        public string Data { get; set; }
        public string Extension { get; set; }
        public string Url { get; set; }
        public string Html { get; set; }
        public string S3FileKey { get; set; }
        public string S3BucketName { get; set; }
        public string TemplateId { get; set; }

        public string FileName { get; set; }
    }
}
