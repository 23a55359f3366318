/*
 * Brand colour slots: header and button, each with background or text.
 */
namespace PelvaNix.SignIt.Client.Enums
{
    public enum BrandColorType
    {
        HeaderBackground,
        HeaderText,
        ButtonBackground,
        ButtonText
    }
}
