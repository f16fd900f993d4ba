/*
 * Messenger message naming a bundle by id and stating through BundleChangingType whether it was
 * created, updated or deleted. Create is the zero default.
 */
namespace pelvatra.Core.Messaging
{
    using MvvmCross.Plugins.Messenger;

    public class BundleChangedMessage : MvxMessage
    {
        public BundleChangedMessage(object sender, int bundleId, BundleChangingType changingType) : base(sender)
        {
            BundleId = bundleId;
            ChangingType = changingType;
        }

        public int BundleId { get; set; }
        public BundleChangingType ChangingType { get; set; }
    }

    public enum BundleChangingType
    {
        Create,
        Update,
        Delete
    }
}
