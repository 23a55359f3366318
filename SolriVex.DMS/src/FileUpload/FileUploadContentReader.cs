/*
 * Turns a non-multipart HTTP body into a FileUpload<T>: the body is read as T and wrapped with an
 * empty file list. The non-generic base lets callers that only know T at runtime invoke the reader
 * through a base-typed reference.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace SolriVex.DMS.FileUpload
{
    public abstract class FileUploadContentReader
    {
        public abstract Task<object> GetFileUploadObj(HttpContent content);
    }

    public class FileUploadContentReader<T> : FileUploadContentReader
    {
        public override Task<object> GetFileUploadObj(HttpContent content)
        {
            return content
                .ReadAsAsync<T>()
                .ContinueWith<object>(t =>
                    {
                        // If the read failed, t.Result throws an AggregateException, so the
                        // returned task faults.
                        var model = t.Result;
                        return new FileUpload<T>
                            {
                                MetaData = model,
                                FileList = new List<string>()
                            };
                    });
        }
    }
}
