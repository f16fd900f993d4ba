/*
 * View model for a panel that emails the parent view model's bundle, by its id, to one or more
 * comma-separated addresses with a title and description. Field setters push change notifications.
 * TitleFieldError is derived from the title, and EmailFieldError is cleared on each email edit so
 * stale errors disappear while typing. ExportCommand validates the title, then the email, and only
 * then shows a progress dialog, awaits the export service and waits for the dialog to be
 * dismissed. On success it closes the panel by switching the active panel to None. UpdateFields
 * lets the parent prefill the title and description.
 */
using System;
using System.Windows.Input;
using System.Linq.Expressions;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using pelvatra.Core.ViewModels.BaseViewModels;
using pelvatra.Core.Services.Sharing.Export;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Resources;
using pelvatra.UserInteractionPlugin;

namespace pelvatra.Core.ViewModels.DisplayItems.Panels
{
    public class ExportToEmailDisplayItem : BasePanelDisplayItem
    {        
        private ModelViewerViewModel viewModel = null;
        private IExportService exportService = null;
        private UserInteractionPlugin.IUserInteraction userInteraction = null;
        
        private string email;
        private string title;
        private string description;
        private ModelFileFormat exportFormat = ModelFileFormat.PlyFormat;

        private string emailFieldError = string.Empty;

        public ExportToEmailDisplayItem(ModelViewerViewModel parentViewModel, IExportService exportService)
        {
            viewModel = parentViewModel;
            this.exportService = exportService;
            // The interaction service is resolved from the MvvmCross container, so it must be
            // registered before this panel is built.
            this.userInteraction = Mvx.Resolve<UserInteractionPlugin.IUserInteraction>();
        }

        public string PanelTitle
        {
            get { return ViewModelWithPanels.PanelTypeToDisplayName(ViewModelWithPanels.PanelType.ExportToEmail); }
        }

        public string Email
        {
            get { return email; }
            set 
            { 
                email = value; 
                RaisePropertyChanged(() => Email);
                // Any edit to the email clears a previous validation message; the next export
                // attempt validates again.
                EmailFieldError = string.Empty;
            }
        }

        public string Title
        {
            get { return title; }
            set 
            { 
                title = value; 
                RaisePropertyChanged(() => Title);
                // TitleFieldError is computed from title, so it must be re-announced here or a
                // bound error label would not refresh.
                RaisePropertyChanged(() => TitleFieldError);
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

        public ModelFileFormat ExportFormat
        {
            get { return exportFormat; }
            set 
            { 
                exportFormat = value;
                RaisePropertyChanged(() => ExportFormat);
            }
        }

        public string EmailFieldError
        {
            get { return emailFieldError; }
            set 
            {
                emailFieldError = value;
                RaisePropertyChanged(() => EmailFieldError);
            }
        }

        public string TitleFieldError
        {
            // Null, empty or whitespace titles show the localized required text; anything else
            // shows no error.
            get { return string.IsNullOrWhiteSpace(title) == true ? Localization.Required : string.Empty; }
        }

        public string EmailLabel
        {
            get { return Localization.EmailTo; }
        }

        public string TitleLabel
        {
            get { return Localization.Title; }
        }

        public string DescriptionLabel
        {
            get { return Localization.Description; }
        }

        public string ExportTypeLabel
        {
            get { return Localization.ExportType; }
        }

        public string CancelButtonLabel
        {
            get { return Localization.Cancel; }
        }

        public string ExportButtonLabel
        {
            get { return Localization.Export; }
        }

        public string PlyLabel
        {
            get { return ".PLY"; }
        }

        public string ObjLabel
        {
            get { return ".OBJ"; }
        }

        public string WrlLabel
        {
            get { return ".WRL"; }
        }


        public ICommand CancelCommand
        {
            get { return new MvxCommand(() => viewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.None)); }
        }

        public ICommand ExportCommand
        {
            get 
            {
                return new MvxCommand(async () =>
                {
                    // A blank title makes the command do nothing further; the user sees
                    // TitleFieldError instead.
                    if (string.IsNullOrWhiteSpace(Title) == false)
                    {
                        // Email checks run in order, first for a missing value and then for
                        // format; either failure only sets EmailFieldError and starts no export.
                        if (string.IsNullOrWhiteSpace(Email) == true)
                        {
                            EmailFieldError = Localization.Required;
                        }
                        else if (!AreEmailsCorrect(Email))
                        {
                            EmailFieldError = Localization.ProfileIncorrectEmailFormat;
                        }
                        else
                        {                            
                            ProgressDialogDisplayItem progressDialogDisplayItem = new ProgressDialogDisplayItem() 
                            {
                                Title = Localization.ExportToEmail,
                                Description = Localization.ExportInProgress, 
                                YesButtonEnabled = false, 
                            };
                            viewModel.InvokeShowDialog(ModelViewerViewModel.DialogType.ProgressDialog, progressDialogDisplayItem);

                            ExportStatus exportStatus = await exportService.ExportBundleByEmailAsync(viewModel.BundleId, Title, Description, Email);

                            if (exportStatus.IsCompleted)
                            {
                                // On success a fixed localized message is shown instead of the
                                // service's message.
                                progressDialogDisplayItem.Update(Localization.ModelSuccessfullyExported, null, true);
                            }
                            else
                            {
                                progressDialogDisplayItem.Update(exportStatus.Message, null, true);
                            }

                            await progressDialogDisplayItem.WaitForCloseAsync();
                            // The panel closes only after the user dismisses the dialog, and only
                            // on success, which keeps the entered values for a retry on failure.
                            if (exportStatus.IsCompleted)
                            {
                                viewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.None);
                            }
                        }                        
                    }
                }); 
            }
        }

        public void UpdateFields(string title, string description)
        {
            Title = title;
            Description = description;
        }

        private bool AreEmailsCorrect(string emailAddresses)
        {
            string[] emails = emailAddresses.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string email in emails)
            {
                int index = email.IndexOf('@');
                if (index <= 0 || index >= email.Length - 1)
                {
                    return false;
                }
            }
            return emails.Length > 0;
        }
    }
}
