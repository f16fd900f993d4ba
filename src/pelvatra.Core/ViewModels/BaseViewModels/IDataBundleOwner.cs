/*
 * Declares the callbacks a view model provides for bundle display items: opening the profile,
 * opening a final or online model, editing model info, handling clicks, and tracking which side of
 * an item is in view.
 */
using pelvatra.Core.ViewModels.DisplayItems;


namespace pelvatra.Core.ViewModels.BaseViewModels
{
    public interface IDataBundleOwner
    {
        void OpenProfilePanel();
        void OpenFinalModel(DataBundleDisplayItem bundleDisplayItem);
        void OpenOnlineMesh(int bundleId);
        /// <summary>
        /// Unlike the other callbacks, this one returns a bool, so the caller learns the outcome of
        /// the click.
        /// </summary>
        bool HandleBundleClick(DataBundleDisplayItem bundleDisplayItem);
        void EditModelInfo(int bundleId);
        void OnBundleSideChanged(DataBundleDisplayItem bundleDisplayItem, bool isFrontSideInView);
    }
}
