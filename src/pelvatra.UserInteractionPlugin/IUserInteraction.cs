using System;
using System.Threading.Tasks;

namespace pelvatra.UserInteractionPlugin
{
    /// <summary>
    /// Platform dialogs; button texts default to OK and Cancel, and done may be omitted.
    /// </summary>
    public interface IUserInteraction
    {
        void Alert(string message, Action done = null, string title = "", string okButton = "OK");
        Task AlertAsync(string message, string title = "", string okButton = "OK");
        Task<bool> ConfirmAsync(string message, string title = "", string okButton = "OK", string cancelButton = "Cancel");
    }
}
