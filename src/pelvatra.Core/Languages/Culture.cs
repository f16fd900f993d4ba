/*
 * Plain data holder pairing a Language value with its culture code and display name.
 */
namespace pelvatra.Core.Languages
{
    public class Culture
    {
        public Language Language { get; set; }
        public string Code { get; set; }
        public string DisplayName { get; set; }
    }
}
