/*
 * Gets the current time from an NTP server with a single SNTP request over UDP and returns it as
 * seconds since 1970. It returns 0 when no answer arrives within three seconds or when anything
 * fails.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using MvvmCross.Platform;


namespace pelvatra.Core.Services.Time
{
    public class TimeProviderService : ITimeProviderService
    {
        const string DEFAULT_NTP_SERVER = "pool.ntp.org";
        const int NTP_PORT = 123;
        const int TIMEOUT_MS = 3000;
        const long SECONDS_FROM_1900_TO_1970 = 2208988800L;

        public async Task<long> GetNtpTimeAsync()
        {
            // "host" or "host:port"; the PELVATRA_NTP_SERVER environment variable points it at another server
            string ntpServer = Environment.GetEnvironmentVariable("PELVATRA_NTP_SERVER") ?? DEFAULT_NTP_SERVER;
            try
            {
                // A port after a colon has to be a number; anything else makes int.Parse throw,
                // and the method then returns 0.
                string[] server = ntpServer.Split(':');
                using (var client = new UdpClient())
                {
                    // The request is 48 bytes, with only the first byte set and the rest left
                    // zero.
                    var request = new byte[48];
                    request[0] = 0x1B; // SNTP version 3, client mode
                    await client.SendAsync(request, request.Length, server[0], server.Length > 1 ? int.Parse(server[1]) : NTP_PORT);

                    var receiving = client.ReceiveAsync();
                    // The receive races a three-second delay, and 0 is returned if the delay
                    // finishes first.
                    if (await Task.WhenAny(receiving, Task.Delay(TIMEOUT_MS)) != receiving)
                        return 0;

                    byte[] answer = receiving.Result.Buffer;
                    // Bytes 40 to 43 are the whole seconds of the transmit timestamp, big-endian
                    // and counted from 1900; the fraction in bytes 44 to 47 is dropped. An answer
                    // shorter than 44 bytes throws, which gives 0.
                    long seconds = (long)answer[40] << 24 | (long)answer[41] << 16 | (long)answer[42] << 8 | answer[43];
                    // Subtracting the seconds from 1900 to 1970 gives Unix time: 3900000000
                    // becomes 1691011200.
                    return seconds - SECONDS_FROM_1900_TO_1970;
                }
            }
            catch (Exception ex)
            {
                Mvx.Warning("Unable to get time from NTP server {0}: {1}", ntpServer, ex.Message);
                return 0;
            }
        }
    }
}
