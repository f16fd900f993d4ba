using SQLite;

namespace pelvatra.Core.Services.Database.Data
{
    /// <summary>
    /// Export count kept against a hardware fingerprint.
    /// </summary>
    public class DeviceExports
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string HardwareFingerPrint { get; set; }
        public int ExportsCount { get; set; }
    }
}
