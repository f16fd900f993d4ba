/*
 * Lets a caller await a control's closing and receive a bool outcome.
 */
using System.Threading.Tasks;


namespace pelvatra.Core.ViewModels.DisplayItems.Interfaces
{
    public interface IWaitedControl
    {
        Task<bool> WaitForCloseAsync();
    }
}
