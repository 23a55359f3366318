/*
 * Point-size choices named SizeN. The values are ordinals rather than point sizes, so Size7 is 1
 * and Size72 is 17.
 */
namespace PelvaNix.SignIt.Client.Enums
{
    public enum FontSize
    {
        Default,

        Size7,
        Size8,
        Size9,
        Size10,
        Size11,
        Size12,

        Size14,
        Size16,
        Size18,

        Size20,
        Size22,
        Size24,

        Size26,
        Size28,

        Size36,
        Size48,
        Size72
    }
}
