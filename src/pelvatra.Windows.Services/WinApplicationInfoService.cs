/*
 * Reports application, OS, device and hardware details. Fixed values are returned directly. Costly
 * ones come from reflection, the scanning service, a JSON settings file in the install folder, or
 * WMI queries, and are cached. Each getter checks its cache under one shared mutex, and on a miss
 * calls an Update method. That method runs the Find lookup outside the lock and then stores the
 * result under the lock. Find methods catch their own errors and return a fallback instead of
 * throwing.
 */
using System;
using System.IO;
using System.Management;
using System.Reflection;
using pelvatra.Core.ScanningApi;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.FileSystem;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using Newtonsoft.Json.Linq;

namespace pelvatra.Windows.Services
{
    public class ApplicationInfoService : IApplicationInfoService
    {
        private delegate string ObtainInfo();

        private const string CUSTOM_SETTINGS_FILE = "common_custom_settings.json";
        private const string APP_NAME = "pelvaTra Scanner 2.0";

        private IMvxFileStore fileStore;
        private IFileHelperService fileHelperService;

        /// <summary>
        /// An empty string marks a cache slot as not yet filled, so any lookup that returns an
        /// empty value is repeated on every call.
        /// </summary>
        private string cachedAppVersion = String.Empty;
        private string cachedFwVersion = String.Empty;
        private string cachedSpecialType = String.Empty;
        private string cachedMiscClientInfo = String.Empty;

        private string cachedDeviceModel = String.Empty;

        private object mutex = new object();

        public ApplicationInfoService(IMvxFileStore fileStore, IFileHelperService fileHelperService)
        {
            this.fileStore = fileStore;
            this.fileHelperService = fileHelperService;
        }

        public ApplicationType GetAppType()
        {
            return ApplicationType.Scanner;
        }

        public string GetAppName()
        {
            return APP_NAME;
        }

        public string GetOSVersion()
        {
            return Environment.OSVersion.VersionString;
        }

        public string GetOSType()
        {
            return "Windows";
        }

        public string GetVersion()
        {
            // The lock covers only the cache check. The lookup in UpdateAppVersion runs unlocked,
            // so two threads missing at the same time may both run it, and the later store wins.
            lock (mutex)
            {
                if (!String.IsNullOrEmpty(cachedAppVersion))
                {
                    return cachedAppVersion;
                }
            }

            return UpdateAppVersion();
        }

        public string GetFirmwareVersion()
        {
            lock (mutex)
            {
                if (!String.IsNullOrEmpty(cachedFwVersion))
                {
                    return cachedFwVersion;
                }
            }

           return UpdateFWVersion();
        }

        public string GetSpecialType()
        {
            lock (mutex)
            {
                // FindSpecialType returns an empty string when the file is missing, unreadable or
                // lacks the key. Those cases are never cached, and the file is reread on each
                // call.
                if (!String.IsNullOrEmpty(cachedSpecialType))
                {
                    return cachedSpecialType;
                }
            }

            return UpdateSpecialType();
        }

        public string MiscClientInfo()
        {
            lock (mutex)
            {
                if (!String.IsNullOrEmpty(cachedMiscClientInfo))
                {
                    return cachedMiscClientInfo;
                }
            }

            return UpdateMiscClientInfo();
        }

        public string GetDeviceName()
        {
            lock (mutex)
            {
                if (!String.IsNullOrEmpty(cachedDeviceModel))
                {
                    return cachedDeviceModel;
                }
            }

            return UpdateDeviceModel();
        }

        private string UpdateMiscClientInfo()
        {
            string value = FindMiscClientInfo();

            lock (mutex)
            {
                cachedMiscClientInfo = value;
            }

            return value;
        }

        private string UpdateSpecialType()
        {
            string value = FindSpecialType();

            lock (mutex)
            {
                cachedSpecialType = value;
            }

            return value;
        }

