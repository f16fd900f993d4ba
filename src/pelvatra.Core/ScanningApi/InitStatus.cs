/*
 * Status codes for initialization, with OK as 0 and failures numbered after it.
 */
namespace pelvatra.Core.ScanningApi
{
	public enum InitStatus
	{
		OK = 0,
		ERROR = 1,
		SENSOR_NOT_FOUND = 2,
		NOT_SUPPORTED_SENSOR = 3,
		PLATFORM_CAMERA_ERROR = 4,
	}
}
