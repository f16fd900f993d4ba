/*
 * Lists the lifecycle stages of a capture session, from initializing through scanning to stopped.
 */
namespace pelvatra.Core.ViewModels
{
    public enum CapturingState
    {
        Initializing,
        NotInitialized,
        Starting,
        Scanning,
        Stopping,
        Stopped
    }
}
