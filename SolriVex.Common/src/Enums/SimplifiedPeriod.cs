/*
 * Two-valued period selector: `Previous` is 0 and `Current` is 1.
 */
namespace SolriVex.Common.Enums
{
    public enum SimplifiedPeriod
    {
        Previous,
        Current
    }
}
