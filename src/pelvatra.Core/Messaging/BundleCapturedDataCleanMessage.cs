/*
 * Messenger message that carries only a bundle id alongside the sender recorded by MvxMessage.
 */
namespace pelvatra.Core.Messaging
{
    using MvvmCross.Plugins.Messenger;

    public class BundleCapturedDataCleanMessage : MvxMessage
    {
        public BundleCapturedDataCleanMessage(object sender, int bundleId) : base(sender)
        {
            BundleId = bundleId;
        }

        public int BundleId { get; set; }
    }
}
