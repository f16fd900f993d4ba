/*
 * Marks a model's content kind, and Unknown is the zero value, so an unset field reads as Unknown.
 */
namespace pelvatra.Core.Graphics
{
    public enum ModelContentType
    {
        Unknown,
        Hair
    }
}
