/*
 * Messenger message carrying a server address. Its constructor also writes a trace entry that
 * calls sender.ToString(), so a null sender makes construction fail.
 */
namespace pelvatra.Core.Messaging
{
    using MvvmCross.Plugins.Messenger;
    using MvvmCross.Platform;

    public class DeviceCredentialsRequiredMessage : MvxMessage
    {
        public string ServerAddress { get; set; }

        public DeviceCredentialsRequiredMessage(object sender, string serverAddress) : base(sender)
        {
            ServerAddress = serverAddress;
            Mvx.Trace("Device credentials required by {0}", sender.ToString());
        }
    }
}
