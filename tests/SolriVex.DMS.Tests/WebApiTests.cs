using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using SolriVex.DMS.Controllers;
using SolriVex.DMS.Filters;
using SolriVex.DMS.HttpModules;
using SolriVex.DMS.Tools;
using SolriVex.DocumentManagement.Models;
using Xunit;

namespace SolriVex.DMS.Tests
{
    public class WebApiTests
    {
        private static HttpActionContext ActionContext(object argument)
        {
            var config = new HttpConfiguration();
            var request = new HttpRequestMessage(HttpMethod.Put, "http://127.0.0.1/api/folios/1");
            request.Properties[System.Web.Http.Hosting.HttpPropertyKeys.HttpConfigurationKey] = config;
            var controller = new HttpControllerDescriptor(config, "Folios", typeof(FoliosController));
            var context = new HttpActionContext(new HttpControllerContext { Request = request, Configuration = config, ControllerDescriptor = controller },
                new ReflectedHttpActionDescriptor(controller, typeof(FoliosController).GetMethod("Put")));
            context.ActionArguments["id"] = 1;
            context.ActionArguments["folio"] = argument;
            return context;
        }

        [Fact]
        public void FiltersAnswerBadRequestForNullArgumentsAndInvalidModels()
        {
            var nullArgument = ActionContext(null);
            new DenyNullParametersAttribute().OnActionExecuting(nullArgument);
            Assert.Equal(HttpStatusCode.BadRequest, nullArgument.Response.StatusCode);

            var withArgument = ActionContext(new Folio());
            new DenyNullParametersAttribute().OnActionExecuting(withArgument);
            Assert.Null(withArgument.Response);

            var invalid = ActionContext(new Folio());
            invalid.ModelState.AddModelError("folio.FileInd", "The FileInd field is required.");
            new ModelValidationFilter().OnActionExecuting(invalid);
            Assert.Equal(HttpStatusCode.BadRequest, invalid.Response.StatusCode);
            Assert.Contains("FileInd", invalid.Response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void FileTransferResponseCarriesTheFilesETagAndItsName()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "folio text");
                var response = FileTransferHelper.CreateFileTransferResponse(path, 12, 0, "Letter to client.txt");

                Assert.Equal("\"" + ETagHelper.CreateETag(path, EtagBasis.FileName).Trim('"') + "\"", response.Headers.ETag.Tag);
                Assert.Equal("\"Letter to client.txt\"", response.Content.Headers.ContentDisposition.FileName);
                Assert.Equal("True", response.Headers.GetValues("FileChunkLast").Single());
                Assert.Equal("folio text", response.Content.ReadAsStringAsync().Result);

                var cached = FileTransferHelper.CreateFileTransferResponse(path, 12, 0, "", false, response.Headers.ETag.Tag);
                Assert.Equal("", cached.Content.ReadAsStringAsync().Result);
                Assert.Equal("\"" + Path.GetFileName(path) + "\"", cached.Content.Headers.ContentDisposition.FileName);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FileTransferResponseSendsOnlyTheChunkOverALongerOldChunkFile()
        {
            var path = Path.GetTempFileName();
            // Outside a site the chunk file's folder maps to null, so it lies in the working folder.
            var chunkFile = "Fno_21__17";
            try
            {
                using (var file = File.OpenWrite(path))
                {
                    file.SetLength(2147483648L);
                    file.Seek(0, SeekOrigin.End);
                    file.Write(new byte[] { (byte)'e', (byte)'n', (byte)'d' }, 0, 3);
                }
                File.WriteAllText(chunkFile, "an older and longer chunk");

                var response = FileTransferHelper.CreateFileTransferResponse(path, 21, 17);

                Assert.Equal("True", response.Headers.GetValues("FileChunkLast").Single());
                Assert.Equal("end", response.Content.ReadAsStringAsync().Result);
                response.Dispose();
            }
            finally
            {
                File.Delete(path);
                File.Delete(chunkFile);
            }
        }
    }
}
