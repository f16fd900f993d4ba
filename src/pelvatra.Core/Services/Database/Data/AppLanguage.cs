/*
 * SQLite row that stores the language chosen for the app under an auto-numbered key.
 */
using pelvatra.Core.Languages;
using SQLite;

namespace pelvatra.Core.Services.Database.Data
{
    public class AppLanguage
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public Language Language { get; set; }
    }
}
