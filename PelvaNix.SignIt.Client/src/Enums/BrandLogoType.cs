/*
 * Logo slot kinds; both logo setters in BrandUpdateRequest use Primary.
 */
namespace PelvaNix.SignIt.Client.Enums
{
    public enum BrandLogoType
    {
        Primary,
        Email,
    }
}
