/*
 * SQLite row of the app's settings and first-run flags, which the data store keeps as a single
 * item. A new item shows tips, the quit dialog and the intro video, and it allows three models for
 * an anonymous account; the other values start at their defaults.
 */
using System;
using SQLite;

namespace pelvatra.Core.Services.Database.Data
{
    public class ApplicationParameters
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public Guid ClientID { get; set; }
        public bool ShowTipsDuringScanning { get; set; } = true;
        public bool ShowQuitDialogDuringScanning { get; set; } = true;
        public bool IsFirstScanDone { get; set; }
        public bool IsFirstScanLaunched { get; set; }
        public bool IsFirstModelReady { get; set; }
        public bool ShowIntroVideo { get; set; } = true;
        public int ScanningFPS { get; set; }
        public bool IsDebugTracing { get; set; }
        public bool IsLicenseAccepted { get; set; }
        public int CountModelsForAnonymousAccount { get; set; } = 3;
        public string ServerAddress { get; set; }
    }
}
