using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.Properties
{
    /// <summary>
    /// The add-in's images, embedded from its Resources folder: a .png file is a Bitmap, an .ico file an Icon.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get { return resourceMan ?? (resourceMan = new EmbeddedImageManager()); }
        }

        /// <summary>The mail sync toggle, not syncing.</summary>
        internal static Bitmap EmailSync
        {
            get { return (Bitmap)ResourceManager.GetObject("EmailSync"); }
        }

        /// <summary>The mail sync toggle while a sync runs.</summary>
        internal static Bitmap EmailSyncCancel
        {
            get { return (Bitmap)ResourceManager.GetObject("EmailSyncCancel"); }
        }

        internal static Icon SolriVex
        {
            get { return (Icon)ResourceManager.GetObject("SolriVex"); }
        }

        private sealed class EmbeddedImageManager : ResourceManager
        {
            private const string Prefix = "SolriVex.PracticeManagement.OutlookAddIn.AddIn.Resources.";

            /// <summary>The image of that name, or null where there is none.</summary>
            public override object GetObject(string name, CultureInfo culture)
            {
                var assembly = Assembly.GetExecutingAssembly();
                using (var png = assembly.GetManifestResourceStream(Prefix + name + ".png"))
                {
                    if (png != null)
                        return new Bitmap(new MemoryStream(ReadAll(png)));
                }
                using (var ico = assembly.GetManifestResourceStream(Prefix + name + ".ico"))
                {
                    return ico == null ? null : new Icon(ico);
                }
            }

            private static byte[] ReadAll(Stream stream)
            {
                var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }
    }
}
