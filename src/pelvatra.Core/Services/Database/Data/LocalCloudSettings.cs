/*
 * Holds the local cloud switch and its host and port as strings; a new instance starts with the
 * switch off and a fixed default host and port.
 */
namespace pelvatra.Core.Services.Database.Data
{
    public class LocalCloudSettings
    {
        public bool IsLocalCloudEnabled { get; set; }
        public string LocalCloudIP { get; set; }
        public string LocalCloudPort { get; set; }

        public LocalCloudSettings() 
        {
            this.IsLocalCloudEnabled = false;
            this.LocalCloudIP = "192.168.0.147";
            this.LocalCloudPort = "49200";
        }
    }
}
