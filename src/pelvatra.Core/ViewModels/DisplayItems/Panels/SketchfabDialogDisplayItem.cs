/*
 * Collects a title, description, token and privacy flag for uploading the current model to
 * Sketchfab, and runs the upload from ShareCommand. The command toggles its own panel through the
 * view model, checks the license and may stop after a license prompt, then uploads the model and
 * texture files through ISketchfabService. It reports progress and the outcome in a progress
 * dialog item that it shows through the view model. The Title and Token setters also refresh the
 * validation texts and IsShareButtonEnabled, which depend on both.
 */
using pelvatra.Core.Exceptions;
using pelvatra.Core.Resources;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.Sharing;
using pelvatra.Core.Services.Sharing.Export;
using pelvatra.Core.Services.Web;
using pelvatra.Core.ViewModels.BaseViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System;
using System.Windows.Input;

namespace pelvatra.Core.ViewModels.DisplayItems.Panels
{
	public class SketchfabDialogDisplayItem : BasePanelDisplayItem
	{
		private ModelViewerViewModel viewModel;
		private IUserService userService;
		private ISketchfabService sketchfabService;
		private IAnalyticsService analyticsService;
		private IBundleService bundleService;
		private IExportService exportService;
		private ILicenseService licenseService;

		/// <summary>
		/// Empty defaults keep the share button disabled and both required errors showing until
		/// UpdateFields or the user supplies a title and a token.
		/// </summary>
		private int bundleId = -1;
		private string title = string.Empty;
		private string description = string.Empty;
		private string token = string.Empty;
		private bool isPrivate = false;

		public SketchfabDialogDisplayItem(ModelViewerViewModel viewModel,
										  IUserService userService,
										  ISketchfabService sketchfabService,
										  IAnalyticsService analyticsService,
										  IBundleService bundleService,
										  IExportService exportService,
										  ILicenseService licenseService)
		{
			this.viewModel = viewModel;
			this.userService = userService;
			this.sketchfabService = sketchfabService;
			this.analyticsService = analyticsService;
			this.bundleService = bundleService;
			this.exportService = exportService;
			this.licenseService = licenseService;
		}

		#region BasePanelDisplayItem implementation

		/// <summary>
		/// Uses the same mapping as ViewModelWithPanels, so this title matches the host's
		/// PanelTitle.
		/// </summary>
		public string PanelTitle => ViewModelWithPanels.PanelTypeToDisplayName(ViewModelWithPanels.PanelType.ShareToSketchfab);

		#endregion

		public string Caption => Localization.ShareToSketchfab;

		public string TitleLabel => Localization.Title;

		public string Title
		{
			get { return title; }
			set
			{
				title = value;
				RaisePropertyChanged(() => Title);
				RaisePropertyChanged(() => IsShareButtonEnabled);
				RaisePropertyChanged(() => TitleFieldError);
			}
		}

		public string DescriptionLabel => Localization.Description;

		public string Description
		{
			get { return description; }
			set
			{
				description = value;
				RaisePropertyChanged(() => Description);
			}
		}

		public string SketchfabUrl => "https://sketchfab.com/settings/password";

		public string Token
		{
			get { return token; }
			set
			{
				token = value;
				RaisePropertyChanged(() => Token);
				RaisePropertyChanged(() => IsShareButtonEnabled);
				RaisePropertyChanged(() => TokenFieldError);
			}
		}

		public string PrivateCheckboxLabel => Localization.SketchfabPrivateNote;

		public bool IsPrivate
		{
			get { return isPrivate; }
			set
			{
				isPrivate = value;
				RaisePropertyChanged(() => IsPrivate);
			}
		}

		/// <summary>
		/// Whitespace-only input counts as empty, so a title of "   " shows Required and keeps
		/// IsShareButtonEnabled false.
		/// </summary>
		public string TitleFieldError => string.IsNullOrWhiteSpace(title) ? Localization.Required : string.Empty;

		public string TokenFieldError => string.IsNullOrWhiteSpace(token) ? Localization.Required : string.Empty;

		public string ShareButtonLabel => Localization.Share;

		public bool IsShareButtonEnabled { get { return !string.IsNullOrWhiteSpace(Title) && !string.IsNullOrWhiteSpace(Token); } }

		public string TokenLabelPart1 => Localization.EnterYour;

		public string TokenLabelPart2 => Localization.SketchfabToken;

