/*
 * Declares SHA-1 hashing, Base64 HMAC signing with a byte key, and string encryption and
 * decryption with a byte key.
 */
namespace pelvatra.Core.Utils
{
    public interface ICrypto
    {
        byte[] Sha1Hash(string text);
        string HMACBase64(byte[] key, string text);
        byte[] EncryptString(string content, byte[] key);
        string DecryptString(byte[] encryptedBytes, byte[] key);
    }
}
