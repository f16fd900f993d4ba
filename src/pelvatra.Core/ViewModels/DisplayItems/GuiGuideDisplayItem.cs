/*
 * Supplies the bindable text for a three-tab guide to the application interface: a fixed title,
 * four localized labels per tab, a FAQ link caption and target, and the heading of the selected
 * tab. The view binds SelectedTab, and setting it to a new index raises change notices for both
 * SelectedTab and SelectedItem, so the heading that is shown follows the tab.
 */
using pelvatra.Core.Resources;
using MvvmCross.Core.ViewModels;
using System.Linq.Expressions;

namespace pelvatra.Core.ViewModels.DisplayItems
{
    public class GuiGuideDisplayItem : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Tab headings, built once in the constructor from localized resources. Indexes 0, 1 and 2
        /// match the values SelectedTab may take.
        /// </summary>
        private string[] titles;
        private int selectedTab = 0;

        public GuiGuideDisplayItem()
        {
            this.titles = new string[]
            {
                Localization.HelpGuiTab1,
                Localization.HelpGuiTab2,
                Localization.HelpGuiTab3
            };
        }

        public string Title
        {
            get { return Localization.HelpAppInterfaceGuide; }
        }

        public int SelectedTab
        {
            get { return selectedTab; }
            set
            {
                // Skipping equal values keeps a rebinding from raising notices. SelectedItem is
                // announced as well because it is computed from the tab index and has no setter of
                // its own.
                if (selectedTab != value)
                {
                    selectedTab = value;
                    this.RaisePropertyChanged(() => SelectedTab);
                    this.RaisePropertyChanged(() => SelectedItem);
                }

            }
        }

        public string SelectedItem
        {
            // Only indexes 0 to 2 are valid: with SelectedTab at 3 or at -1 this getter throws
            // IndexOutOfRangeException.
            get { return titles[SelectedTab]; }
        }

        public string Tab1Label1
        {
            get { return Localization.GuiGuideLabel1; }
        }

        public string Tab1Label2
        {
            get { return Localization.GuiGuideLabel2; }
        }

        public string Tab1Label3
        {
            get { return Localization.GuiGuideLabel3; }
        }

        public string Tab1Label4
        {
            get { return Localization.GuiGuideLabel4; }
        }

        public string Tab2Label1
        {
            get { return Localization.GuiGuideLabel5; }
        }

        public string Tab2Label2
        {
            get { return Localization.GuiGuideLabel6; }
        }

        public string Tab2Label3
        {
            get { return Localization.GuiGuideLabel7; }
        }

        public string Tab2Label4
        {
            get { return Localization.GuiGuideLabel8; }
        }

        public string Tab3Label1
        {
            get { return Localization.GuiGuideLabel9; }
        }

        public string Tab3Label2
        {
            get { return Localization.GuiGuideLabel10; }
        }

        public string Tab3Label3
        {
            get { return Localization.GuiGuideLabel11; }
        }

        public string Tab3Label4
        {
            get { return Localization.GuiGuideLabel12; }
        }

        public string FaqLink
        {
            get { return "scanapp.example/faq"; }
        }

        public string FaqLinkUrl
        {
            get { return "https://scanapp.example/faq-windows.html"; }
        }
    }
}
