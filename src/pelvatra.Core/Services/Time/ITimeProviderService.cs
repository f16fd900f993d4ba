/*
 * Fetches the current time from an NTP source asynchronously and returns it as a long.
 */
using System.Threading.Tasks;


namespace pelvatra.Core.Services.Time
{
    public interface ITimeProviderService
    {
        Task<long> GetNtpTimeAsync();
    }
}
