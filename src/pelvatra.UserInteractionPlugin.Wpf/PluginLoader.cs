using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;
using pelvatra.UserInteractionPlugin.Wpf;

namespace pelvatra.UserInteractionPlugin
{
    public class PluginLoader : IMvxPluginLoader
    {
        public void EnsureLoaded()
        {
            Mvx.RegisterSingleton<IUserInteraction>(new UserInteraction());
        }
    }
}
