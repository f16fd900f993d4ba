/*
 * Messenger message pairing a bundle id with a flag that tells whether that bundle is now selected
 * or deselected.
 */
namespace pelvatra.Core.Messaging
{
    using MvvmCross.Plugins.Messenger;

    public class BundleSelectionChangedMessage : MvxMessage
    {
        public BundleSelectionChangedMessage(object sender, int bundleId, bool isSelected) : base(sender)
        {
            BundleId = bundleId;
            IsSelected = isSelected;
        }

        public int BundleId { get; set; }
        public bool IsSelected { get; set; }
    }
}