        private string UpdateFWVersion()
        {
            string value = FindFirmwareVersion();

            lock (mutex)
            {
                cachedFwVersion = value;
            }

            return value;
        }

        private string UpdateAppVersion()
        {
            string value = FindAppVersion();

            lock (mutex)
            {
                cachedAppVersion = value;
            }

            return value;
        }

        private string UpdateDeviceModel()
        {
            string value = FindDeviceModel();

            lock (mutex)
            {
                cachedDeviceModel = value;
            }

            return value;
        }

        private string FindAppVersion()
        {
            try
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception e)
            {
                Mvx.Error("Exception during getting application version: {0}", e.ToString());

                return "Unknown";
            }
        }

        private string FindFirmwareVersion()
        {
            string name, version;
            ScanningService.GetCameraNameAndFW(out name, out version);
            // The formatted text is never empty, so it is cached after the first call. For
            // example, name X and version 1.2 give "Device name: X FW: 1.2".
            return String.Format("Device name: {0} FW: {1}", name, version);
        }

        private string FindSpecialType()
        {
            try
            {
                string data;
                // The file is read through a store resolved from the container. A false
                // TryReadTextFile result leads to the empty return below.
                if (Mvx.Resolve<IMvxFileStore>().TryReadTextFile(Path.Combine(fileHelperService.GetInstallationDirectoryPath(), CUSTOM_SETTINGS_FILE), out data))
                {
                    JObject parsedCustomSettings = JObject.Parse(data);

                    // A missing "specialType" key makes SelectToken return null, so ToString
                    // throws. The catch then returns an empty string, just as for malformed JSON.
                    return parsedCustomSettings.SelectToken("specialType").ToString();
                }
            }
            catch(Exception e)
            {
                Mvx.Trace("Could not read custom_settings file: {0}", e.ToString());

                return String.Empty;
            }

            return String.Empty;
        }

        private string FindMiscClientInfo()
        {
            string value = "";
            try
            {
                using ManagementObjectSearcher Sys = new ManagementObjectSearcher("select * from Win32_ComputerSystem");
                using ManagementObjectCollection Info = Sys.Get();
                string processors = "";
                string logicalProcessors = "";
                // If WMI returns several objects, the values from the last one are kept.
                foreach (ManagementObject obj in Info)
                {
                    processors = obj["NumberOfProcessors"].ToString();
                    logicalProcessors = obj["NumberOfLogicalProcessors"].ToString();
                }

                // For example, 1 processor and 8 logical processors give "Prc: 1 LogPrc: 8". If
                // the later memory query throws, this partial text is what gets returned.
                value = String.Format("Prc: {0} LogPrc: {1}", processors, logicalProcessors);

                using ManagementObjectSearcher oSys = new ManagementObjectSearcher("select * from CIM_OperatingSystem");
                using ManagementObjectCollection oInfo = oSys.Get();
                string totalVisMem = "";
                foreach (ManagementObject obj in oInfo)
                {
                    totalVisMem = obj["TotalVisibleMemorySize"].ToString();
                }
                // The memory figure is appended as " M: " plus the raw TotalVisibleMemorySize
                // value.
                value += String.Format(" M: {0}", totalVisMem);

            }
            catch (Exception e)
            {
                Mvx.Error("Exception when obtaining misc info: {0}", e.ToString());
            }

            return value;
        }

        private string FindDeviceModel()
        {
            // "Unknown" survives when the query throws or returns no objects. Otherwise the Model
            // of the last object wins.
            string value = "Unknown";

            try
            {
                using ManagementObjectSearcher Sys = new ManagementObjectSearcher("select * from Win32_ComputerSystem");
                using ManagementObjectCollection Info = Sys.Get();
                foreach (ManagementObject obj in Info)
                {
                    value = obj["Model"].ToString();
                }
            }
            catch (Exception e)
            {
                Mvx.Error("Exception during ubtaining device model: {0}", e);
            }

            return value;
        }
    }
}
