/*
 * Lists the model states: idle, low resolution, high resolution or failed.
 */
namespace pelvatra.Core.ViewModels.DisplayItems
{
    public enum ModelStatus
    {
        Idle,
        LoRes,
        HiRes,
        Failed
    }
}
