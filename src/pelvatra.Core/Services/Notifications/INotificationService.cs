/*
 * Declares how warnings and tips are shown and hidden, with events that listeners can subscribe to
 * for each. Each show call returns a handle that the matching hide call takes back.
 */
using System;


namespace pelvatra.Core.Services.Notifications
{
    public interface INotificationService
    {
        /// <summary>
        /// If omitted, the duration defaults to Int32.MaxValue milliseconds and the priority to 10.
        /// </summary>
        Warning ShowWarning(string title, string message, int displayDurationInMs = Int32.MaxValue, int priority = 10);
        void HideWarning(Warning warning);
        void HideAllWarnings();
        event Action<string, string> WarningShown;
        event Action WarningHidden;

        Tip ShowTip(string message, int displayDurationInMs = Int32.MaxValue, int priority = 10);
        void HideTip(Tip tip);
        void HideAll();
        event Action<string> TipShown;
        event Action TipHidden;
    }
}
