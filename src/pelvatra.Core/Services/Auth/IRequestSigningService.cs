/*
 * Contract that produces a signature string for a URL from a device's credentials.
 */
using Newtonsoft.Json;

using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Database.Data;
using MvvmCross.Platform;

namespace pelvatra.Core.Services.Auth
{
    public interface IRequestSigningService
    {
        string GenerateSignature (DeviceCredentials credentials, string url);
    }
}
