/*
 * Reads the sensor's name and firmware from the native scanning SDK and reports a fixed key-frame
 * rate. GetNameAndFW pins two zeroed 256-byte buffers so the native call can write into them, then
 * decodes each buffer with ToString. It returns whether the SDK reported success, and it fills
 * both strings either way.
 */
using System.Text;
using pelvatra.Core.DllImport;

namespace pelvatra.Core.ScanningApi
{
    // The depth camera as the native scanning SDK sees it.
    public class CameraApi : ICameraApi
    {
        const int KEYFRAMES_RATE = 30;
        const int BUFFER_SIZE = 256;

        public unsafe bool GetNameAndFW(out string name, out string firmware)
        {
            byte[] nameBuffer = new byte[BUFFER_SIZE];
            byte[] firmwareBuffer = new byte[BUFFER_SIZE];
            ScanningSdkStatus status;
            fixed (byte* namePtr = nameBuffer, firmwarePtr = firmwareBuffer)
                status = SharedLibrary.ScanningSdkMethods.GetSensorNameAndFirmware(namePtr, BUFFER_SIZE, firmwarePtr, BUFFER_SIZE);

            name = ToString(nameBuffer);
            firmware = ToString(firmwareBuffer);
            return status == ScanningSdkStatus.SCANNING_SDK_OK;
        }

        public int KeyFrameRate()
        {
            return KEYFRAMES_RATE;
        }

        static string ToString(byte[] buffer)
        {
            // Text stops at the first zero byte, as in a C string, so "ABC\0..." gives "ABC"; a
            // buffer with no zero byte is decoded whole.
            int length = System.Array.IndexOf(buffer, (byte)0);
            return Encoding.UTF8.GetString(buffer, 0, length < 0 ? buffer.Length : length);
        }
    }
}
