/*
 * Enums for combining attribute conditions, where NONE is 3 and leaves 2 unnamed, and for
 * top-client modes.
 */
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.PracticeManagement.ApplicationService.Entity
{
    public enum AttributeCondition
    {
        AND,
        OR,
        NONE = 3
    }

    public enum TopClientType
    {
        Value,
        Number
    }
}
