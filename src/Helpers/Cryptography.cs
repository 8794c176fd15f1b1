using System;
using System.Security.Cryptography;
using System.Text;

namespace ZalriTix.Helpers
{
    /// <summary>
    /// The app's keyed encryption of request keys: AES-CBC with the SHA-256 of the key string as
    /// key and the MD5 of that as IV, so the same text and key always give the same base64 text.
    /// </summary>
    public class Cryptography
    {
        public string Encrypt(string plain, string key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? ""));
                return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(plain ?? ""), MD5.HashData(aes.Key)));
            }
        }
    }

    /// <summary>The stored password as the backend reads it: SSTCryptographer's hex of UTF-16.</summary>
    public class EncripDecrip : SSTCryptographer
    {
        public string EncString(string s) => Encrypt(s);
    }
}
