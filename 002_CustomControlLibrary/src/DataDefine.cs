/*
 * Declares an empty internal class, visible only within this assembly.
 */
namespace CustomControlLibrary
{
    class DataDefine
    {
    }
}
