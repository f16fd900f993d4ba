// Stands in for Windows.Devices.Sensors: no accelerometer is found, so GetDefault() returns null.
using System;

namespace Windows.Devices.Sensors
{
    public class Accelerometer
    {
        private Accelerometer()
        {
        }

        /// <summary>
        /// Always null here, whereas Windows returns the default accelerometer when the device has
        /// one.
        /// </summary>
        public static Accelerometer GetDefault()
        {
            return null;
        }

        public event Action<Accelerometer, AccelerometerReadingChangedEventArgs> ReadingChanged
        {
            add { }
            remove { }
        }
    }

    public class AccelerometerReadingChangedEventArgs
    {
        public AccelerometerReading Reading { get; private set; }
    }

    public class AccelerometerReading
    {
        public double AccelerationX { get; private set; }

        public double AccelerationY { get; private set; }

        public double AccelerationZ { get; private set; }
    }
}
