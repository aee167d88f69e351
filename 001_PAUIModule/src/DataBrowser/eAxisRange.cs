/*
 * Ways of choosing an axis range, from Auto (0) through fixed schemes to Manual (5).
 */
namespace PAUIModule.DataBrowser
{
    public enum eAxisRange
    {
        Auto,
        AdjustRef,
        MinMax,
        ZeroMax,
        PMnSigma,
        Manual,
    }
}
