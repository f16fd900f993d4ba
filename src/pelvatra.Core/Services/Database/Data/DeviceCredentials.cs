using SQLite;

namespace pelvatra.Core.Services.Database.Data
{
    /// <summary>
    /// Credentials per server; Guid is sent as X-Device-UUID.
    /// </summary>
    public class DeviceCredentials
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Guid { get; set; }
        public string Secret { get; set; }
        public string Server { get; set; }
    }
}
