using System;
using MvvmCross.Platform;
using pelvatra.Core.Utils;

namespace pelvatra.Core.Services.Database.Data
{
    // Passwords are kept encrypted, with a key made from the account's e-mail.
    public static class DataExtensions
    {
        public static void EncryptPassword(this User user, string password)
        {
            user.Password = password == null ? null : Crypto.EncryptString(password, Crypto.Sha1Hash(user.Email ?? string.Empty));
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
            return Enum.TryParse((clientType ?? string.Empty).Replace("_", string.Empty), true, out result) ? result : ClientType.NonCommercial;
        }

        static string Decrypt(byte[] password, string email)
        {
            try
            {
                return password == null ? null : Crypto.DecryptString(password, Crypto.Sha1Hash(email ?? string.Empty));
            }
            catch (Exception ex)
            {
                Mvx.Error("Unable to decrypt password: {0}", ex.Message);
                return null;
            }
        }

        static ICrypto Crypto
        {
            get { return Mvx.Resolve<ICrypto>(); }
        }
    }
}
