/*
 * Contract for a debug-mode flag and for setting, locating, starting and stopping log output.
 */
namespace pelvatra.Core.Services.Application
{
    public interface IDebugService
    {
        bool    IsDebugMode { get; set; }
        string  GetLogDirectory();
        void    SetLogDirectory(string logsDirectory);
        void    StopLogging();
        void    StartLogging();
    }
}
