/*
 * Data shapes for brand results: a summary holding brands with an optional error, the id or error
 * returned when a brand is created, and a success flag with a message for other brand actions.
 * Each brand carries its own logo and colour lists.
 */
using System.Collections.Generic;
using PelvaNix.SignIt.Client.Enums;


namespace PelvaNix.SignIt.Client.Responses
{
    public class BrandSummary
    {
        public BrandError Error { get; set; }
        /// <summary>
        /// This is a public field rather than a property, and it starts as an empty list so callers
        /// can enumerate it without a null check.
        /// </summary>
        public List<Brand> Brands = new List<Brand>();
    }

    public class CreateBrandResponse
    {
        public int BrandId { get; set; }
        public BrandError Error { get; set; }
    }

    public class BrandActionResponse
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }

    public class Brand
    {
        public string BrandName { get; set; }
        public bool IsDefaultByLogin { get; set; }
        public bool IsDefaultByClient { get; set; }
        public bool IsShared { get; set; }
        public bool IsOwner { get; set; }

        /// <summary>
        /// Both lists start empty, so a brand with no logos or colours still enumerates safely.
        /// </summary>
        public List<BrandLogo> Logos = new List<BrandLogo>();
        public List<BrandColor> Colors = new List<BrandColor>();
    }

    public class BrandLogo
    {
        public string LogoName { get; set; }
        public byte[] LogoFileBytes { get; set; }
        public string LogoResourceUrl { get; set; }
        public BrandLogoType Type { get; set; }
        public string LogoFormat { get; set; }
    }

    public class BrandColor
    {
        public BrandColorType Type { get; set; }
        public string Value { get; set; }
        public string DefaultValue { get; set; }
    }

    public class BrandError
    {
        /// <summary>
        /// This is a plain public field, unlike the properties used elsewhere in these types.
        /// </summary>
        public string ErrorMessage;
    }
}
