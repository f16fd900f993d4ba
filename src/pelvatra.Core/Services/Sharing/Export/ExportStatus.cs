/*
 * Result of an export: whether it succeeded and a message to show the user.
 */
namespace pelvatra.Core.Services.Sharing.Export
{
    public class ExportStatus
    {
        public bool IsCompleted { get; set; }

        public string Message { get; set; }
    }
}
