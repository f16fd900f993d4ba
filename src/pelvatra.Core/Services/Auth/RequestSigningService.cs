/*
 * Signs a relative URL with stored device credentials: the text guid:timestamp:url is HMAC-signed
 * with a key that is the SHA-1 hash of the timestamp followed by the secret, and the result is
 * timestamp:hmac.
 */
using System;
using MvvmCross.Platform;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Utils;

namespace pelvatra.Core.Services.Auth
{
    public class RequestSigningService : IRequestSigningService
    {
        public RequestSigningService()
        {
            Mvx.Trace("Constructing RequestSigningService...");
        }

        public string GenerateSignature(DeviceCredentials credentials, string relativeUrl)
        {
            string guid = credentials.Guid;
            string secret = credentials.Secret;

            // Seconds since the Unix epoch are truncated to an int, so 1000.7 becomes "1000". The
            // same string appears in the signed text, the key and the result.
            double timestamp = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            string nowString = ((int)timestamp).ToString();

            string stuffToBeSigned = string.Format("{0}:{1}:{2}", guid, nowString, relativeUrl);

            var crypto = Mvx.Resolve<ICrypto>();

            var signingKey = crypto.Sha1Hash(nowString + secret);
            string hmac64 = crypto.HMACBase64(signingKey, stuffToBeSigned);

            return string.Format("{0}:{1}", nowString, hmac64);
        }
    }
}
