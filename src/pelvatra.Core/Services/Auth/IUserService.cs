/*
 * Contract for the account session. Sign-up (including anonymous), sign-in, profile refresh,
 * password reset and change, and activation resend are async calls that all return a
 * UserServiceResponse. CurrentUser and the Is* flags expose the resulting session state, and
 * LogOut ends it. The service also holds two third-party access tokens that callers can read and
 * replace. It keeps a model allowance for anonymous accounts that can be counted, reduced by a
 * given number and checked.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;

using pelvatra.Core.Services.Database.Data;

namespace pelvatra.Core.Services.Auth
{
    public interface IUserService
    {   
        Task<UserServiceResponse> SignUpAsync(User user);
        Task<UserServiceResponse> SignUpAnonymous();
        Task<UserServiceResponse> SignInAsync(string email, string password);
        Task<UserServiceResponse> UpdateUserInfoAsync();
        Task<UserServiceResponse> UpdateUserInfoAsync(string email, string password);
        Task<UserServiceResponse> HandleForgotPasswordAsync(string email);
        Task<UserServiceResponse> ChangePasswordAsync(string newPassword);
        Task<UserServiceResponse> ResendActivationLinkAsync(string email);

        void LogOut ();

        User    CurrentUser { get; }
        bool    IsLoggedIn { get; }
        bool    IsUserActivated { get; }
        bool    IsLocalCloudAllowed { get; }
        bool    IsUserAnonymous { get; }

        // Facebook
        string  FacebookToken { get; }
        void    UpdateFacebookToken (string token);

        // Sketchfab
        string  SketchfabToken { get; }
        void    UpdateSketchfabToken (string newToken);

        // Anonymous account
        int     CountModelsForAnonymousAccount ();
        void    DecreaseModelsForAnonymousAccount (int count);
        bool    CanUseAnonymousAccount ();
    }
}
