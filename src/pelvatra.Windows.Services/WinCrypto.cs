using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using pelvatra.Core.Utils;

namespace pelvatra.Windows.Services
{
    public class WinCrypto : ICrypto
    {
        public byte[] Sha1Hash(string text)
        {
            using (var sha1 = SHA1.Create())
                return sha1.ComputeHash(Encoding.UTF8.GetBytes(text));
        }

        public string HMACBase64(byte[] key, string text)
        {
            using (var hmac = new HMACSHA1(key))
                return System.Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        // AES with a 128-bit key taken from the given key; the random IV leads the encrypted bytes.
        public byte[] EncryptString(string content, byte[] key)
        {
            using (var aes = Aes.Create())
            {
                // Only the first 16 bytes of the key are used, so keys that differ only after byte
                // 16 encrypt alike. A key shorter than 16 bytes makes the Key setter throw.
                aes.Key = key.Take(16).ToArray();
                using (var stream = new MemoryStream())
                {
                    // DecryptString reads the IV back from the first 16 bytes.
                    stream.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(content);
                        crypto.Write(bytes, 0, bytes.Length);
                    }
                    // This read comes after the CryptoStream is disposed, because disposing writes
                    // the final padded block.
                    return stream.ToArray();
                }
            }
        }

        public string DecryptString(byte[] encryptedBytes, byte[] key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key.Take(16).ToArray();
                aes.IV = encryptedBytes.Take(16).ToArray();
                // Input shorter than 16 bytes gives a negative count here and throws.
                using (var crypto = new CryptoStream(new MemoryStream(encryptedBytes, 16, encryptedBytes.Length - 16), aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }
    }
}
