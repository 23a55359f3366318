/*
 * Accepted logo formats; brand validation matches upper-cased logo formats against these names.
 */
namespace PelvaNix.SignIt.Client.Enums
{
    public enum LogoExtension
    {
        PNG,
        JPG,
        GIF
    }
}
