/*
 * Comparison kinds for a grid filter condition; None is 0 and therefore the default value.
 */
namespace PAUIModule.DataGrid
{
    public enum enFilterCondition
    {
        None,
        EqualString,
        EqualNum,
        EqualPer,
        NotEqual,
        Over,
        MoreThan,
        Under,
        LessThan,
        Include,
        NotInclude,
    }
}
