namespace pelvatra.Core.Messaging
{
    using MvvmCross.Plugins.Messenger;

    // Idea of the message is to notify bundle capturing service that bundle update cannot
    // be performed (as it could break captured bundle data), and it needs to be performed
    // manually after capturing is finished, if bundle state requires it.
    class BundleStateUpdateRequiredMessage : MvxMessage
    {
        public int BundleId { get; set; }

        /// <summary>
        /// The class has no access modifier, so it is internal and only this assembly can publish
        /// or handle it.
        /// </summary>
        public BundleStateUpdateRequiredMessage(object sender, int bundleId) : base(sender)
        {
            BundleId = bundleId;
        }
    }
}
