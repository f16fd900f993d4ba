using System;

namespace pelvatra.UI.WinDesktop.Controls.Media
{
    /// <summary>
    /// One timed subtitle entry. As a struct it is copied by value.
    /// </summary>
    struct SubtitleRecord
    {
        public TimeSpan startTime;
        public TimeSpan endTime;
        public String label;
    }
}
