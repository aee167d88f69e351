/*
 * Describes how conditions combine, And or Or; None is 0 and therefore the default.
 */
namespace PAUIModule.DataGrid
{
    public enum enAndOr
    {
        None,
        And,
        Or            
    }
}
