using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace SolriVex.DMS.FileUpload
{
    /// <summary>
    /// Reads a multipart upload: application/json parts are kept in memory as the metadata, every other
    /// part is written to a new file under the root folder.
    /// </summary>
    public abstract class MultiPartFileUploadProvider : MultipartStreamProvider
    {
        private readonly string _root;
        protected readonly List<string> FileList = new List<string>();
        protected readonly List<MemoryStream> JsonParts = new List<MemoryStream>();

        protected MultiPartFileUploadProvider(string root)
        {
            _root = root;
        }

        public override Stream GetStream(HttpContent parent, HttpContentHeaders headers)
        {
            if (headers.ContentType != null && headers.ContentType.MediaType == "application/json")
            {
                var json = new MemoryStream();
                JsonParts.Add(json);
                return json;
            }
            var path = Path.Combine(_root, Path.GetRandomFileName());
            FileList.Add(path);
            return File.Create(path);
        }

        public abstract object GetFileUploadObj();
    }

    public class MultiPartFileUploadProvider<T> : MultiPartFileUploadProvider
    {
        public MultiPartFileUploadProvider(string root) : base(root)
        {
        }

        public override object GetFileUploadObj()
        {
            var json = JsonParts.FirstOrDefault();
            return new FileUpload<T>
            {
                MetaData = json == null ? default(T) : JsonConvert.DeserializeObject<T>(System.Text.Encoding.UTF8.GetString(json.ToArray())),
                FileList = FileList
            };
        }
    }
}
