/*
 * Messenger message with no payload beyond the sender, and creating one writes a trace entry.
 */
namespace pelvatra.Core.Messaging
{
    using MvvmCross.Plugins.Messenger;
    using MvvmCross.Platform;

    public class UserChangedMessage : MvxMessage
    {
        public UserChangedMessage(object sender) : base(sender)
        {
            Mvx.Trace("UserChangedMessage created!");
        }
    }
}
