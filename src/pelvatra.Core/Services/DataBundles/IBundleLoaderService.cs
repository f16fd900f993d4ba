/*
 * Contract with an initialization call and a Task tracking the work for one bundle id.
 */
using System.Threading.Tasks;

namespace pelvatra.Core.Services.DataBundles
{
    public interface IBundleLoaderService
    {
        void Init();
        Task GetBundleTask(int bundleId);
    }
}
