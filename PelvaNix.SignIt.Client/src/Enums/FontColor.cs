/*
 * Fixed text colour choices; Black is zero, so it is the unset value.
 */
namespace PelvaNix.SignIt.Client.Enums
{
    public enum FontColor
    {
        Black,
        BrightBlue,
        BrightRed,
        DarkGreen,
        DarkRed,
        Gold,
        Green,
        NavyBlue,
        Purple,
        White
    }
}
