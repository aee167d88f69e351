/*
 * Delegate type for handlers that receive the DialogReadFiles instance as their sender.
 */
namespace PAUIModule.SelectFile
{
    public delegate void DialogReadFilesShownDelegate(DialogReadFiles sender);
}
