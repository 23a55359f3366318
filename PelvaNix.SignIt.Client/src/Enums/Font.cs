/*
 * Named font choices; Default is value zero, so an unset field holds Default rather than a
 * specific font.
 */
namespace PelvaNix.SignIt.Client.Enums
{
    public enum Font
    {
        Default,
        Arial,
        ArialNarrow,
        Calibri,
        CourierNew,
        Garamond,
        Georgia,
        Helvetica,
        LucidaConsole,
        Tahoma,
        TimesNewRoman,
        Trebuchet,
        Verdana,
        MSGothic,
        MSMincho
    }
}
