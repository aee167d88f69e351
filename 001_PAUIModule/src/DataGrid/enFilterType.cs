/*
 * Kinds of grid filter: a value list, an in-range condition, an out-of-range condition or an equal
 * condition.
 */
namespace PAUIModule.DataGrid
{
    public enum enFilterType
    {
        Values,
        Condition_InRange,
        Condition_OutRange,
        Condition_Equal,
    }
}
