/*
 * Delegate type for handlers that receive a data selection as a DataSelectParameter.Select.
 */
namespace PAUIModule
{
    public delegate void DataSelectDelegate(DataSelectParameter.Select Parameter);
}
