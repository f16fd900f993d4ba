/*
 * Static helpers that resolve the app parameters service on every access, so each read sees the
 * currently stored local cloud settings. Local cloud mode is on only when both the stored setting
 * is enabled and the user service allows it. The address is built as an http URL from the stored
 * IP and port strings, with no validation of either.
 */
using System;

using Cirrious.CrossCore;

using pelvatra.Core.Services.UserSettings;
using pelvatra.Core.Services.Auth;

namespace pelvatra.Core.Services.Network
{
    public class LocalCloudHelper
    {
        public LocalCloudHelper()
        {
        }

        public static bool IsLocalCloudMode 
        {
            get 
            {
                var localCloudSettings = Mvx.Resolve<IAppParamsService>().GetLocalCloudSettings();
                var userService = Mvx.Resolve<IUserService>();

                return localCloudSettings.IsLocalCloudEnabled && userService.IsLocalCloudAllowed;
            }
        }

        public static string LocalCloudAddress
        {
            get 
            {
                var localCloudSettings = Mvx.Resolve<IAppParamsService>().GetLocalCloudSettings();
                return String.Format("http://{0}:{1}", localCloudSettings.LocalCloudIP, localCloudSettings.LocalCloudPort);
            }
        }
    }
}
