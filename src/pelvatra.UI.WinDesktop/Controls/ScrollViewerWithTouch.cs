using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace pelvatra.UI.WinDesktop.Controls
{
    /// <summary>
    /// Ignores small touch movements and replaces the built-in inertia with its own deceleration
    /// loop.
    /// </summary>
    public class ScrollViewerWithTouch : ScrollViewer
    {
        /// <summary>
        /// Compared with the squared translation length, so panning starts only after about 7
        /// device-independent pixels (7 squared is 49).
        /// </summary>
        const double scrollingThreshold = 50;
        CancellationTokenSource tokenSource;

        /// <summary>
        /// Handles the touch screen manipulation on the list view.
        /// </summary>
        /// <param name="e">The <see cref="ManipulationDeltaEventArgs"/> instance containing the event data.</param>
        protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
        {
            if (e.IsInertial)
            {
                // let's wait for the end of the inertia;
                e.Handled = true;
                return;
            }

            // A new touch cancels any running inertia so the finger takes over immediately.
            if (tokenSource != null)
            {
                tokenSource.Cancel();
                tokenSource = null;
            }

            if (e.CumulativeManipulation.Translation.LengthSquared > scrollingThreshold)
            {
                base.OnManipulationDelta(e);
            }
        }

        /// <summary>
        /// Called when the processing of manipulation events by a UIElement on which manipulation logic is enabled has ended but inertia processing is starting.
        /// </summary>
        /// <param name="e">The <see cref="ManipulationInertiaStartingEventArgs"/> instance containing the event data.</param>
        protected override void OnManipulationInertiaStarting(ManipulationInertiaStartingEventArgs e)
        {
            var linearVelocity = e.InitialVelocities.LinearVelocity;
            // A vertical velocity of 0.01 or less starts no inertia. The event is handled either
            // way, so the base inertia never runs.
            if (Math.Abs(linearVelocity.Y) > 0.01)
            {
                if (tokenSource != null)
                {
                    tokenSource.Cancel();
                }
                tokenSource = new CancellationTokenSource();
                StartInertia(e.InitialVelocities.LinearVelocity.Y, tokenSource.Token);
            }
            e.Handled = true;
        }
        void StartInertia(double velocity, CancellationToken token)
        {
            Task.Run(() =>
            {
                double currentVelocity;
                // Decelerates by 0.002 per millisecond toward zero. For example, an initial
                // velocity of 1.0 reaches zero after 500 ms.
                double acceleration = (velocity > 0 ? -0.002 : 0.002);
                DateTime prevTime = DateTime.Now;
                currentVelocity = velocity;
                // Stops as soon as the velocity reaches zero or changes sign relative to the
                // start.
                while (velocity * currentVelocity > 0)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    // prevTime is never updated, so the elapsed time always counts from the start
                    // of the inertia.
                    currentVelocity = velocity + acceleration * (DateTime.Now - prevTime).TotalMilliseconds;
                    // Each step scrolls by velocity times 3 ms, matching the sleep below. Invoke
                    // blocks the worker until the UI thread has applied the scroll.
                    Dispatcher.Invoke(new Action<double, double>((vel, ms) =>
                    {
                        ScrollToVerticalOffset(VerticalOffset - vel * ms);
                    }), System.Windows.Threading.DispatcherPriority.Render, currentVelocity, 3.0);
                    Thread.Sleep(3);
                }
            });
        }

    }
}
