// Stand-in for iText 7's iText.IO.Font and iText.IO.Image (not served): only the members PDFLibrary calls.
// Pictures are held as bytes PDFsharp can place (JPEG, PNG, BMP); other formats go through System.Drawing.
using System;
using System.IO;
using PdfSharp.Drawing;

namespace iText.IO.Font
{
    public class FontProgram
    {
        internal readonly byte[] Bytes;
        internal FontProgram(byte[] bytes) { Bytes = bytes; }
    }

    public static class FontProgramFactory
    {
        public static FontProgram CreateFont(string fontProgram) => new FontProgram(File.ReadAllBytes(fontProgram));
    }
}

namespace iText.IO.Image
{
    public class ImageData
    {
        private readonly MemoryStream _bytes;
        internal readonly XImage Image;

        /// <summary>Read whole at once, so the file may be deleted afterwards.</summary>
        protected ImageData(byte[] bytes)
        {
            try
            {
                _bytes = new MemoryStream(bytes);
                Image = XImage.FromStream(_bytes);
            }
            catch (Exception)
            {
                using (var picture = System.Drawing.Image.FromStream(new MemoryStream(bytes)))
                using (var png = new MemoryStream())
                {
                    picture.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                    _bytes = new MemoryStream(png.ToArray());
                }
                Image = XImage.FromStream(_bytes);
            }
        }

        internal ImageData(string fileName) : this(File.ReadAllBytes(fileName)) { }

        /// <summary>Width and height in pixels, placed as that many points.</summary>
        public float GetWidth() => Image.PixelWidth;
        public float GetHeight() => Image.PixelHeight;
    }

    public static class ImageDataFactory
    {
        public static ImageData Create(string filename) => new ImageData(filename);
        public static ImageData CreateJpeg(Uri url) => new ImageData(url.LocalPath);
    }
}
