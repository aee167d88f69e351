/*
 * Contract for objects that expose a DataSelectSubject through the read-only DataSelect property.
 */
namespace PAUIModule
{
    public interface IDataSelectable
    {
        DataSelectSubject DataSelect { get; }

    }
}
