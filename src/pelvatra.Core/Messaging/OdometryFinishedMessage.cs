/*
 * Messenger message that carries the sender and the id of the bundle whose odometry has finished.
 */
using MvvmCross.Plugins.Messenger;

namespace pelvatra.Core.Messaging
{
	public class OdometryFinishedMessage : MvxMessage
	{
		public OdometryFinishedMessage(object sender, int bundleId) : base(sender)
		{
			BundleId = bundleId;
		}

		public int BundleId { get; set; }
	}
}
