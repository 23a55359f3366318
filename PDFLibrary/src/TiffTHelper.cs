/*
 * Turns a multi-page TIFF into iText ImageData, one entry per page. The public GetImageData reads
 * each TIFF directory through LibTiff into an RGBA raster and copies it into a 32-bit GDI+ bitmap.
 * Each bitmap is saved as a temporary JPEG beside the TIFF, loaded back with ImageDataFactory in
 * page order, and then the temporary files go to cleanup. ExportTiff takes JPEG paths and writes
 * them to a new PDF, one image per page.
 */
using iText.IO.Image;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Layout;
using SolriVex.Common;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace PDFLibrary
{
    public class TiffTHelper
    {
        public static List<ImageData> GetImageData(string tiffFileName)
        {
            var directoryWhereNewImagesWillBeSaved = System.IO.Path.GetDirectoryName(tiffFileName);
            // One JPEG per TIFF directory, named by a new GUID and the page index, so neither a
            // file already in the folder nor another conversion's page is overwritten.
            IList<string> list = TiffTHelper.ExtractImagesFromTiff(tiffFileName, directoryWhereNewImagesWillBeSaved);
            // The ImageData objects are built from these paths, so cleanup must not run until this
            // call has returned.
            var imageData = GetImageData(list);

            FileHelper.CleanUpFiles(list);

            return imageData;
        }

        private static IList<string> ExtractImagesFromTiff(string pathToTiff, string directoryWhereNewImagesWillBeSaved)
        {
            using (BitMiracle.LibTiff.Classic.Tiff inputImage = BitMiracle.LibTiff.Classic.Tiff.Open(pathToTiff, "r"))
            {
                IList<string> list = new List<string>();
                var numberOfTiffPages = inputImage.NumberOfDirectories();

                // The counter is a short because SetDirectory takes a short directory index.
                for (short i = 0; i < numberOfTiffPages; i++)
                {
                    inputImage.SetDirectory(i);
                    using (Bitmap bitmapToExport = TiffTHelper.GetBitmapFormTiff(inputImage))
                    {
                        // If the TIFF path has no directory part, Combine yields a bare name
                        // relative to the current directory; a name looks like 32 hex digits, then
                        // "_0.jpg" for the first page.
                        var pathToExport = System.IO.Path.Combine(directoryWhereNewImagesWillBeSaved ?? string.Empty, System.Guid.NewGuid().ToString("N") + "_" + i.ToString() + ".jpg");
                        list.Add(pathToExport);
                        bitmapToExport.Save(pathToExport, ImageFormat.Jpeg);
                    }
                }
                return list;
            }
        }

        private static Bitmap GetBitmapFormTiff(BitMiracle.LibTiff.Classic.Tiff tif)
        {
            // Width and height come from the current directory, so SetDirectory must be called
            // first.
            int width = tif.GetField(BitMiracle.LibTiff.Classic.TiffTag.IMAGEWIDTH)[0].ToInt();
            int height = tif.GetField(BitMiracle.LibTiff.Classic.TiffTag.IMAGELENGTH)[0].ToInt();

            // One packed int per pixel; a 2480×3508 page needs 8,699,840 ints, about 35 MB.
            int[] raster = new int[height * width];
            if (!tif.ReadRGBAImage(width, height, raster))
            {
                return null;
            }

            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppRgb);

            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);
            BitmapData bmpdata = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);

            // At 32 bits per pixel the stride is width×4, so each row is fully used.
            byte[] bits = new byte[bmpdata.Stride * bmpdata.Height];

            for (int y = 0; y < bmp.Height; ++y)
            {
                int rasterOffset = y * bmp.Width;
                // ReadRGBAImage returns rows with the origin at the lower left, so raster row 0 is
                // written to bitmap row height-1, flipping the image upright.
                int bitsOffset = (bmp.Height - y - 1) * bmpdata.Stride;

                for (int x = 0; x < bmp.Width; ++x)
                {
                    // The packed value holds R in bits 0–7, G in 8–15, B in 16–23 and A in 24–31.
                    // GDI+ stores bytes as B, G, R, then alpha, so opaque red 0xFF0000FF becomes
                    // 00, 00, FF, FF.
                    int rgba = raster[rasterOffset++];
                    bits[bitsOffset++] = (byte)((rgba >> 16) & 0xff);
                    bits[bitsOffset++] = (byte)((rgba >> 8) & 0xff);
                    bits[bitsOffset++] = (byte)(rgba & 0xff);
                    bits[bitsOffset++] = (byte)((rgba >> 24) & 0xff);
                }
            }

            // Pixels are staged in a managed array, then copied in one block into the locked
            // bitmap memory. UnlockBits must follow before the bitmap is saved.
            Marshal.Copy(bits, 0, bmpdata.Scan0, bits.Length);

            bmp.UnlockBits(bmpdata);

            return bmp;
        }

        private static List<ImageData> GetImageData(IList<string> list)
        {
            var list2 = new List<ImageData>();

            foreach (var imageName in list)
            {
                // Uri needs an absolute path, so a relative TIFF name is resolved against the
                // current directory first.
                var imageUri = new System.Uri(System.IO.Path.GetFullPath(imageName));
                list2.Add(ImageDataFactory.CreateJpeg(imageUri));
            }

            return list2;
        }

        private static void ExportTiff(IList<string> list, string pathToOutputPdf)
        {
            PdfDocument pdfDoc = new PdfDocument(new PdfWriter(pathToOutputPdf));
            foreach (string imageName in list)
            {
                var data = ImageDataFactory.CreateJpeg(new System.Uri(imageName));
                PageSize pageSize = PageSize.A4;
                float margin = 30;
                float imageWidth = data.GetWidth();
                // A page turns to landscape only when the image is wider than A4 and wider than it
                // is tall; for example, a 1200×800 image qualifies.
                if (imageWidth > PageSize.A4.GetWidth() && imageWidth > data.GetHeight())
                {
                    pageSize = PageSize.A4.Rotate();
                }
                // The page is the chosen A4 size shrunk by the margin on each axis; portrait A4 at
                // 595×842 gives 565×812.
                iText.Kernel.Geom.Rectangle pdfPageRectancle = new iText.Kernel.Geom.Rectangle(pageSize.GetWidth() - margin, pageSize.GetHeight() - margin);
                PdfPage page = pdfDoc.AddNewPage(new PageSize(pdfPageRectancle));
                PdfCanvas canvas = new PdfCanvas(page);
                canvas.AddImageFittedIntoRectangle(data, pageSize, false);
            }
            // Close finishes and writes the PDF; without it the output file is incomplete.
            pdfDoc.Close();
        }
    }
}
