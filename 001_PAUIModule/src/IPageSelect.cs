/*
 * Page selection hooks: the deselecting hook returns a bool, while the selecting and selected
 * hooks return nothing.
 */
namespace PAUIModule
{
    public interface IPageSelect
    {
        bool OnPageDeselecting();
        void OnPageSelecting();
        void OnPageSelected();
    }
}
