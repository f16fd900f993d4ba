/*
 * Windows system utilities for the core app: virtual keyboard control, free disk space, free RAM
 * and application shutdown. Failures are logged and reported as -1 instead of thrown. The RAM
 * counter is created on first use and reused. One failed creation disables it for the life of the
 * instance.
 */
using pelvatra.UserInteractionPlugin.Wpf;
using pelvatra.Core.Services.Application;
using System.Windows;
using MvvmCross.Platform;
using System;
using System.Diagnostics;
using System.IO;

namespace pelvatra.Windows.Services
{
    public class WinSystemUtilsService : ISystemUtilsService
    {
        private PerformanceCounter memoryCounter;
        /// <summary>
        /// Once set, this flag stops further attempts to create the counter, so GetFreeMBytesRAM
        /// returns -1 without retrying.
        /// </summary>
        private bool memoryCounterInvalid = false;

        public void ShowKeyboard()
        {
            VirtualKeyboard.Show();
        }

        public void HideKeyboard()
        {
            VirtualKeyboard.Hide();
        }

        public bool IsKeyboardVisible
        {
            get
            {
                return VirtualKeyboard.IsVisible;
            }
        }

        public long GetFreeDiskSpace()
        {
            try
            {
                // The drive that holds the common application data folder is checked. For example,
                // a root of "C:\" matches the DriveInfo named "C:\". A drive that is not ready is
                // skipped, and no match gives -1.
                string currentDisk = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                DriveInfo[] driveInfo = DriveInfo.GetDrives();
                foreach (DriveInfo drive in driveInfo)
                {
                    if (drive.IsReady && String.Compare(currentDisk, drive.Name) == 0)
                    {
                        return drive.TotalFreeSpace;
                    }
                }

                Mvx.Warning("FileHelperService.GetFreeDiskSpace - couldn't find drive: {0}", currentDisk);

                return -1;
            }
            catch (Exception e)
            {
                Mvx.Error("Exception during getting free disk space: {0}", e);
                return -1;
            }
        }

        public long GetFreeMBytesRAM()
        {
            try
            {
                // The counter is built lazily on the first call. CreateMemoryCounter sets the
                // invalid flag itself when it fails, so the check below then returns -1.
                if (memoryCounter == null && !memoryCounterInvalid)
                {
                    CreateMemoryCounter();
                }

                if (memoryCounter != null && !memoryCounterInvalid)
                {
                    // The counter reports available megabytes as a float, and the cast drops the
                    // fraction.
                    return (long)memoryCounter.NextValue();
                }

                return -1;
            }
            catch (Exception e)
            {
                Mvx.Error("Exception during getting free RAM: {0}", e);
                return -1;
            }
        }

        public void CloseApplication()
        {
            Application.Current.Shutdown();
        }

        private bool CreateMemoryCounter()
        {
            try
            {
                memoryCounter = new PerformanceCounter("Memory", "Available MBytes");
                return true;
            }
            catch (Exception e)
            {
                Mvx.Error("Unable to create performance counter for RAM detection: {0}", e);
                memoryCounterInvalid = true;
                return false;
            }
        }
    }
}
