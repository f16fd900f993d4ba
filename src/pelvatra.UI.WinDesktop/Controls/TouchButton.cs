/*
 * Button that shows touch manipulation as its pressed state. Manipulation is enabled in the
 * constructor, starting sets IsPressed and completing clears it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace pelvatra.UI.WinDesktop.Controls
{
    public class TouchButton: Button
    {
        public TouchButton()
        {
            IsManipulationEnabled = true;
        }

        protected override void OnManipulationStarted(ManipulationStartedEventArgs e)
        {
            base.OnManipulationStarted(e);
            IsPressed = true;
            // Cancelling the manipulation lets WPF promote the touch to mouse events, so the
            // button's normal click handling can still run.
            e.Cancel();
        }

        protected override void OnManipulationCompleted(ManipulationCompletedEventArgs e)
        {
            base.OnManipulationCompleted(e);
            IsPressed = false;
            e.Cancel();
        }
    }
}
