/*
 * Contract for items whose rotation and flip direction are both readable and settable.
 */
namespace PAUIModule.DataBrowser.MatrixBrowserItem
{
    interface IHasRotation
    {
        PAData.eRotation Rotation { get; set; }

        PAData.eFlipDirection FlipDirection { get; set; }
    }
}
