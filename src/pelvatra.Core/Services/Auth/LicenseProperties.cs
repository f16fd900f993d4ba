/*
 * Describes the license in one of two forms: built from an expiration date it marks a valid
 * license, and built from a count of free exports it leaves HasValidLicense false and the date at
 * its default.
 */
using System;

namespace pelvatra.Core.Services.Auth
{
    public class LicenseProperties
    {
        public LicenseProperties(DateTime licenseExpirationDate)
        {
            HasValidLicense = true;
            LicenseExpirationDate = licenseExpirationDate;
        }

        public LicenseProperties(int freeExportsLeft)
        {
            FreeExportsLeft = freeExportsLeft;
        }

        public bool HasValidLicense { get; private set; }
        public DateTime LicenseExpirationDate { get; private set; }
        public int FreeExportsLeft { get; private set; }
    }
}
