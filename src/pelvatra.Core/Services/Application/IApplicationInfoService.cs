/*
 * Contract that reports which app variant is running, with Scanner as the zero value, plus
 * descriptive strings about the app, operating system, firmware and device.
 */
namespace pelvatra.Core.Services.Application
{
    public enum ApplicationType
    {
        Scanner,
        GameAvatar
    }

    public interface IApplicationInfoService
    {
        ApplicationType GetAppType();

        string  GetAppName();
        string  GetVersion();
        string  GetOSVersion();
        string  GetOSType();
        string  GetFirmwareVersion();
        string  GetDeviceName();
        string  GetSpecialType();
        string  MiscClientInfo();
    }
}
