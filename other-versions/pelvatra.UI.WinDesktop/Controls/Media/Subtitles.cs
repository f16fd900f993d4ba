/*
 * Reads an embedded subtitle resource and answers which localized caption covers a given time.
 * Non-blank lines are taken three at a time: a sequence line, a "start --> end" time line and a
 * label that is used as a key into the localization resources. Both methods lock the record list,
 * so a lookup never sees a half-loaded list.
 */
using pelvatra.Core.Resources;
using MvvmCross.Platform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

namespace pelvatra.UI.WinDesktop.Controls.Media
{
    public class Subtitles
    {
        private List<SubtitleRecord> titles = new List<SubtitleRecord>();

        /// <summary>
        /// Joined to the file name with a dot, so "intro.srt" is looked up as
        /// "pelvatra.UI.WinDesktop.Videos.intro.srt".
        /// </summary>
        private const string RESOURCE_PATH = "pelvatra.UI.WinDesktop.Videos";

        public void Load(string subtitlesResourceFile)
        {
            try
            {
                lock (titles)
                {
                    // Cleared first, so a failed parse keeps only the records read before the
                    // error.
                    titles.Clear();

                    string fullName = string.Format("{0}.{1}", RESOURCE_PATH, subtitlesResourceFile);
                    using (System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(fullName))
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                        {
                            // Splitting on both CR and LF and dropping blank lines means each
                            // record must occupy exactly three non-blank lines.
                            string[] lines = reader.ReadToEnd().Split(new char[] { '\n', '\r' }).Where(l => !string.IsNullOrWhiteSpace(l)).ToArray();

                            for (int i = 0; i < lines.Length; i += 3)
                            {
                                SubtitleRecord record = default(SubtitleRecord);
                                string[] times = lines[i + 1].Split(new string[] { "-->" }, StringSplitOptions.RemoveEmptyEntries);

                                // Comma becomes dot so "00:00:01,500" parses as 1.5 seconds;
                                // surrounding spaces left by the split are accepted by
                                // TimeSpan.Parse.
                                record.startTime = TimeSpan.Parse(times[0].Replace(',', '.'));
                                record.endTime = TimeSpan.Parse(times[1].Replace(',', '.'));
                                record.label = lines[i + 2];

                                titles.Add(record);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing resource, a malformed time or too few lines, is
                // logged and not rethrown.
                Mvx.Error("Exception during parsing subtitle file {0}: {1}", subtitlesResourceFile, ex);
            }
        }

        public string GetStringForTime(double timeInMs)
        {
            lock (titles)
            {
                foreach (var record in titles)
                {
                    // Start is inclusive and end exclusive: for 1000 to 4000 ms, 1000 matches and
                    // 4000 does not; the first match in file order wins.
                    if (record.startTime.TotalMilliseconds <= timeInMs && record.endTime.TotalMilliseconds > timeInMs)
                    {
                        return Core.Resources.Localization.ResourceManager.GetString(record.label, Core.Resources.Localization.Culture);
                    }
                }

                // Empty when no record covers the time, which MediaPlayer treats as clearing the
                // label.
                return string.Empty;
            }
        }
    }
}
