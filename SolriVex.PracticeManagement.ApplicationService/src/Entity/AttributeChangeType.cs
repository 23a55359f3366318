/*
 * Kinds of change to an attribute: add, delete or amend.
 */
namespace SolriVex.PracticeManagement.ApplicationService.Entity
{
    public enum AttributeChangeType
    {
        Add,
        Delete,
        Amend
    }
}
