/*
 * Filter for attribute types: both, people only, or non-people only.
 */
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.PracticeManagement.ApplicationService.Entity
{
    public enum AttributeTypeFilter
    { Both, People, NonPeople }
}
