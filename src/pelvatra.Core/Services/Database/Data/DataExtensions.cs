/*
 * Extension methods that encrypt and decrypt user and bundle passwords through the resolved
 * ICrypto service, and that parse client type names. Both decrypt paths share Decrypt. Every
 * encryption and decryption first asks Key for a key, and Key reads the secret file or creates it
 * on first use.
 */
using System;
using System.Security.Cryptography;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using pelvatra.Core.Utils;

namespace pelvatra.Core.Services.Database.Data
{
    // Passwords are kept encrypted, with a key made from the account's e-mail and a random secret of this installation,
    // which is kept in a file of its own in the root of the file store.
    public static class DataExtensions
    {
        const string SECRET_FILE = "pelvatra.key";

        /// <summary>
        /// Serializes Key so that two threads can't both find no secret and write different ones;
        /// otherwise a password encrypted with the first secret could no longer be decrypted.
        /// </summary>
        static readonly object secretLocker = new object();

        public static void EncryptPassword(this User user, string password)
        {
            user.Password = password == null ? null : Crypto.EncryptString(password, Key(user.Email));
        }

        public static string GetDecryptedPassword(this User user)
        {
            return Decrypt(user.Password, user.Email);
        }

        public static string GetAuthPassword(this DataBundle bundle)
        {
            return Decrypt(bundle.AuthPassword, bundle.AuthEmail);
        }

        public static ClientType StringToClientType(string clientType)
        {
            ClientType result;
            // Underscores are dropped and case is ignored, so "non_commercial" matches
            // NonCommercial; a null, empty or unknown name falls back to NonCommercial.
            return Enum.TryParse((clientType ?? string.Empty).Replace("_", string.Empty), true, out result) ? result : ClientType.NonCommercial;
        }

        static string Decrypt(byte[] password, string email)
        {
            try
            {
                // A key other than the one used to encrypt, because the e-mail or the secret file
                // changed, can't give back the password. Any exception is logged and returns null,
                // the same result as no password.
                return password == null ? null : Crypto.DecryptString(password, Key(email));
            }
            catch (Exception ex)
            {
                Mvx.Error("Unable to decrypt password: {0}", ex.Message);
                return null;
            }
        }

        static byte[] Key(string email)
        {
            lock (secretLocker)
            {
                var fileStore = Mvx.Resolve<IMvxFileStore>();
                string secret;
                // A missing or empty secret file gets a new secret of 32 random bytes, stored as
                // 44 Base64 characters; later calls read that same text back.
                if (!fileStore.TryReadTextFile(SECRET_FILE, out secret) || string.IsNullOrEmpty(secret))
                {
                    var bytes = new byte[32];
                    using (var random = RandomNumberGenerator.Create())
                        random.GetBytes(bytes);
                    secret = Convert.ToBase64String(bytes);
                    fileStore.WriteFile(SECRET_FILE, secret);
                }
                // The key is Crypto.Sha1Hash of the secret text followed by the e-mail, with a
                // null e-mail taken as empty, so each account gets its own key.
                return Crypto.Sha1Hash(secret + (email ?? string.Empty));
            }
        }

        static ICrypto Crypto
        {
            // Resolved from the MvvmCross container on every use rather than once.
            get { return Mvx.Resolve<ICrypto>(); }
        }
    }
}
