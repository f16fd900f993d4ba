/*
 * Backs the confirm-quit dialog shown during scanning. When the do-not-ask-again box is ticked,
 * either button first saves that choice in the app parameters and clears NeedToShowQuitDialog on
 * the scanning view model. The dialog is then closed through CloseQuitDialog, with false passed
 * for the quit button and true for the continue button.
 */
using pelvatra.Core.Resources;
using pelvatra.Core.Services.UserSettings;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Linq.Expressions;
using System.Windows.Input;

namespace pelvatra.Core.ViewModels.DisplayItems
{
    public class StopScanningDialogDisplayItem : MvxNotifyPropertyChanged
    {
        private ScanningViewModel viewModel = null;
        private IAppParamsService appParamsService = null;
        private bool notToAskAgain = false;

        public StopScanningDialogDisplayItem(ScanningViewModel viewModel, IAppParamsService appParamsService)
        {
            this.viewModel = viewModel;
            this.appParamsService = appParamsService;
        }

        public string Title { get { return Localization.AreYouSureWantToQuit; } }

        public string Description { get { return Localization.AllDataWillBeLost; } }

        public string AskAgainLabel { get { return Localization.DoNotAskAgain; } }

        public bool NotToAskAgain
        {
            get { return notToAskAgain; }
            set
            {
                notToAskAgain = value;
                // The notice is raised by property name, so renaming the property requires
                // changing this string too.
                RaisePropertyChanged("NotToAskAgain");
            }
        }

        public string YesButtonLabel { get { return Localization.YesQuit; } }

        public string NoButtonLabel { get { return Localization.ContinueScanning; } }

        public ICommand YesCommand
        {
            get
            {
                return new MvxCommand(
                  () =>
                  {
                      // The preference is saved before CloseQuitDialog runs, so it is stored
                      // whichever way the dialog closes. With the box unticked, neither the saved
                      // settings nor NeedToShowQuitDialog change.
                      if (NotToAskAgain)
                      {
                          appParamsService.SaveParameters(showQuitDialogDuringScanning: false);
                          viewModel.NeedToShowQuitDialog = false;
                      }
                      viewModel.CloseQuitDialog(false);
                  });
            }
        }

        public ICommand NoCommand
        {
            get
            {
                return new MvxCommand(
                  () =>
                  {
                      if (NotToAskAgain)
                      {
                          appParamsService.SaveParameters(showQuitDialogDuringScanning: false);
                          viewModel.NeedToShowQuitDialog = false;
                      }
                      viewModel.CloseQuitDialog(true);
                  });
            }
        }
    }
}
