/*
 * Drives a four-tab how-to-scan help page: it holds the selected tab, the title shown for it,
 * whether a video tutorial button appears, and the localized labels for each tab. Setting
 * SelectedTab to a new value calls ChangeTabTitle, which sets TabTitle and IsVideoButtonVisible
 * through their setters, so each raises its own notice. The video command reads the same selected
 * tab and asks the owning HelpViewModel to open a tutorial. The command and the visible button
 * stay in step only while tab changes go through SelectedTab.
 */
using pelvatra.Core.Resources;
using MvvmCross.Core.ViewModels;
using System.Linq.Expressions;
using System.Windows.Input;

namespace pelvatra.Core.ViewModels.DisplayItems
{
    public class HowToScanDisplayItem : MvxNotifyPropertyChanged
    {
        private HelpViewModel viewModel;
        /// <summary>
        /// The initial title and the hidden video button match the state ChangeTabTitle would set
        /// for tab 0, since the setter never runs for the initial value.
        /// </summary>
        private string tabTitle = Localization.HelpHowToScanTab1;
        private bool isVideoButtonVisible = false;
        private int selectedTab = 0;

        public HowToScanDisplayItem(HelpViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public string Title
        {
            get { return Localization.HelpHowToScan; }
        }

        public string TabTitle
        {
            get { return tabTitle; }
            set
            {
                tabTitle = value;
                this.RaisePropertyChanged(() => TabTitle);
            }
        }

        public bool IsVideoButtonVisible
        {
            get { return isVideoButtonVisible; }
            set
            {
                isVideoButtonVisible = value;
                this.RaisePropertyChanged(() => IsVideoButtonVisible);
            }
        }

        public string VideoTutorialLabel
        {
            get { return Localization.HelpWatchVideoTutorial; }
        }

        public int SelectedTab
        {
            get { return selectedTab; }
            set
            {
                // ChangeTabTitle runs before the SelectedTab notice, so by the time bound views
                // react to the tab change, the title and button visibility already match it.
                if (selectedTab != value)
                {
                    selectedTab = value;
                    ChangeTabTitle(selectedTab);
                    this.RaisePropertyChanged(() => SelectedTab);
                }
            }
        }

        public ICommand OpenVideoTutorialCommand
        {
            get
            {
                // A new command is built on each read. It does nothing unless tab 2 or 3 is
                // selected, and it maps tab 2 to tutorial 0 and tab 3 to tutorial 1, so selecting
                // the fourth tab (index 3) opens tutorial 1.
                return new MvxCommand(
                  () =>
                  {
                      if (selectedTab == 2 || selectedTab == 3)
                      {
                          viewModel.OpenVideoTutorial(selectedTab == 2 ? 0 : 1);
                      }
                  });
            }
        }

        public string Tab1Label1
        {
            get { return Localization.HowToScanTab1Label1; }
        }

        public string Tab1Label2
        {
            get { return Localization.HowToScanTab1Label2; }
        }

        public string Tab1Label3
        {
            get { return Localization.HowToScanTab1Label3; }
        }

        public string Tab1Label4
        {
            get { return Localization.HowToScanTab1Label4; }
        }

        public string Tab1Label5
        {
            get { return Localization.HowToScanTab1Label5; }
        }

        public string Tab2Label1
        {
            get { return Localization.HowToScanTab2Label1; }
        }

        public string Tab2Label2
        {
            get { return Localization.HowToScanTab2Label2; }
        }

        public string Tab2Label3
        {
            get { return Localization.HowToScanTab2Label3; }
        }

        public string Tab3Label1
        {
            get { return Localization.HowToScanTab3Label1; }
        }

        public string Tab3Label2
        {
            get { return Localization.HowToScanTab3Label2; }
        }

        public string Tab3Label3
        {
            get { return Localization.HowToScanTab3Label3; }
        }

        public string Tab3Label4
        {
            get { return Localization.HowToScanTab3Label4; }
        }

        public string Tab3Label5
        {
            get { return Localization.HowToScanTab3Label5; }
        }

        public string Tab4Label1
        {
            get { return Localization.HowToScanTab4Label1; }
        }

        public string Tab4Label2
        {
            get { return Localization.HowToScanTab4Label2; }
        }

        private void ChangeTabTitle(int tabNumber)
        {
            // Only indexes 0 to 3 are handled; any other value leaves TabTitle and
            // IsVideoButtonVisible as they were. The video button is shown only for tabs 2 and 3,
            // the same tabs the video command accepts.
            switch (tabNumber)
            {
                case 0:
                    TabTitle = Localization.HelpHowToScanTab1;
                    IsVideoButtonVisible = false;
                    break;
                case 1:
                    TabTitle = Localization.HelpHowToScanTab2;
                    IsVideoButtonVisible = false;
                    break;
                case 2:
                    TabTitle = Localization.HelpHowToScanTab3;
                    IsVideoButtonVisible = true;
                    break;
                case 3:
                    TabTitle = Localization.HelpHowToScanTab4;
                    IsVideoButtonVisible = true;
                    break;
            }
        }
    }
}
