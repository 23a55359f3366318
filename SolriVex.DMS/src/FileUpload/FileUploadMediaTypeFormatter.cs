/*
 * Web API formatter that binds request bodies to FileUpload<T>. CanReadType accepts only
 * FileUpload<T> where some other registered formatter can read T, and writing is never offered.
 * ReadFromStreamAsync branches on the content: multipart bodies go through a
 * MultiPartFileUploadProvider<T> rooted at the app's DataDirectory. Other bodies go through
 * FileUploadContentReader<T>. Both readers are built by reflection from the runtime T.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace SolriVex.DMS.FileUpload
{
    public class FileUploadMediaTypeFormatter : MediaTypeFormatter
    {
        public FileUploadMediaTypeFormatter()
        {
            // Both multipart types take the provider path in ReadFromStreamAsync, and
            // application/json takes the content-reader path.
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("multipart/mixed"));
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("multipart/form-data"));
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/json"));
           
        }

        public override bool CanReadType(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(FileUpload<>))
            {
                var genericArguments = type.GetGenericArguments();
                if (genericArguments.Length == 1)
                {
                    // Formatters of this same type are skipped so the check never consults itself.
                    // The answer defers to whichever formatter can actually parse T, for example a
                    // JSON formatter for a plain model class. The configured list is
                    // GlobalConfiguration's, not the request's.
                    return GlobalConfiguration.Configuration.Formatters.Any(f => f.GetType() != GetType() && f.CanReadType(genericArguments[0]));
                }
            }
            return false;
        }

        public override bool CanWriteType(Type type)
        {
           // Because it always returns false, content negotiation will not pick this formatter for
           // responses.
           return false;
        }

        public override Task<object> ReadFromStreamAsync(Type type, Stream readStream, HttpContent content, IFormatterLogger formatterLogger)
        {
            return Task<object>.Factory.StartNew(() =>
                                          {
                                              if (content.IsMimeMultipartContent())
                                              {
                                                  // If DataDirectory is unset, GetData returns null
                                                  // and ToString throws, which faults the returned
                                                  // task.
                                                  var root = AppDomain.CurrentDomain.GetData("DataDirectory").ToString();
                                                  // The object is cast to the non-generic base so that
                                                  // GetFileUploadObj can be called without knowing T
                                                  // at compile time. Root is passed as the constructor
                                                  // argument.
                                                  var provider = (MultiPartFileUploadProvider) Activator.CreateInstance(typeof (MultiPartFileUploadProvider<>).MakeGenericType(type.GetGenericArguments()), root);
                                                  // Result blocks this task's thread until every part
                                                  // has been read.
                                                  var result = content.ReadAsMultipartAsync(provider).Result;

                                                  return result.GetFileUploadObj();
                                              }
                                              var contentReader = (FileUploadContentReader) Activator.CreateInstance(typeof (FileUploadContentReader<>).MakeGenericType(type.GetGenericArguments()));
                                              return contentReader.GetFileUploadObj(content).Result;
                                          });
        }

        public override Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContent content, TransportContext transportContext)
        {
            return base.WriteToStreamAsync(type, value, writeStream, content, transportContext);
        }
    }
}
