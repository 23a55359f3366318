using System;
using System.IO;
using Xunit;

namespace SolriVex.DocumentManagement.Models.Tests
{
    public class ETagHelperTests
    {
        [Fact]
        public void EachBasisTagsFileAsServerDoes()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                // The server's stored file, and the client's cached copy under another name, stamped
                // with the server's Last-Modified and created later.
                var modified = new DateTime(2023, 3, 4, 5, 6, 7, DateTimeKind.Utc);
                var server = Path.Combine(dir, "stored.docx");
                var copy = Path.Combine(dir, "Letter.docx");
                foreach (var f in new[] { server, copy })
                {
                    File.WriteAllText(f, "12345");
                    File.SetLastWriteTimeUtc(f, modified);
                }
                File.SetCreationTimeUtc(copy, DateTime.UtcNow);

                Assert.Equal("\"2023-03-04 05:06:07Z 5\"", ETagHelper.CreateETag(server, EtagBasis.TimeAndSize));
                Assert.Equal("\"2023-03-04 05:06:07Z\"", ETagHelper.CreateETag(server, EtagBasis.TimeOnly));
                var served = ETagHelper.CreateETag(server, EtagBasis.FileName);
                Assert.Equal(ETagHelper.CreateETag(modified, false, 5), served);
                Assert.Equal(served, ETagHelper.CreateETag(copy, EtagBasis.Contents));
                Assert.Equal(served, ETagHelper.CreateETag(copy, EtagBasis.Attachment));

                File.AppendAllText(server, "6");
                File.SetLastWriteTimeUtc(server, modified);
                Assert.NotEqual(served, ETagHelper.CreateETag(server, EtagBasis.FileName));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
