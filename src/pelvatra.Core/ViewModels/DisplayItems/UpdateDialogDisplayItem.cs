/*
 * Drives the update prompt shown in the gallery. CheckForUpdatesAsync asks the updating service
 * for a new version and, if one exists, sets the question text and button visibility and asks the
 * gallery to show this item. Choosing yes turns the same dialog into a progress display,
 * subscribes to the service's download events and starts the download. Progress events rewrite
 * Message, and completion tries to apply the update on success. The no and cancel commands and
 * download completion all leave through HideDialog, which detaches the event handlers before
 * asking the gallery to hide the dialog.
 */
using System;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using pelvatra.Core.Services.Update;
using pelvatra.Core.Resources;
using pelvatra.Core.Services.Analytics;
using MvvmCross.Platform;

namespace pelvatra.Core.ViewModels.DisplayItems
{
	public class UpdateDialogDisplayItem : MvxNotifyPropertyChanged
    {    
        /// <summary>
        /// Both services are resolved from the MvvmCross container when the item is constructed, so
        /// they must be registered before then.
        /// </summary>
        private IUpdatingService updatingService = Mvx.Resolve<IUpdatingService>();
        private IAnalyticsService analyticsService = Mvx.Resolve<IAnalyticsService>();
        private GalleryViewModel galleryViewModel = null;

        private string title = string.Empty;
        private string message = string.Empty;
        private bool isYesButtonVisible = true;
        private bool isNoButtonVisible = true;
        private bool isCancelButtonVisible = false;
         

		public UpdateDialogDisplayItem(GalleryViewModel viewModel)
		{
			galleryViewModel = viewModel;
		}

        public string Title
        {
            get 
			{ 
				return title; 
			}
            set
			{ 
				title = value;
				RaisePropertyChanged(() => Title);
			}
        }

		public string Message
		{
            get 
			{ 
				return message; 
			}
			set
			{ 
				message = value; 
				RaisePropertyChanged(() => Message);
			}
		}

        public string YesButtonLabel
        {
            get { return Localization.Yes; }
        }

        public bool IsYesButtonVisible
		{
			get { return isYesButtonVisible; }
			set 
			{ 
				isYesButtonVisible = value; 
				RaisePropertyChanged(() => IsYesButtonVisible); 
			}
		}

        public ICommand YesButtonCommand
		{
            get 
			{
                return new MvxCommand(() => 
				{
                    Title = Localization.DownloadingNewVersion;
                    // Shows 0 % right away, before the first progress event arrives.
                    Message = string.Format("{0}: 0 %", Localization.Progress);

                    IsYesButtonVisible = false;
                    IsNoButtonVisible = false;
                    IsCancelButtonVisible = true;

                    // Handlers are attached before the download starts so no early progress or
                    // completion event is missed.
                    SubscribeToDownloadingEvents();
                    // The download task is not awaited; the command returns at once and the
                    // outcome arrives through the DownloadingComplete handler.
                    updatingService.DownloadUpdatesAsync();
				});
			}
        }

        public string NoButtonLabel
        {
            get { return Localization.No; }
        }

        public bool IsNoButtonVisible
        {
            get { return isNoButtonVisible; }
            set
            {
                isNoButtonVisible = value;
                RaisePropertyChanged(() => IsNoButtonVisible); 
            }
        }

        public ICommand NoButtonCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    HideDialog();
                    analyticsService.TrackEvent(AnalyticsCategory.Update, "DoNotLikeUpdate", null);
                });
            }
        }

        public string CancelButtonLabel
        {
            get { return Localization.Cancel; }
        }

        public bool IsCancelButtonVisible
        {
            get { return isCancelButtonVisible; }
            set
            {
                isCancelButtonVisible = value;
                RaisePropertyChanged(() => IsCancelButtonVisible); 
            }
        }


        public ICommand CancelButtonCommand
        {
            get 
            { 
                return new MvxCommand(() =>
                {
                    updatingService.CancelDownloading();
                    HideDialog();
                }); 
            }
        }


		public async void CheckForUpdatesAsync()
		{
            // Checking runs only when the service reports NotChecking, so calls made while the
            // service is in any other state do nothing.
            if (updatingService.CurrentState == UpdatingState.NotChecking)
			{	
                UpdatingState updatingState = await updatingService.CheckForUpdatesAsync();
				if(updatingState == UpdatingState.UpdateAvailable) 
				{
                    Title = Localization.NewVersionAvailable;
                    Message = Localization.WouldYouLikeToDownloadNow;
                    // Button visibility is reset because an earlier run may have left the dialog
                    // in its downloading layout.
                    IsYesButtonVisible = true;
                    IsNoButtonVisible = true;
                    IsCancelButtonVisible = false;

                    galleryViewModel.ShowDialog(GalleryViewModel.DialogType.Update, this);
				}
			}
        }

        private void OnDownloadingProgressChanged(int percents)
        {
            // For percents 42 this shows the localized progress label followed by ": 42 %".
            Message = string.Format("{0}: {1} %", Localization.Progress, percents);
        }

        private void OnDownloadingComplete(bool isSuccess)
        {
            if (isSuccess)
            {
                updatingService.TryUpdateApp();
            }
            // The dialog hides whether or not the download succeeded.
            HideDialog();
        }

        private void HideDialog()
        {
            UnSubscribeFromDownloadingEvents();
            galleryViewModel.HideUpdateDialog();
        }

        private void SubscribeToDownloadingEvents()
        {
            updatingService.DownloadingComplete += OnDownloadingComplete;
            updatingService.DownloadingProgressChanged += OnDownloadingProgressChanged;
        }
        
        private void UnSubscribeFromDownloadingEvents()
        {
            updatingService.DownloadingComplete -= OnDownloadingComplete;
            updatingService.DownloadingProgressChanged -= OnDownloadingProgressChanged;
        }
		
	}
}
