/*
 * Which filter window a grid column offers, with None as the default 0. The file also declares the
 * delegate type for grid header events carrying GridHeadEventArgs.
 */
namespace PAUIModule.DataGrid
{
    public enum enFilterWindowType
    {
        None,
        Values,
        Condition_Num,
        Condition_NumUnit,
        Condition_Percent,
        Condition_PercentAbs,
        ValuesAndConditionNum,
    }

    public delegate void GridHeadEventHandler(object sender, GridHeadEventArgs e);
}
