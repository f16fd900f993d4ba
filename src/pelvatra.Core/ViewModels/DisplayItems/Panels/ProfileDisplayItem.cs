/*
 * Backs the profile panel of the gallery screen: sign-up, sign-in, log-out, forgotten and changed
 * passwords, resending the activation link, and license status. The bound user fields mirror the
 * user service's current user. UpdateUserData refreshes them at construction and on every
 * UserChangedMessage, and the license service's LicenseUpdated event refreshes the license fields.
 * Most commands check the bound input, send server calls through MakeUserServiceRequestAsync so
 * IsRequestInProgress is set during the call, report the result in an alert and log an analytics
 * event. After a successful sign-up or sign-in, bundles owned by the previous anonymous user can
 * be moved to the new account.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using pelvatra.Core.Messaging;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.Network;
using pelvatra.Core.Services.Sharing.Export;
using pelvatra.Core.Services.Web;
using pelvatra.Core.ViewModels.BaseViewModels;
using pelvatra.Core.Resources;
using pelvatra.UserInteractionPlugin;

namespace pelvatra.Core.ViewModels.DisplayItems.Panels
{
	/// <summary>
	/// Resolves its services from the Mvx container in the constructor, so those services must be
	/// registered before an instance is created.
	/// </summary>
	public class ProfileDisplayItem : BasePanelDisplayItem
	{
		readonly IUserService userService;
		readonly IUserInteraction userInteraction;
		readonly IAnalyticsService analyticsService;
		readonly INetworkService networkService;
		readonly IExportService exportService;
		readonly IMvxMessenger messenger;
		readonly IBundleService bundleService;
		readonly ILicenseService licenseService;
		readonly IWebService webService;

		/// <summary>
		/// Used to show progress dialogs and to close the active panel after a successful password
		/// change.
		/// </summary>
		readonly GalleryViewModel galleryModel;

		/// <summary>
		/// Kept in a field because an MvvmCross messenger subscription lasts only while its token
		/// is referenced.
		/// </summary>
		MvxSubscriptionToken userChangeToken;

		public ProfileDisplayItem(GalleryViewModel galleryModel)
		{
			this.galleryModel = galleryModel;

			userService = Mvx.Resolve<IUserService>();
			userInteraction = Mvx.Resolve<IUserInteraction>();
			analyticsService = Mvx.Resolve<IAnalyticsService>();
			networkService = Mvx.Resolve<INetworkService>();
			exportService = Mvx.Resolve<IExportService>();
			messenger = Mvx.Resolve<IMvxMessenger>();
			bundleService = Mvx.Resolve<IBundleService>();
			licenseService = Mvx.Resolve<ILicenseService>();
			webService = Mvx.Resolve<IWebService>();

			// Subscribed before the calls below so that a LicenseUpdated event raised during them
			// still reaches the license fields.
			licenseService.LicenseUpdated += LicenseUpdatedHandler;

			// Notifications start opted in; RestoreFieldsToDefault sets this back to true after
			// log-out.
			IsAgreedToReceiveNotifications = true;
			UpdateUserData();
			licenseService.UpdateLicenseIfNeed();
			// The handler runs on a thread-pool thread, so UpdateUserData and the property-change
			// notifications it raises run off the UI thread when a message arrives.
			userChangeToken = messenger.SubscribeOnThreadPoolThread<UserChangedMessage>(UserChangeHandler);

			// Reacts to the "IsOpen" notification: when the panel closes, the password-change
			// inputs and errors are wiped and that sub-panel is hidden. The IsOpen override
			// handles the log-out confirmation state.
			PropertyChanged += (object o, System.ComponentModel.PropertyChangedEventArgs e) =>
			{
				if (e.PropertyName == "IsOpen")
				{
					if (!IsOpen)
					{
						ClearErrorLabelsOnChangePassword();
						ClearPasswords();
						IsChangePasswordPanelVisible = false;
					}
				}
			};
		}

		/// <summary>
		/// Writes the backing fields directly instead of using the HasLicense setter, then raises
		/// all three notifications, because LicenseStatus and FreeModelExportsLeft are computed
		/// from these fields and have no setters.
		/// </summary>
		void LicenseUpdatedHandler(LicenseProperties obj)
		{
			hasLicense = obj.HasValidLicense;
			licenseExpirationDate = obj.LicenseExpirationDate;
			freeModelExportsLeft = obj.FreeExportsLeft;
			RaisePropertyChanged(() => HasLicense);
			RaisePropertyChanged(() => LicenseStatus);
			RaisePropertyChanged(() => FreeModelExportsLeft);
		}

		public void UserChangeHandler(UserChangedMessage message)
		{
			UpdateUserData();
		}

		/// <summary>
		/// Maps the current user to the bound fields. A null user gives an empty email, a null
		/// password and an empty account type, and clears both flags. An anonymous user also shows
		/// no email and counts as not signed in, but IsActivated still follows the user's IsActive.
		/// </summary>
		void UpdateUserData()
		{
			var user = userService.CurrentUser;

			Email = (user == null || user.IsAnonymous) ? string.Empty : user.Email;
			Password = user == null ? null : user.GetDecryptedPassword();
			AccountType = user == null ? string.Empty : user.ClientTypePrintable;
			IsSignedIn = user != null && !user.IsAnonymous;
			IsActivated = user != null && user.IsActive;
			// ActivationState is read from the service and has no setter, so it is raised here by
			// hand to refresh the UI.
			RaisePropertyChanged(() => ActivationState);

			// Refreshes license information for the user just loaded.
			licenseService.UpdateLicenseInfo();
		}

		/// <summary>
		/// Wraps the localized word in parentheses, so the label reads as "(" +
		/// Localization.Required + ")".
		/// </summary>
		public string FieldRequired
		{
			get { return string.Format("({0})", Localization.Required); }
		}

		bool showErrors = false;
		/// <summary>
		/// The setter raises ShowEmailRequired, ShowPassRequired, ShowNameRequired and
		/// ShowPolicyRequired by building each name from the array. Renaming one of those
		/// properties means changing this array too.
		/// </summary>
		bool ShowErrors
		{
			get { return showErrors; }
			set
			{
				showErrors = value;
				foreach (string prop in new[] { "Email", "Pass", "Name", "Policy" })
					RaisePropertyChanged(string.Format("Show{0}Required", prop));
			}
		}

		/// <summary>
		/// A required marker appears only after a submit has set ShowErrors. For example, an empty
		/// Email gives false while ShowErrors is false and true once it is set.
		/// </summary>
		bool ShouldShow(Func<bool> checker)
		{
			return ShowErrors && checker();
		}

		bool IsEmailRequired()
		{
			return string.IsNullOrWhiteSpace(Email);
		}

		public bool ShowEmailRequired
		{
			get { return ShouldShow(IsEmailRequired); }
		}

		bool IsPassRequired()
		{
			return string.IsNullOrWhiteSpace(Password);
		}

		public bool ShowPassRequired
		{
			get { return ShouldShow(IsPassRequired); }
		}

		bool IsNameRequired()
		{
			return string.IsNullOrWhiteSpace(FirstName);
		}

		public bool ShowNameRequired
		{
			get { return ShouldShow(IsNameRequired); }
		}

		public bool ShowPolicyRequired
		{
			get { return ShouldShow(() => !IsAgreedWithPrivacyPolicy); }
		}

		bool IsEmailCorrect()
		{
			// A minimal format check: at least three characters including "@". "a@b" passes; "abc"
			// fails.
			return !string.IsNullOrWhiteSpace(Email) && Email.Length >= 3 && Email.Contains("@");
		}

		/// <summary>
		/// On close, hides the log-out confirmation and clears the password typed into it before
		/// the base setter runs.
		/// </summary>
		public override bool IsOpen
		{
			get { return base.IsOpen; }
			set
			{
				if (!value)
				{
					IsLogOutConfirmationVisible = false;
					LogOutPassword = string.Empty;
				}
				base.IsOpen = value;
			}
		}

		public string Header
		{
			get { return Localization.Profile; }
		}

		public string SignUpTabLabel
		{
			get { return Localization.ProfileSignUp; }
		}

		public string SignInTabLabel
		{
			get { return Localization.ProfileSignIn; }
		}

		public string ChangePasswordTabLabel
		{
			get { return Localization.ChangePassword; }
		}

		#region SignUp
		public string EmailWatermark
		{
			get { return Localization.ProfileEmailWatermark; }
		}

		string email = string.Empty;
		public string Email
		{
			get { return email; }
			set { email = value; RaisePropertyChanged(() => Email); }
		}

		public string PasswordWatermark
		{
			get { return Localization.ProfilePasswordWatermark; }
		}

		/// <summary>
		/// Starts as null, unlike the other text fields; IsPassRequired treats null and whitespace
		/// alike.
		/// </summary>
		string password = null;
		public string Password
		{
			get { return password; }
			set { password = value; RaisePropertyChanged(() => Password); }
		}

		public string FirstNameWatermark
		{
			get { return Localization.ProfileFirstNameWatermark; }
		}

		string firstName = string.Empty;
		public string FirstName
		{
			get { return firstName; }
			set { firstName = value; RaisePropertyChanged(() => FirstName); }
		}

		public string LastNameWatermark
		{
			get { return Localization.ProfileLastNameWatermark; }
		}

		string lastName = string.Empty;
		public string LastName
		{
			get { return lastName; }
			set { lastName = value; RaisePropertyChanged(() => LastName); }
		}

		public string PrivacyPolicyLink
		{
			get { return Localization.WebPagePrivacyPolicy; }
		}

		public string ForgotPasswordLabel
		{
			get { return Localization.ProfileForgotPassword; }
		}

		public string PrivacyPolicyAgreeLabel1
		{
			get { return Localization.ProfileAgreeWithPrivacyPolicy1; }
		}

		public string PrivacyPolicyAgreeLabel2
		{
			get { return Localization.ProfileAgreeWithPrivacyPolicy2; }
		}

		public string PrivacyPolicyAgreeLabel3
		{
			get { return Localization.ProfileAgreeWithPrivacyPolicy3; }
		}

		bool isAgreedWithPrivacyPolicy = false;
		public bool IsAgreedWithPrivacyPolicy
		{
			get { return isAgreedWithPrivacyPolicy; }
			set { isAgreedWithPrivacyPolicy = value; RaisePropertyChanged(() => IsAgreedWithPrivacyPolicy); }
		}

		public string EmailNotificationsAgreeLabel
		{
			get { return Localization.ProfileAgreeReceiveNotifications; }
		}

		public string SignUpTipLabel
		{
			get { return Localization.SignUpTip; }
		}

		public string HaveAccountButtonLabel
		{
			get { return Localization.AlreadyHaveAccount; }
		}

		/// <summary>
		/// A plain auto-property that raises no change notification, so a UI bound to it is not
		/// told when RestoreFieldsToDefault sets it.
		/// </summary>
		public bool IsAgreedToReceiveNotifications { get; set; }

		public string SignUpButtonLabel
		{
			get { return Localization.ProfileSignUp; }
		}
		#endregion

		#region SignIn

		public string SignInButtonLabel
		{
			get { return Localization.ProfileSignIn; }
		}

		#endregion

		#region ChangePassword

		public string CurrentPasswordLabel
		{
			get { return Localization.ProfileCurrentPassword; }
		}

		public string NewPasswordLabel
		{
			get { return Localization.ProfileNewPassword; }
		}

		public string ConfirmPasswordLabel
		{
			get { return Localization.ProfileConfirmNewPassword; }
		}

		public string ChangePasswordButtonLabel
		{
			get { return Localization.ChangePassword; }
		}
		#endregion

		#region SelfProfile

		bool isSignedIn = false;
		public bool IsSignedIn
		{
			get { return isSignedIn; }
			set { isSignedIn = value; RaisePropertyChanged(() => IsSignedIn); }
		}

		string accountType = string.Empty;
		public string AccountType
		{
			get { return accountType; }
			set { accountType = value; RaisePropertyChanged(() => AccountType); }
		}

		/// <summary>
		/// Computed from the user service rather than from isActivated, which is why UpdateUserData
		/// raises it by hand.
		/// </summary>
		public string ActivationState
		{
			get { return userService.IsUserActivated ? Localization.ProfileActivated : Localization.ProfileNotActivated; }
		}

		bool isActivated = false;
		public bool IsActivated
		{
			get { return isActivated; }
			set { isActivated = value; RaisePropertyChanged(() => IsActivated); }
		}

		public string ChangePasswordLabel
		{
			get { return Localization.ChangePassword; }
		}

		public string UpdateLicenseLabel
		{
			get { return Localization.UpdateLicense; }
		}

		public string ResendActivationLinkLabel
		{
			get { return Localization.ProfileResendActivationLink; }
		}

		public string MyProfileLabel
		{
			get { return Localization.ProfileMyOnlineProfile; }
		}

		/// <summary>
		/// These three fields are set only by LicenseUpdatedHandler and by the HasLicense setter,
		/// and they feed the license display properties.
		/// </summary>
		DateTime licenseExpirationDate = DateTime.MinValue;
		int freeModelExportsLeft = 0;
		bool hasLicense = false;

		/// <summary>
		/// Each read of a command property builds a new MvxCommand around the lambda.
		/// </summary>
		public ICommand OpenMyProfileCommand
		{
			get
			{
				return new MvxCommand(async () =>
				{
					try
					{
						// Any failure while getting or opening the URL is only logged and is not
						// shown to the user.
						string profileInfoUrl = await networkService.GetProfileInfoUrlAsync();
						Mvx.Resolve<IWebService>().OpenWebPage(profileInfoUrl);
						analyticsService.TrackEvent(AnalyticsCategory.LinkClick, "My profile", null);
					}
					catch (Exception ex)
					{
						Mvx.Error("Exception during openning my profile url: {0}", ex);
					}
				});
			}
		}

		/// <summary>
		/// Shows a progress dialog, then starts the license update with that dialog,
		/// ResetSignSelectedTab as a callback and a no-license callback. It then waits for the
		/// dialog to close; a false result cancels the token. Awaiting the task last lets the
		/// update finish or stop after cancellation before the command ends.
		/// </summary>
		public ICommand UpdateLicenseCommand
		{
			get
			{
				return new MvxCommand(async () =>
				{
					analyticsService.TrackEvent(AnalyticsCategory.Licensing, "Update license", "Profile");
					var dialog = new ProgressDialogDisplayItem();
					var cancellationTokenSource = new CancellationTokenSource();
					dialog.Update(Localization.DialogUpdatingTheLicense, Localization.UpdateLicense, false, true, null, Localization.Cancel);
					galleryModel.ShowDialog(GalleryViewModel.DialogType.ProgressDialog, dialog);
					// The no-license callback reuses the same dialog to offer the billing page,
					// and waits on the dialog a second time for that choice.
					var task = licenseService.UpdateLicense(dialog, ResetSignSelectedTab, async () =>
					{
						dialog.Update(Localization.NoLicenseRedirect, Localization.NoLicense, true, true, Localization.OpenWebPage, Localization.Cancel);
						var openBilling = await dialog.WaitForCloseAsync();
						if (openBilling)
						{
							string billingUrl = await networkService.GetBillingUrlAsync();
							webService.OpenWebPage(billingUrl);
						}
					}, cancellationTokenSource.Token);
					var result = await dialog.WaitForCloseAsync();
					if (!result)
						cancellationTokenSource.Cancel();
					await task;
				});
			}
		}

		/// <summary>
		/// The setter raises only HasLicense, so LicenseStatus is refreshed only through
		/// LicenseUpdatedHandler.
		/// </summary>
		public bool HasLicense
		{
			get { return hasLicense; }
			set { hasLicense = value; RaisePropertyChanged(() => HasLicense); }
		}

		public string LicenseStatus
		{
			get { return hasLicense ? string.Format("License expiration date: {0}", licenseExpirationDate.ToString("MM.dd.yyyy")) : "You have no valid license"; }
		}

		public string FreeModelExportsLeft
		{
			// With freeModelExportsLeft equal to 3, this reads "Free model exports left: 3".
			get { return string.Format("Free model exports left: {0}", freeModelExportsLeft); }
		}

		#endregion

		#region Log Out

		public string LogOutLabel
		{
			get { return Localization.LogOut; }
		}

		public string LogOutPartnerConfirmationLabel
		{
			get { return Localization.LogOutPartnerConfirmation; }
		}

		public string LogOutPasswordLabel
		{
			get { return Localization.ProfilePassword; }
		}

		#endregion

		#region Privacy Policy

		public string DontHaveAccountLabel
		{
			get { return Localization.DontHaveAccount; }
		}

		public string HaveAccountLabel
		{
			get { return Localization.HaveAccount; }
		}

		#endregion

		bool isLogOutConfirmationVisible = false;
		public bool IsLogOutConfirmationVisible
		{
			get { return isLogOutConfirmationVisible; }
			set
			{
				isLogOutConfirmationVisible = value;
				RaisePropertyChanged(() => IsLogOutConfirmationVisible);
			}
		}

		string logOutPassword = string.Empty;
		public string LogOutPassword
		{
			get { return logOutPassword; }
			set { logOutPassword = value; RaisePropertyChanged(() => LogOutPassword); }
		}

		bool isRequestInProgress = false;
		public bool IsRequestInProgress
		{
			get { return isRequestInProgress; }
			set { isRequestInProgress = value; RaisePropertyChanged(() => IsRequestInProgress); }
		}

		/// <summary>
		/// The tab index toggles between 0 and 1. Each change resets ShowErrors, so required
		/// markers from one form are hidden when the other form is shown.
		/// </summary>
		int signSelectedTab = 0;
		public int SignSelectedTab
		{
			get { return signSelectedTab; }
			set
			{
				signSelectedTab = value;
				ShowErrors = false;
				RaisePropertyChanged(() => SignSelectedTab);
			}
		}

		string currentPassword = null;
		public string CurrentPassword
		{
			get { return currentPassword; }
			set { currentPassword = value; RaisePropertyChanged(() => CurrentPassword); }
		}

		string currentPasswordError = null;
		public string CurrentPasswordError
		{
			get { return currentPasswordError; }
			set { currentPasswordError = value; RaisePropertyChanged(() => CurrentPasswordError); }
		}

		string newPassword = null;
		public string NewPassword
		{
			get { return newPassword; }
			set { newPassword = value; RaisePropertyChanged(() => NewPassword); }
		}

		string newPasswordError = null;
		public string NewPasswordError
		{
			get { return newPasswordError; }
			set { newPasswordError = value; RaisePropertyChanged(() => NewPasswordError); }
		}

		string confirmPassword = null;
		public string ConfirmPassword
		{
			get { return confirmPassword; }
			set { confirmPassword = value; RaisePropertyChanged(() => ConfirmPassword); }
		}

		string confirmPasswordError = null;
		public string ConfirmPasswordError
		{
			get { return confirmPasswordError; }
			set { confirmPasswordError = value; RaisePropertyChanged(() => ConfirmPasswordError); }
		}

		bool isChangePasswordPanelVisible = false;
		public bool IsChangePasswordPanelVisible
		{
			get { return isChangePasswordPanelVisible; }
			set
			{
				isChangePasswordPanelVisible = value;
				RaisePropertyChanged(() => IsChangePasswordPanelVisible);
			}
		}

		public ICommand ChangePasswordClickCommand
		{
			get
			{
				return new MvxCommand(() =>
				{
					// An inactive account gets an alert and the panel stays hidden. The alert is
					// not awaited, so the command returns at once.
					if (!userService.CurrentUser.IsActive)
					{
						userInteraction.AlertAsync(Localization.ProfileAccountIsNotActivated, Localization.ProfileCanNotChangePassword, Localization.OK);
						return;
					}

					IsChangePasswordPanelVisible = true;
				});
			}
		}

		public ICommand ResendActivationLinkCommand
		{
			get
			{
				return new MvxCommand(async () =>
				{
					// Uses the current user's stored email, not the Email field being edited.
					var response = await MakeUserServiceRequestAsync(() => userService.ResendActivationLinkAsync(userService.CurrentUser.Email));
					if (response.IsOk)
					{
						await userInteraction.AlertAsync(Localization.ProfileActivationLinkWasSent, Localization.ProfileResendActivation, Localization.OK);
					}
					else
					{
						await userInteraction.AlertAsync(Localization.ProfileCanNotSendActivation, Localization.ProfileResendActivation, Localization.OK);
					}
				});
			}
		}

		public ICommand SignUpCommand
		{
			get
			{
				return new MvxCommand(async () =>
				{
					// Checks run in order: all required fields first, which also turns on the
					// markers, then the email format, then password length. For example, a
					// 5-character password such as "abc12" fails the length check after the email
					// passes.
					ShowErrors = IsEmailRequired() || IsPassRequired() || IsNameRequired() || !IsAgreedWithPrivacyPolicy;
					if (!ShowErrors)
					{
						if (!IsEmailCorrect())
						{
							await userInteraction.AlertAsync(Localization.ProfileIncorrectEmailFormat, Localization.ProfileUserRegistrationError, Localization.OK);
						}
						else if (string.IsNullOrEmpty(Password) || Password.Length < 6)
						{
							await userInteraction.AlertAsync(Localization.ProfilePasswordLength, Localization.ProfileUserRegistrationError, Localization.OK);
						}
						else
						{
							// Privacy and notification consent are taken from the two bound
							// checkboxes.
							User user = new User()
							{
								Email = Email,
								FirstName = FirstName,
								LastName = LastName,
								AgreesPrivacy = IsAgreedWithPrivacyPolicy,
								AgreesNotifications = IsAgreedToReceiveNotifications
							};

							user.EncryptPassword(Password);

							// Captured before the request so the previous user is still known once
							// the request completes and the service's current user may have
							// changed.
							var anonymousUser = userService.CurrentUser;

							var response = await MakeUserServiceRequestAsync(() => userService.SignUpAsync(user));
							if (response.IsOk)
							{
								await userInteraction.AlertAsync(Localization.ProfileUseActivationLink, Localization.ProfileUserRegistration, Localization.OK);
								// ReassignModelsFromAnonymousAccount is async void and is not
								// awaited, so its prompts run after the command has moved on.
								if (anonymousUser != null) ReassignModelsFromAnonymousAccount(anonymousUser);
							}
							else
							{
								await userInteraction.AlertAsync(response.ErrorMessage, Localization.ProfileUserRegistrationError, Localization.OK);
							}

							analyticsService.TrackEvent(AnalyticsCategory.Profile, "Sign Up", response.IsOk ? "OK" : "Failed");
						}
					}
				});
			}
		}

		public ICommand SignInCommand
		{
			get
			{
				return new MvxCommand(async () =>
				{
					// Sign-in needs only email and password, so the name and privacy markers
					// follow from those two checks alone.
					ShowErrors = IsEmailRequired() || IsPassRequired();
					if (!ShowErrors)
					{
						if (!IsEmailCorrect())
						{
							await userInteraction.AlertAsync(Localization.ProfileIncorrectEmailFormat, Localization.ProfileSignInError, Localization.OK);
						}
						else
						{
							User anonymousUser = userService.CurrentUser;
							var response = await MakeUserServiceRequestAsync(() => userService.SignInAsync(Email, Password));
							if (!response.IsOk)
							{
								await userInteraction.AlertAsync(response.ErrorMessage, Localization.ProfileSignInError, Localization.OK);
							}
							else
							{
								// An inactive account still completes sign-in. The alert only
								// informs the user, and the bundle sync and reassignment run in
								// both cases.
								if (!userService.CurrentUser.IsActive)
								{
									await userInteraction.AlertAsync(Localization.ProfileUseActivationLink, Localization.ProfileAccountIsNotActivated, Localization.OK);
								}
								bundleService.SyncAllBundlesWithCloud();
								if (anonymousUser != null) ReassignModelsFromAnonymousAccount(anonymousUser);
							}

							analyticsService.TrackEvent(AnalyticsCategory.Profile, "Sign In", response.IsOk ? "OK" : "Failed");
						}
					}
				});
			}
		}

		public ICommand LogOutCommand
		{
			get
			{
				return new MvxCommand(async () =>
				{
					var doLogOut = false;
					// Partner-shop users log out in two steps. The first click reveals a password
					// field. The next click compares the trimmed entry with the stored password; a
					// match logs out, and a mismatch shows an alert and keeps the field visible.
					// Other users just confirm a dialog.
					if (exportService.IsUserPartnerShop)
					{
						if (IsLogOutConfirmationVisible)
						{
							if (string.Compare(LogOutPassword.Trim(), userService.CurrentUser.GetDecryptedPassword().Trim()) == 0)
							{
								doLogOut = true;
								IsLogOutConfirmationVisible = false;
							}
							else
							{
								// user entered incorrect password
								await userInteraction.AlertAsync("", Localization.ProfileIncorrectCurrentPassword, "OK");
							}
						}
						else
						{
							IsLogOutConfirmationVisible = true;
						}
					}
					else
					{
						doLogOut = await userInteraction.ConfirmAsync("", Localization.ProfileAreYouSureLogOut, Localization.OK, Localization.Cancel);
					}

					if (doLogOut)
					{
						// clear current session
						userService.LogOut();

						// Clears the sign-up and sign-in inputs and returns the form to its first
						// tab once the session is gone.
						RestoreFieldsToDefault();
						analyticsService.TrackEvent(AnalyticsCategory.Profile, "Log out", null);
					}
				});
			}
		}

		public ICommand ForgotPasswordCommand
		{
			get
			{
				return new MvxCommand(async () =>
				{
					// Works from the Email field. Both validation failures end in an alert, and no
					// request is sent.
					if (IsEmailRequired())
					{
						await userInteraction.AlertAsync(Localization.ProfileEnterValidEmail, Localization.ProfileCouldNotRecoveryPassword, Localization.OK);
					}
					else if (!IsEmailCorrect())
					{
						await userInteraction.AlertAsync(Localization.ProfileIncorrectEmailFormat, Localization.ProfileCouldNotRecoveryPassword, Localization.OK);
					}
					else
					{
						var response = await MakeUserServiceRequestAsync(() => userService.HandleForgotPasswordAsync(Email));
						if (response.IsOk)
						{
							await userInteraction.AlertAsync(Localization.ProfileCheckMailboxForNewPassword, Localization.ProfilePasswordWasReset, Localization.OK);
						}
						else
						{
							await userInteraction.AlertAsync(response.ErrorMessage, Localization.ProfileCouldNotRecoveryPassword, Localization.OK);
						}

						analyticsService.TrackEvent(AnalyticsCategory.Profile, "Forgot password", response.IsOk ? "OK" : "Failed");
					}
				});
			}
		}

		public ICommand SwitchSignInSignUpTabsCommand
		{
			get
			{
				return new MvxCommand(() =>
				{
					// Any non-zero index goes to 0 and 0 goes to 1, so an out-of-range value still
					// returns to a valid tab.
					SignSelectedTab = SignSelectedTab != 0 ? 0 : 1;
				});
			}
		}

		public ICommand OpenPrivacyPolicyCommand
		{
			get
			{
				return new MvxCommand(() =>
				{
					try
					{
						Mvx.Resolve<IWebService>().OpenWebPage(PrivacyPolicyLink);
					}
					catch (Exception ex)
					{
						Mvx.Error("ProfileDisplayItem - exception during openning privacy policy link: {0}", ex);
					}
				});
			}
		}

		/// <summary>
		/// Returns true only when the server accepts the change. The three required checks all run
		/// before returning, so every empty field is marked at once. After that, each check stops
		/// at its first failure: logged-in state, current password match, new length of at least 6,
		/// then confirmation match. For example, new "abcdef" with confirm "abcdeg" sets only
		/// ConfirmPasswordError.
		/// </summary>
		public async Task<bool> ChangePassword()
		{
			// Errors from an earlier attempt are cleared first, so only the problems with the
			// current input are shown.
			ClearErrorLabelsOnChangePassword();
			bool isDataValid = true;

			if (string.IsNullOrWhiteSpace(CurrentPassword))
			{
				CurrentPasswordError = Localization.Required;
				isDataValid = false;
			}

			if (string.IsNullOrWhiteSpace(NewPassword))
			{
				NewPasswordError = Localization.Required;
				isDataValid = false;
			}

			if (string.IsNullOrWhiteSpace(ConfirmPassword))
			{
				ConfirmPasswordError = Localization.Required;
				isDataValid = false;
			}

			if (!isDataValid)
				return false;

			if (!userService.IsLoggedIn)
			{
				await userInteraction.AlertAsync(Localization.NotLoggedIn, Localization.ProfileUnableToChangePassword, Localization.OK);
				return false;
			}

			if (CurrentPassword != userService.CurrentUser.GetDecryptedPassword())
			{
				CurrentPasswordError = Localization.IncorrectPassword;
				return false;
			}

			if (NewPassword.Length < 6)
			{
				NewPasswordError = Localization.ProfilePasswordLength;
				return false;
			}

			if (NewPassword != ConfirmPassword)
			{
				ConfirmPasswordError = Localization.ProfilePasswordsNotMatch;
				return false;
			}

			// Sets the busy flag directly instead of going through MakeUserServiceRequestAsync;
			// the effect on IsRequestInProgress is the same.
			IsRequestInProgress = true;

			var response = await userService.ChangePasswordAsync(NewPassword);

			IsRequestInProgress = false;
			if (response.IsOk)
			{
				// Closes the panel before the success alert, and the password inputs are wiped
				// afterwards.
				galleryModel.ChangeActivePanel(ViewModelWithPanels.PanelType.None);
				await userInteraction.AlertAsync(string.Empty, Localization.ProfilePasswordSuccessfullyChanged, Localization.OK);
				ClearPasswords();
			}
			else
			{
				await userInteraction.AlertAsync(response.ErrorMessage, Localization.ProfileUnableToChangePassword, Localization.OK);
			}

			analyticsService.TrackEvent(AnalyticsCategory.Profile, "Change password", response.IsOk ? "OK" : "Failed");

			return response.IsOk;
		}

		public ICommand ChangePasswordCommand
		{
			get
			{
				return new MvxCommand(async () =>
				{
					await ChangePassword();
				});
			}
		}


		/// <summary>
		/// Sets IsRequestInProgress around a single awaited request so the UI can show it is busy,
		/// and passes the response through unchanged.
		/// </summary>
		async Task<UserServiceResponse> MakeUserServiceRequestAsync(Func<Task<UserServiceResponse>> requestMethod)
		{
			IsRequestInProgress = true;

			var response = await requestMethod();

			IsRequestInProgress = false;

			return response;
		}

		/// <summary>
		/// Password is set to an empty string here, not back to its starting null. Setting
		/// SignSelectedTab already resets ShowErrors, and the explicit assignment after it raises
		/// the marker notifications again.
		/// </summary>
		void RestoreFieldsToDefault()
		{
			Email = string.Empty;
			Password = string.Empty;
			FirstName = string.Empty;
			LastName = string.Empty;
			IsAgreedWithPrivacyPolicy = false;
			IsAgreedToReceiveNotifications = true;
			SignSelectedTab = 0;
			ShowErrors = false;
		}

		/// <summary>
		/// Picks bundles with no owner, or with an owner equal to the anonymous user's email after
		/// trimming and ignoring case. Nothing happens if there are none. If the user agrees, it
		/// retries moving whatever is still left until all move or the user stops. If the user
		/// declines, the bundles are updated for the current user's email instead.
		/// </summary>
		async void ReassignModelsFromAnonymousAccount(User anonymousUser)
		{
			var models =  bundleService.GetBundles(b => string.IsNullOrWhiteSpace(b.Owner) || string.Compare(b.Owner.Trim(), anonymousUser.Email.Trim(), StringComparison.OrdinalIgnoreCase) == 0);
			if (models.Count > 0)
			{
				var confirm = await userInteraction.ConfirmAsync(Localization.DialogMoveModelsDescription, Localization.DialogMoveModelsTitle, Localization.Yes, Localization.No);
				if (confirm)
				{
					analyticsService.TrackEvent(AnalyticsCategory.Profile, "Agree to move models", null);

					bool tryAgain;
					do
					{
						var dialog = new ProgressDialogDisplayItem()
						{
							Title = Localization.TryingToMoveModels,
							Description = Localization.SharePleaseWait,
							YesButtonEnabled = false
						};
						galleryModel.ShowDialog(GalleryViewModel.DialogType.ProgressDialog, dialog);
						// The result holds the bundles that could not be moved; an empty list
						// means every bundle was moved.
						var remainingBundles = await bundleService.ReassignBundlesFromAnonymousAsync(anonymousUser.Email, anonymousUser.GetDecryptedPassword(), models);

						if (remainingBundles.Count > 0)
						{
							// Offers a retry. A retry works only on the bundles still left, and
							// stopping hands those bundles to SetSpecialAuthentication with the
							// anonymous user's email and password.
							dialog.Update(Localization.TryAgain, Localization.CouldNotMoveModels, true, true, Localization.TryAgain, Localization.Cancel);
							tryAgain = await dialog.WaitForCloseAsync();
							models = remainingBundles;

							if (!tryAgain)
								bundleService.SetSpecialAuthentication(anonymousUser.Email, anonymousUser.Password, models);
						}
						else
						{
							dialog.Update(string.Empty, Localization.ModelsSuccessfullyMoved, true, false, Localization.OK, null);
							tryAgain = false;
						}
					} while (tryAgain);
				}
				else
				{
					analyticsService.TrackEvent(AnalyticsCategory.Profile, "Disagree to move models", null);
					// Updates each bundle by Id with the current user's email as the last argument
					// and passes null for every other field. All the bundles are then handed to
					// SetSpecialAuthentication with the anonymous credentials.
					foreach (var model in models)
						bundleService.UpdateBundleFields(model.Id, null, null, null, null, null, null, null, userService.CurrentUser.Email);

					bundleService.SetSpecialAuthentication(anonymousUser.Email, anonymousUser.Password, models);
				}
			}
		}

		/// <summary>
		/// Runs when the panel closes and at the start of each ChangePassword attempt.
		/// </summary>
		void ClearErrorLabelsOnChangePassword()
		{
			CurrentPasswordError = null;
			NewPasswordError = null;
			ConfirmPasswordError = null;
		}

		/// <summary>
		/// Runs when the panel closes and after a successful password change.
		/// </summary>
		void ClearPasswords()
		{
			CurrentPassword = null;
			NewPassword = null;
			ConfirmPassword = null;
		}

		/// <summary>
		/// Passed to the license service as a callback from UpdateLicenseCommand; it puts the form
		/// back on tab 0.
		/// </summary>
		void ResetSignSelectedTab()
		{
			SignSelectedTab = 0;
		}
	}
}
