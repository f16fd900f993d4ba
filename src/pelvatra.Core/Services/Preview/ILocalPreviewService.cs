/*
 * Contract for running, cancelling and tracking a preview of one bundle, identified by its integer
 * id.
 */
using System.Threading.Tasks;

namespace pelvatra.Core.Services.Preview
{
	public interface ILocalPreviewService
	{
		Task<bool> RunPreviewAsync(int bundleId);

		void CancelPreview();

		bool IsInProgress { get; }
		int CurrentBundleId { get; }
		bool IsPreviewModelEncrypted(int bundleId);
	}
}
