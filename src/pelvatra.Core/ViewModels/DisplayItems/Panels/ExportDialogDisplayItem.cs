/*
 * View model for a panel that sends the currently loaded bundle through the export service with a
 * user-edited title, description and category. Opening the panel through IsOpen captures the
 * bundle from the parent view model, prefills the text fields and resets closeHandle. Closing the
 * panel signals that handle, so WaitForCloseAsync can report whether an export succeeded.
 * ExportCommand runs DoExportAsync, which shows a progress dialog, awaits the export, and waits
 * for the user to dismiss that dialog before the panel hides itself. Callers therefore open the
 * panel, then await WaitForCloseAsync to learn the outcome.
 */
using System;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using pelvatra.Core.ViewModels.BaseViewModels;
using pelvatra.Core.Resources;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.Sharing.Export;
using pelvatra.Core.Services.DataBundles;
using pelvatra.UserInteractionPlugin;

namespace pelvatra.Core.ViewModels.DisplayItems.Panels
{
    public class ExportDialogDisplayItem : BasePanelDisplayItem
    {        
        private UserInteractionPlugin.IUserInteraction userInteraction;
        private IUserService userService;
        private IExportService exportService;
        private IBundleService bundleService;
        private ModelViewerViewModel viewModel;
        private DataBundle bundle;
        /// <summary>
        /// Result of the last export in the current open session; it is reset to false on each open
        /// and read by WaitForCloseAsync after the panel closes.
        /// </summary>
        private bool isExportMade;
        /// <summary>
        /// Starts signaled, so if the panel was never opened, WaitForCloseAsync returns at once
        /// with isExportMade, which is false; it is reset on open and set on close.
        /// </summary>
        private ManualResetEvent closeHandle = new ManualResetEvent(true);

        private string title = string.Empty;
        private string description = string.Empty;
        private int categorySelectedItem = 0;

        public ExportDialogDisplayItem(
            ModelViewerViewModel viewModel,            
            UserInteractionPlugin.IUserInteraction userInteraction, 
            IUserService userService, IExportService exportService, IBundleService bundleService)
    	{
            this.viewModel = viewModel;
            this.userInteraction = userInteraction;
            this.userService = userService;
            this.exportService = exportService;
            this.bundleService = bundleService;

            // Categories come from the signed-in user; with no current user ExportCategories stays
            // null and the export sends an empty category.
            User user = userService.CurrentUser;
            if (user != null)
            {
                ExportCategories = user.ExportCategories;
            }
    	}

        public override bool IsOpen
        {
            get { return base.IsOpen; }
            set
            {
                if (value == true)
                {
                    // Reset before base.IsOpen changes, so any waiter started after this point
                    // blocks until the matching close.
                    closeHandle.Reset();
                    
                    // The bundle is captured at open time, so later changes to the parent's bundle
                    // display item do not affect this session's export.
                    bundle = viewModel.BundleDisplayItem.Bundle;
                    if (bundle != null)
                    {
                        Title = bundle.Name;
                        Description = bundle.Description;
                    }

                    isExportMade = false;
                }
                else
                {
                    closeHandle.Set();
                }

                base.IsOpen = value;
            }
        }

        public string TitleLabel
        {
            get { return Localization.Title; }
        }

        public string SendButtonLabel
        {
            get { return Localization.Send; }
        }

        public string DescriptionLabel
        {
            get { return Localization.Description; }
        }

        public string CancelButtonLabel
        {
            get { return Localization.Cancel; }
        }

        public string ExportButtonLabel
        {
            get { return Localization.Send; }
        }

        public string ExportTypeLabel
        {
            get { return Localization.ExportType; }
        }

        public string Title
        { 
            get { return title; }
            set 
            {
                title = value;
                RaisePropertyChanged(() => Title);
                // IsExportButtonEnabled depends only on the title, so it is re-notified whenever
                // the title changes. An empty or null title disables export, but a title of only
                // spaces still enables it.
                RaisePropertyChanged(() => IsExportButtonEnabled);
            }
        }

        public string Description
        { 
            get { return description; }
            set 
            {
                description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        public string[] ExportCategories { get; private set; }

        public int CategorySelectedItem
        { 
            get { return categorySelectedItem; }
            set
            {
                categorySelectedItem = value;
                RaisePropertyChanged(() => CategorySelectedItem);
            }
        }

        public bool IsExportButtonEnabled
        {
            get { return !String.IsNullOrEmpty(title); }
        }

        public ICommand ExportCommand
        { 
            get 
            {
                return new MvxCommand(async () => 
                {
                    // The panel hides only on success; on failure it stays open with the entered
                    // values so the user can retry.
                    isExportMade = await DoExportAsync();
                    if (isExportMade)
                    {
                        HidePanel();
                    }
                }); 
            }
        }

        public ICommand CancelCommand
        { 
            get 
            { 
                return new MvxCommand(() => HidePanel()); 
            }
        }

        private void HidePanel()
        {
            viewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.Export);
        }

        public Task<bool> WaitForCloseAsync()
        {
            // WaitOne blocks a thread-pool thread, not the caller, until IsOpen is set to false.
            return Task.Run(() =>
            {
                closeHandle.WaitOne();
                return isExportMade;
            });
        }

        private async Task<bool> DoExportAsync()
        {
            if (bundle != null)
            {
                // Do export
                ProgressDialogDisplayItem progressDialogDisplayItem = new ProgressDialogDisplayItem() 
                {
                    Title = Localization.ExportTitle,
                    Description = Localization.ExportInProgress, 
                    YesButtonEnabled = false, 
                };
                viewModel.InvokeShowDialog(ModelViewerViewModel.DialogType.ProgressDialog, progressDialogDisplayItem);

                // CategorySelectedItem must be a valid index into ExportCategories when they are
                // non-null; for example, categories {"A","B"} with index 1 sends "B".
                ExportStatus exportStatus = await exportService.ExportBundleAsync(bundle, Title, Description, ExportCategories != null ? ExportCategories[CategorySelectedItem] : string.Empty);

                if (exportStatus.IsCompleted)
                {
                    // The dialog shows the service's message and its button is enabled so the user
                    // can dismiss it.
                    progressDialogDisplayItem.Update(exportStatus.Message, Localization.ExportTitle, true);
                    
                    // To not lose entered dialog values on retry
                    bundleService.UpdateNameAndDescription(bundle.Id, Title, Description, needCloudSync: false);
                }
                else
                {
                    progressDialogDisplayItem.Update(exportStatus.Message, Localization.ExportError, true);
                }

                // Returning only after the progress dialog closes keeps the panel in place behind
                // it until the user acknowledges the result.
                await progressDialogDisplayItem.WaitForCloseAsync();
                return exportStatus.IsCompleted;
            }
            else
            {
                // Without a bundle nothing is shown to the user; the error is only logged and the
                // command leaves the panel open.
                Mvx.Error("ExportDialogDisplayItem - unable to do export because bundle is null");
                return false;    
            }
        }
    }
}
