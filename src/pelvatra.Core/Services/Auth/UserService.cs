/*
 * Keeps one locally stored user account in step with the server: it handles sign-up (with
 * credentials or anonymous), sign-in, profile refresh, and password and activation requests
 * through a network service that is resolved on first use. After each successful reply the user is
 * saved to the data store, and CurrentUser is then reloaded from the store so it matches what was
 * written. Creating a user, updating the profile and updating tokens all hold userChangeMutex, and
 * some saves publish a UserChangedMessage so listeners can refresh. The anonymous-account model
 * quota is kept in app parameters, not on the User.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using pelvatra.Core.Messaging;
using pelvatra.Core.Resources;
using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.Network;
using pelvatra.Core.Services.Network.JsonTypes;
using pelvatra.Core.Services.UserSettings;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;

namespace pelvatra.Core.Services.Auth
{
    public class UserService : IUserService
    {
        private readonly IDataStore dataStore;
        private readonly IMvxMessenger messenger;
        private readonly IAppParamsService appParamsService;
        /// <summary>
        /// Starts as null and is filled by GetNetworkService on first use, so it is not readonly.
        /// </summary>
        private INetworkService networkService = null;
        private readonly object userChangeMutex = new object();

        public UserService(IDataStore dataStore, IMvxMessenger messenger, IAppParamsService appParamsService)
        {
            this.dataStore = dataStore;
            this.messenger = messenger;
            this.appParamsService = appParamsService;
            // The predicate matches any row, so a user stored in an earlier session becomes
            // CurrentUser again; when none is stored it is null and IsLoggedIn is false.
            CurrentUser = dataStore.GetSingleItem<User>(user => true);
        }

        public async Task<UserServiceResponse> SignUpAsync(User user)
        {
            var response = await GetNetworkService().RegisterUserAsync(user);
            if (!response.IsFailed)
            {
                // The user must be saved first, because UpdateUserInfo does nothing while
                // CurrentUser is null, and saving reloads CurrentUser.
                CreateUser(user);
                UpdateUserInfo(response.Content);
                return UserServiceResponse.OkResponse();
            }

            Mvx.Warning("Sign up request is failed: {0}", response.StatusCode);
            var errorMessage = GenerateErrorMessage(response.StatusCode);
            return UserServiceResponse.FailedResponse(errorMessage);
        }

        public async Task<UserServiceResponse> SignUpAnonymous()
        {
            var response = await GetNetworkService().RegisterAnonymousUserAsync();
            if (!response.IsFailed)
            {
                // Anonymous accounts get their username and password from the server, so the user
                // cannot enter them.
                var user = new User { Email = response.Content.username, IsAnonymous = true };
                DataExtensions.EncryptPassword(user, response.Content.password);
                CreateUser(user);
                // Only the eleventh argument carries a value: the server's scan_limit. It goes in
                // the same slot that DecreaseModelsForAnonymousAccount and
                // PreventToUseAnonymousAccount write. This path saves with updateUI false and
                // skips UpdateUserInfo, so no UserChangedMessage is published.
                appParamsService.SaveParameters(null, null, null, null, null, null, null, null, null, null, response.Content.scan_limit, null);
                return UserServiceResponse.OkResponse();
            }

            Mvx.Warning("Sign up anonymous request is failed: {0}", response.StatusCode);
            var errorMessage = GenerateErrorMessage(response.StatusCode);
            return UserServiceResponse.FailedResponse(errorMessage);
        }

        public async Task<UserServiceResponse> SignInAsync(string email, string password)
        {
            var response = await GetNetworkService().GetUserInfoAsync(email, password);
            if (!response.IsFailed)
            {
                // The previous account is cleared without a message; the message comes from the
                // save in UpdateUserInfo, which passes updateUI true.
                DeleteUser(false);
                var user = new User { Email = email };
                DataExtensions.EncryptPassword(user, password);
                CreateUser(user);
                UpdateUserInfo(response.Content);
                return UserServiceResponse.OkResponse();
            }

            Mvx.Warning("SignIn user request is failed: {0}", response.StatusCode);
            var errorMessage = GenerateErrorMessage(response.StatusCode);
            // Unauthorized gets its own response type so callers can tell wrong credentials apart
            // from other failures.
            return response.StatusCode == HttpStatusCode.Unauthorized
                ? UserServiceResponse.UnauthorizedResponse(errorMessage)
                : UserServiceResponse.FailedResponse(errorMessage);
        }

        public async Task<UserServiceResponse> UpdateUserInfoAsync()
        {
            var user = CurrentUser;
            if (user == null)
            {
                Mvx.Trace("Not logged in, cannot update user info!");
                return UserServiceResponse.FailedResponse("Not logged in");
            }

            // The stored credentials are reused, so a successful sign-in is needed before this
            // overload can do anything.
            var password = DataExtensions.GetDecryptedPassword(user);
            // A password that cannot be decrypted is reported as unauthorized, the same as
            // rejected credentials.
            if (string.IsNullOrWhiteSpace(password))
            {
                Mvx.Trace("Unable to update user info => error during password decription");
                return UserServiceResponse.UnauthorizedResponse("Unable decript password");
            }

            return await UpdateUserInfoAsync(user.Email, password);
        }

        public async Task<UserServiceResponse> UpdateUserInfoAsync(string email, string password)
        {
            var response = await GetNetworkService().GetUserInfoAsync(email, password);
            if (!response.IsFailed)
            {
                var user = CurrentUser;
                // When no user is stored, one is created from the given credentials. When a user
                // already exists it is kept as it is and only its profile fields are refreshed;
                // this email and password are not written onto it.
                if (user == null)
                {
                    user = new User { Email = email };
                    DataExtensions.EncryptPassword(user, password);
                    CreateUser(user);
                }
                UpdateUserInfo(response.Content);
                return UserServiceResponse.OkResponse();
            }

            Mvx.Warning("Updated user info request is failed: {0}", response.StatusCode);
            var errorMessage = GenerateErrorMessage(response.StatusCode);
            return response.StatusCode == HttpStatusCode.Unauthorized
                ? UserServiceResponse.UnauthorizedResponse(errorMessage)
                : UserServiceResponse.FailedResponse(errorMessage);
        }

        public async Task<UserServiceResponse> HandleForgotPasswordAsync(string email)
        {
            var response = await GetNetworkService().HandleForgotPasswordAsync(email);
            if (!response.IsFailed)
            {
                return UserServiceResponse.OkResponse();
            }

            Mvx.Warning("Forgot password request is failed: {0}", response.StatusCode);
            var errorMessage = GenerateErrorMessage(response.StatusCode);
            // The message is replaced for Unauthorized, but the result is still FailedResponse
            // rather than UnauthorizedResponse.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                errorMessage = "Incorrect login. Please check your credentials and try again.";
            return UserServiceResponse.FailedResponse(errorMessage);
        }

        public async Task<UserServiceResponse> ChangePasswordAsync(string newPassword)
        {
            var response = await GetNetworkService().ChangePasswordAsync(newPassword);
            if (!response.IsFailed)
            {
                if (CurrentUser != null)
                    UpdateUserInfo(response.Content, newPassword);
                return UserServiceResponse.OkResponse();
            }

            Mvx.Warning("Change password request is failed: {0}", response.StatusCode);
            var errorMessage = GenerateErrorMessage(response.StatusCode);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                errorMessage = "Incorrect login. Please check your credentials and try again.";
            return UserServiceResponse.FailedResponse(errorMessage);
        }

        public async Task<UserServiceResponse> ResendActivationLinkAsync(string email)
        {
            var response = await GetNetworkService().ResendActivationLink(email);
            if (response.IsFailed)
            {
                Mvx.Warning("Resend activation link request is failed: {0}", response.StatusCode);
                return UserServiceResponse.FailedResponse(GenerateErrorMessage(response.StatusCode));
            }

            return UserServiceResponse.OkResponse();
        }

        public void UpdateFacebookToken(string token)
        {
            lock (userChangeMutex)
            {
                var user = CurrentUser;
                if (user == null) return;
                user.FacebookToken = token;
                // Saved with updateUI false, so changing a token publishes no UserChangedMessage.
                UpdateUserInDB(user, false);
            }
        }

        public void UpdateSketchfabToken(string newToken)
        {
            lock (userChangeMutex)
            {
                var user = CurrentUser;
                if (user == null) return;
                user.SketchfabAccessToken = newToken;
                UpdateUserInDB(user, false);
            }
        }

        /// <summary>
        /// DeleteUser(true) publishes a UserChangedMessage. Setting the quota to zero then makes
        /// CanUseAnonymousAccount false until a new anonymous sign-up saves a fresh scan limit.
        /// </summary>
        public virtual void LogOut()
        {
            DeleteUser(true);
            PreventToUseAnonymousAccount();
        }

        public User CurrentUser { get; protected set; }

        public bool IsLoggedIn => CurrentUser != null;

        public bool IsUserActivated => CurrentUser?.IsActive ?? false;

        public bool IsLocalCloudAllowed => CurrentUser?.LocalCloudAllowed ?? false;

        public bool IsUserAnonymous => CurrentUser?.IsAnonymous ?? false;

        public string FacebookToken => CurrentUser?.FacebookToken;

        public string SketchfabToken => CurrentUser?.SketchfabAccessToken;

        public int CountModelsForAnonymousAccount()
        {
            return appParamsService.GetParameters().CountModelsForAnonymousAccount;
        }

        /// <summary>
        /// Reads and writes the quota without a lower bound. For example, a current value of 5 and
        /// a count of 2 saves 3, while a count of 7 saves -2, which CanUseAnonymousAccount treats
        /// as exhausted.
        /// </summary>
        public void DecreaseModelsForAnonymousAccount(int count)
        {
            var current = appParamsService.GetParameters().CountModelsForAnonymousAccount;
            appParamsService.SaveParameters(null, null, null, null, null, null, null, null, null, null, current - count, null);
        }

        public bool CanUseAnonymousAccount()
        {
            return appParamsService.GetParameters().CountModelsForAnonymousAccount > 0;
        }

        /// <summary>
        /// Maps the status codes the server is expected to return to localized text. Any other code
        /// falls through to a generic message with the enum name appended; for example, 500
        /// produces the UnknownNetworkError text followed by "InternalServerError".
        /// </summary>
        private string GenerateErrorMessage(HttpStatusCode httpStatusCode)
        {
            switch (httpStatusCode)
            {
                case HttpStatusCode.Conflict:
                    return Localization.UserAlreadyExist;
                case HttpStatusCode.Unauthorized:
                    return Localization.IncorrectEmailOrPassword;
                case HttpStatusCode.Forbidden:
                    return Localization.HttpStatusCodeForbiddenMessage;
                case HttpStatusCode.BadRequest:
                    return Localization.HttpStatusCodeBadRequestMessage;
                case HttpStatusCode.Ambiguous:
                    return Localization.HttpStatusCodeAmbiguousMessage;
            }
            return string.Format("{0} {1}", Localization.UnknownNetworkError, httpStatusCode);
        }

        private void UpdateUserInfo(UserInfo serverUserInfo, string password = null)
        {
            // Copies server profile fields onto the current user. When password is given, it is
            // also re-encrypted before the save, which publishes a UserChangedMessage.
            lock (userChangeMutex)
            {
                var user = CurrentUser;
                // Returns without saving when nobody is stored, so callers must create the user
                // first.
                if (user == null) return;
                user.FirstName = serverUserInfo.first_name;
                user.LastName = serverUserInfo.last_name;
                user.IsActive = serverUserInfo.active;
                user.ClientTypePrintable = serverUserInfo.client_type_printable;
                user.LocalCloudAllowed = serverUserInfo.local_allowed;
                user.ClientType = DataExtensions.StringToClientType(serverUserInfo.client_type);
                // A non-null business_subscription marks the user as business and supplies the
                // export settings.
                user.IsBusiness = serverUserInfo.business_subscription != null;
                // Without a subscription the export fields are left unchanged, not cleared.
                if (user.IsBusiness)
                {
                    user.IsFixedExport = serverUserInfo.business_subscription.fixed_export;
                    user.ExportToAddress = serverUserInfo.business_subscription.export_to_address;
                    user.ExportCategories = serverUserInfo.business_subscription.export_categories;
                    user.ExportToLabel = serverUserInfo.business_subscription.export_to_label;
                }
                if (password != null) DataExtensions.EncryptPassword(user, password);
                UpdateUserInDB(user, true);
            }
        }

        /// <summary>
        /// Takes the same lock as the token and profile updates so that a new user is not saved
        /// halfway through one of them.
        /// </summary>
        private void CreateUser(User user)
        {
            lock (userChangeMutex)
            {
                UpdateUserInDB(user, false);
            }
        }

        /// <summary>
        /// The store holds a single User row, so saving replaces the account, and rereading it
        /// makes CurrentUser the object the store returned rather than the instance passed in.
        /// </summary>
        private void UpdateUserInDB(User user, bool updateUI = true)
        {
            dataStore.UpdateSingleItem(user);
            CurrentUser = dataStore.GetSingleItem<User>(u => true);
            if (updateUI) messenger.Publish(new UserChangedMessage(this));
        }

        private void DeleteUser(bool updateUI = true)
        {
            // CurrentUser is cleared before the rows are deleted, so IsLoggedIn is already false
            // when the message is published.
            CurrentUser = null;
            dataStore.DeleteAll<User>();
            if (updateUI) messenger.Publish(new UserChangedMessage(this));
        }

        private INetworkService GetNetworkService()
        {
            // Resolved from the MvvmCross container on first request instead of being injected
            // through the constructor.
            if (networkService == null) networkService = Mvx.Resolve<INetworkService>();
            return networkService;
        }

        private void PreventToUseAnonymousAccount()
        {
            // Writes a quota of zero in the slot that holds the anonymous model count, leaving
            // every other parameter argument null.
            appParamsService.SaveParameters(null, null, null, null, null, null, null, null, null, null, 0, null);
        }
    }
}