		public ICommand ShareCommand
		{
			get
			{
				// The async lambda runs as a fire-and-forget handler: Execute returns at the first
				// await, and the rest continues as each awaited call completes.
				return new MvxCommand(async () =>
				{
					// ChangeActivePanel toggles, so this closes the Sketchfab panel, when it is
					// the active one, before any dialog appears.
					viewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.ShareToSketchfab);

					var sketchfabPanel = new SketchfabProgressDialogDisplayItem
					{
						Title = Localization.ShareToSketchfab,
						Description = Localization.SketchfabUploadingModel,
						YesButtonEnabled = false
					};

					var licenseStatus = await licenseService.GetLicenseStatus();
					// NO_LICENSE and LICENSE_INVALID always end the command without uploading,
					// even after UpdateLicense; HAS_FREE_EXPORTS uploads only after the user
					// agrees and the commit succeeds; any other status goes straight to the
					// upload.
					switch (licenseStatus)
					{
						case LicenseStatus.NO_LICENSE:
							viewModel.InvokeShowDialog(ModelViewerViewModel.DialogType.ProgressDialog, sketchfabPanel);
							var userAgrees = await licenseService.NotifyRanOutOfFreeExports(sketchfabPanel);
							if (userAgrees)
							{
								await viewModel.UpdateLicense();
							}
							return;
						case LicenseStatus.LICENSE_INVALID:
							viewModel.InvokeShowDialog(ModelViewerViewModel.DialogType.ProgressDialog, sketchfabPanel);
							var userAccepts = await licenseService.NotifyLicenseNotValid(sketchfabPanel);
							if (userAccepts)
							{
								await viewModel.UpdateLicense();
							}
							return;
						case LicenseStatus.HAS_FREE_EXPORTS:
							viewModel.InvokeShowDialog(ModelViewerViewModel.DialogType.ProgressDialog, sketchfabPanel);
							var willCommited = await licenseService.NotifyOnFreeExports(sketchfabPanel);
							if (!willCommited)
								return;

							// On a commit failure the dialog shows the error, re-enables its
							// button and waits to be closed before the command returns; for a
							// FreeLicenseCommitException its UserMessage is shown and Message
							// logged, while a lost connection shows fixed texts.
							bool exportCommited = false;
							try
							{
								exportCommited = await licenseService.CommitExport();
							}
							catch (FreeLicenseCommitException exception)
							{
								Mvx.Error("Sketchfab export failed {0}", exception.Message);
								sketchfabPanel.Update(exception.UserMessage, Localization.ErrorOccured, isButtonEnabled: true);
								viewModel.InvokeShowDialog(ModelViewerViewModel.DialogType.ProgressDialog, sketchfabPanel);
								await sketchfabPanel.WaitForCloseAsync();
								return;
							}
							catch (NoConnectionException)
							{
								Mvx.Trace("Sketchfab export failed: No connection");
								sketchfabPanel.Update(Localization.SketchfabFailed, Localization.DialogNoConnection, isButtonEnabled: true);
								viewModel.InvokeShowDialog(ModelViewerViewModel.DialogType.ProgressDialog, sketchfabPanel);
								await sketchfabPanel.WaitForCloseAsync();
								return;
							}

							if (exportCommited)
							{
								Mvx.Trace("Sketchfab export commited");
								sketchfabPanel.Update(Localization.SketchfabUploadingModel, Localization.ShareToSketchfab, isButtonEnabled: true);
							}
							else
							{
								// An unconfirmed commit ends the command after logging, with no
								// upload.
								Mvx.Error("Sketchfab export is not confirmed");
								return;
							}
							break;
					}
					// Reached after a committed free export or for any status without a case; the
					// same item is now shown as the Sketchfab progress dialog.
					viewModel.InvokeShowDialog(ModelViewerViewModel.DialogType.SketchfabProgressDialog, sketchfabPanel);

					// The token is saved before the upload, so it is kept whether or not sharing
					// succeeds.
					userService.UpdateSketchfabToken(Token);
					var filePathTuple = Tuple.Create(viewModel.ModelFilePath, viewModel.TextureFilePath);
					// The result's first item is the uploaded model id; an empty id marks failure,
					// and then the second item is passed to the dialog as the fallback link.
					var idTuple = await sketchfabService.TryShareAsync(filePathTuple, Title, Description, Token, IsPrivate);
					if (string.IsNullOrEmpty(idTuple.Item1))
					{
						var failedZipFile = idTuple.Item2;
						sketchfabPanel.Update(Localization.SketchfabFallback, Localization.SketchfabFailed, isButtonEnabled: true, modelLink: failedZipFile);
						analyticsService.TrackEvent(AnalyticsCategory.Sharing, "Sketchfab", "Failed");
					}
					else
					{
						var url = sketchfabService.GetModelUrl(idTuple.Item1);
						sketchfabPanel.Update(Localization.SketchfabLink, Localization.SketchfabSharedSuccessfully, isButtonEnabled: true, modelLink: url);
						analyticsService.TrackEvent(AnalyticsCategory.Sharing, "Sketchfab", "OK");
						analyticsService.TrackEvent(AnalyticsCategory.Sharing, url, null);

						// The link is stored on the current bundle only when the view model has
						// one; otherwise it appears only in the dialog.
						if (viewModel.BundleDisplayItem != null && viewModel.BundleDisplayItem.Bundle != null)
						{
							bundleService.UpdateBundleFields(viewModel.BundleDisplayItem.Bundle.Id, sketchfabLink: url);
						}

						sketchfabService.SetShadelessFlag(idTuple.Item1, token);
					}

					// Holds the command until the user dismisses the dialog, on success and on
					// failure alike.
					await sketchfabPanel.WaitForCloseAsync();
				});
			}
		}

		public string CancelButtonLabel => Localization.Cancel;

		/// <summary>
		/// Toggles the Sketchfab panel through the view model, closing it when active, without
		/// uploading; the entered fields are kept.
		/// </summary>
		public ICommand CancelCommand { get { return new MvxCommand(() => this.viewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.ShareToSketchfab)); } }

		public ICommand OpenTokenUrlCommand
		{
			get
			{
				return new MvxCommand(() =>
				{
					// The web service is resolved on each run; any failure to resolve it or open
					// the page is logged and swallowed, so the command never throws.
					try
					{
						var webService = Mvx.Resolve<IWebService>();
						webService.OpenWebPage(SketchfabUrl);
					}
					catch (Exception exception)
					{
						Mvx.Error("SketchfabDialogDisplayItem - Exception during openning Sketchfab page: {0}", exception);
					}
				});
			}
		}

		/// <summary>
		/// Assigning through the properties, not the fields, raises change notices and refreshes
		/// the error texts and the share button state.
		/// </summary>
		public void UpdateFields(int bundleId, string modelName, string modelDescription, string token)
		{
			this.bundleId = bundleId;
			Title = modelName;
			Description = modelDescription;
			Token = token;
		}
	}
}
