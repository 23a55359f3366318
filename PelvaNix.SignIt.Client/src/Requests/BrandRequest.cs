/*
 * Plain data types that describe a brand: a name, lists of logos and colors, and three flags. The
 * logo and color lists start empty rather than null, so callers can add entries straight away.
 * Each logo can carry raw bytes, a resource URL, a type and a format string.
 */
using System.Collections.Generic;
using PelvaNix.SignIt.Client.Enums;

namespace PelvaNix.SignIt.Client.Requests
{
    public class BrandRequest
    {
        public string BrandName { get; set; }
        public List<BrandLogoRequest> Logos { get; set; } = new();
        public List<BrandColorRequest> Colors { get; set; } = new();
        public bool IsDefaultByLogin { get; set; }
        public bool IsDefaultByClient { get; set; }
        public bool IsShared { get; set; }
    }

    public class BrandLogoRequest
    {
        public string LogoName { get; set; }
        public byte[] LogoFileBytes { get; set; }
        public string LogoResourceUrl { get; set; }
        public BrandLogoType Type { get; set; }
        public string LogoFormat { get; set; }
    }

    public class BrandColorRequest
    {
        public BrandColorType Type { get; set; }
        public string Value { get; set; }
    }
}
