/*
 * Hands out one lock object per bundle id, creating it on first request. Callers that lock on that
 * object serialize their work on that bundle's files. The dictionary itself is guarded by a
 * separate lock, and entries are never removed.
 */
using System.Collections.Generic;

namespace pelvatra.Core.Services.DataBundles
{
    public class BundleFilesMutexService : IBundleFilesMutexService
    {
        Dictionary<int, object> dataFilesMutexDictionary = new Dictionary<int, object>();
        object mutex = new object();

        public object GetMutex(int bundleId)
        {
            lock(mutex) {
                if (!dataFilesMutexDictionary.ContainsKey(bundleId))
                    dataFilesMutexDictionary[bundleId] = new object();

                return dataFilesMutexDictionary[bundleId];
            }
        }
    }
}
