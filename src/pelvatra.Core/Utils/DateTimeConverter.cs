/*
 * Turns a DateTime into whole seconds since 1970 in UTC, rounding down; a local or unspecified
 * time is treated as local and converted to UTC first.
 */
using System;

namespace pelvatra.Core.Utils
{
    public static class DateTimeConverter
    {
        static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static double ConvertToUnixTimestamp(DateTime date)
        {
            return Math.Floor((date.ToUniversalTime() - epoch).TotalSeconds);
        }
    }
}
