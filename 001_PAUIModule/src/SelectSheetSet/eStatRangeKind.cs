/*
 * Kinds of statistics range, All, Period and Lot, with implicit values 0 to 2.
 */
namespace PAUIModule.SelectSheetSet
{
    public enum eStatRangeKind
    {
        All,
        Period,
        Lot,
    }
}
