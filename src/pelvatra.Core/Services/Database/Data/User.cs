/*
 * SQLite-mapped account record with an auto-increment key, profile and consent flags, client type,
 * export settings and third-party tokens. Export categories are kept in one newline-joined text
 * column and exposed as an array through a property excluded from the table.
 */
using SQLite;

namespace pelvatra.Core.Services.Database.Data
{
    /// <summary>
    /// NonCommercial is 0, so a newly constructed User starts with that client type.
    /// </summary>
    public enum ClientType
    {
        NonCommercial,
        Individual,
        Shop,
        ShopPartner
    }

    public class User
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Held as bytes rather than text, the same shape IBundleService uses for bundle passwords.
        /// </summary>
        public byte[] Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool IsAnonymous { get; set; }
        public bool IsActive { get; set; }
        public ClientType ClientType { get; set; }
        public string ClientTypePrintable { get; set; }
        public bool LocalCloudAllowed { get; set; }
        public bool AgreesPrivacy { get; set; }
        public bool AgreesNotifications { get; set; }
        public bool IsBusiness { get; set; }
        public bool IsFixedExport { get; set; }
        public string ExportToAddress { get; set; }
        public string ExportToLabel { get; set; }
        public string ExportCategoriesList { get; set; }
        public string FacebookToken { get; set; }
        public string SketchfabAccessToken { get; set; }

        /// <summary>
        /// The Ignore attribute keeps this out of the table, and all reads and writes go through
        /// ExportCategoriesList.
        /// </summary>
        [Ignore]
        public string[] ExportCategories
        {
            // For example ["a","b"] is stored as "a\nb" and read back the same. An empty array is
            // stored as "" and reads back as one empty string, and a category containing a newline
            // reads back as two entries.
            get { return ExportCategoriesList == null ? null : ExportCategoriesList.Split('\n'); }
            set { ExportCategoriesList = value == null ? null : string.Join("\n", value); }
        }
    }
}
