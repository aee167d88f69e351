/*
 * Eight wrap-direction options, with implicit values from 0 for SW_E to 7 for NE_S.
 */
namespace PAUIModule.DataConfigEdit
{
    public enum eWrapDirection
    {
        SW_E,
        SE_W,
        NW_E,
        NE_W,
        SW_N,
        SE_N,
        NW_S,
        NE_S,
    }
}
