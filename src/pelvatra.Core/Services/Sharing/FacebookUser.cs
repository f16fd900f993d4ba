/*
 * Holds a Facebook account's token, name, e-mail, profile link and picture address as plain
 * settable properties.
 */
namespace pelvatra.Core.Services.Sharing
{
    public class FacebookUser
    {
        public string Token { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Link { get; set; }
        public string PictureUrl { get; set; }
    }
}
