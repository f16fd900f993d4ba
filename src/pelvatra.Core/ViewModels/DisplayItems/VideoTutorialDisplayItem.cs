/*
 * Supplies localized captions for a help view of video tutorials and tracks which of its tabs is
 * selected, notifying bindings when that changes.
 */
using pelvatra.Core.Resources;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Auth;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;

namespace pelvatra.Core.ViewModels.DisplayItems
{
    public class VideoTutorialDisplayItem : MvxNotifyPropertyChanged
    {
        public string Title
        {
            get { return Localization.HelpVideoTutorials; }
        }

        public string BustTabLabel
        {
            get { return Localization.HelpHowToScanBust; }
        }

        public string FullBodyTabLabel
        {
            get { return Localization.HelpHowToScanFullBody; }
        }

        public string IntroductionLabel
        {
            get { return Localization.HelpIntroduction; }
        }

        private int selectedTab = 0;
        public int SelectedTab
        {
            get { return selectedTab; }
            set
            {
                // Notifies only on a real change, so setting the current tab again raises nothing;
                // the tab at index 0 is selected initially.
                if (selectedTab != value)
                {
                    selectedTab = value;
                    RaisePropertyChanged(() => SelectedTab);
                }
            }
        }
    }
}
