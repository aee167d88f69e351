/*
 * Two wrap types, Z and S, with implicit values 0 and 1.
 */
namespace PAUIModule.DataConfigEdit
{
    public enum eWrapType
    {
        Z,
        S
    }
}
