/*
 * Adapts the default Windows accelerometer to the app's callback model. Subscribers are kept in
 * one list that also serves as the lock for subscribing, unsubscribing and dispatching. The sensor
 * event is hooked only while at least one callback is registered. Each reading is fanned out as X,
 * Y and Z accelerations.
 */
using System.Collections.Generic;
using Windows.Devices.Sensors;
using pelvatra.Core.Services.Application;

namespace pelvatra.Windows.Services
{
    public class AccelerometerService : IAccelerometerService
    {
        private Accelerometer accelerometer = Accelerometer.GetDefault();
        private List<AccelerometerDataChanged> dataChangedCallbacks = new List<AccelerometerDataChanged>();

        public bool IsEnabled
        {
            get
            {
                // This is false when the device has no default accelerometer. In that case
                // subscriptions are still recorded but never invoked.
                return (accelerometer != null);
            }
        }

        public void SubscribeToDataChangedEvent(AccelerometerDataChanged method)
        {
            lock (dataChangedCallbacks)
            {
                // The sensor handler is attached when the first callback arrives.
                // UnsubscribeFromDataChangedEvent detaches it when the last callback leaves, so
                // readings are not received while nobody listens.
                if (dataChangedCallbacks.Count == 0)
                {
                    if (accelerometer != null)
                    {
                        accelerometer.ReadingChanged += this.ReadingChanged;
                    }
                }

                dataChangedCallbacks.Add(method);
            }
        }

        public void UnsubscribeFromDataChangedEvent(AccelerometerDataChanged method)
        {
            lock (dataChangedCallbacks)
            {
                // Remove drops one occurrence only. A callback added twice is called twice per
                // reading and must be removed twice. An unknown callback changes nothing.
                if (dataChangedCallbacks.Remove(method) && dataChangedCallbacks.Count == 0 && accelerometer != null)
                {
                    accelerometer.ReadingChanged -= this.ReadingChanged;
                }
            }
        }

        private void ReadingChanged(Accelerometer sender, AccelerometerReadingChangedEventArgs e)
        {
            var reading = e.Reading;

            // Dispatch holds the same lock as subscribe and unsubscribe, so the list cannot be
            // changed by another thread during the loop.
            lock (dataChangedCallbacks)
            {
                foreach (var callback in dataChangedCallbacks)
                {
                    callback(reading.AccelerationX, reading.AccelerationY, reading.AccelerationZ);
                }
            }
        }
    }
}
