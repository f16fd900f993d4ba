/*
 * Exception built from an HTTP status code that keeps two texts. The base Message carries the
 * numeric code, while UserMessage holds a localized explanation chosen by status. Both texts are
 * produced once, in the status-code constructor.
 */
namespace pelvatra.Core.Exceptions
{
    using System;
    using System.Net;
    using pelvatra.Core.Resources;

    public class FreeLicenseCommitException : Exception
    {
        private static string FormatMessage(HttpStatusCode code)
        {   
            return string.Format("HTTP error code: {0}", (int) code);
        }

        static string FormatUserMessage(HttpStatusCode code)
        {
            switch (code)
            {
                case HttpStatusCode.Unauthorized:
                    return Localization.BundleUserUnauthorized;
                case HttpStatusCode.Ambiguous:
                    return Localization.HttpStatusCodeAmbiguousMessage;
                case HttpStatusCode.Forbidden:
                    return Localization.HttpStatusCodeForbiddenMessage;
            }

            // Any other status gets the generic network text plus the number, e.g. 500 yields the
            // UnknownNetworkError text followed by " 500".
            return string.Format("{0} {1}", Localization.UnknownNetworkError, (int)code);
        }

        public FreeLicenseCommitException(HttpStatusCode code): base(FormatMessage(code))
        {   
            Code = code;
            UserMessage = FormatUserMessage(code);
        }

        /// <summary>
        /// Leaves UserMessage null and Code at its default value 0.
        /// </summary>
        public FreeLicenseCommitException(){}

        private HttpStatusCode Code { get; set; }
        public string UserMessage { get; set; }
    }
}
