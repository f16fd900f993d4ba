/*
 * Contract that hands out a lock object for each bundle id, usable with lock statements.
 */
namespace pelvatra.Core.Services.DataBundles
{
    public interface IBundleFilesMutexService
    {
        object  GetMutex(int bundleId);
    }
}
