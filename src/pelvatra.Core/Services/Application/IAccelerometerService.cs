/*
 * Contract for three-axis accelerometer readings delivered to callbacks that callers subscribe and
 * unsubscribe explicitly, plus an enabled flag.
 */
namespace pelvatra.Core.Services.Application
{
    public delegate void AccelerometerDataChanged(double x, double y, double z);

    public interface IAccelerometerService
    {
        bool IsEnabled { get; }

        void SubscribeToDataChangedEvent (AccelerometerDataChanged method);
        void UnsubscribeFromDataChangedEvent (AccelerometerDataChanged method);
    }
}
