/*
 * Matter filter: open, closed or all, fixed at 0, 1 and 2.
 */
namespace SolriVex.PracticeManagement.ApplicationService.Matter
{
    public enum MatterFileSelection
    {
        Open = 0,
        Closed = 1,
        All = 2,
    }
}
