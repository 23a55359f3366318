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

        /// <summary>One set of images for every culture.</summary>
        private sealed class EmbeddedImageManager : ResourceManager
        {
            private ResourceSet _images;

            protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
            {
                return _images ?? (_images = new ImageSet());
            }
        }

        private sealed class ImageSet : ResourceSet
        {
            private const string Prefix = "SolriVex.PracticeManagement.OutlookAddIn.AddIn.Resources.";

            public ImageSet()
            {
                var assembly = Assembly.GetExecutingAssembly();
                foreach (var resource in assembly.GetManifestResourceNames())
                {
                    if (!resource.StartsWith(Prefix))
                        continue;
                    var name = Path.GetFileNameWithoutExtension(resource.Substring(Prefix.Length));
                    using (var stream = assembly.GetManifestResourceStream(resource))
                    {
                        var image = new MemoryStream();
                        stream.CopyTo(image);
                        image.Position = 0;
                        Table[name] = resource.EndsWith(".ico") ? (object)new Icon(image) : new Bitmap(image);
                    }
                }
            }
        }
    }
}
