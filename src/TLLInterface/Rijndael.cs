using System;
using System.Security.Cryptography;
using System.Text;

namespace FenriZo.TLLInterface
{
    /// <summary>
    /// Password based AES-256-CBC decryption
    /// </summary>
    public class Rijndael
    {
        /// <summary>
        /// Decrypt a string: 16-byte salt, 16-byte IV, then the cipher text, under a PBKDF2-HMAC-SHA256 key of the password
        /// </summary>
        /// <param name="cipherBase64">The encrypted data in base64</param>
        /// <param name="password">The password</param>
        /// <returns>The decrypted UTF-8 text</returns>
        public string DecryptString(string cipherBase64, string password)
        {
            byte[] data = Convert.FromBase64String(cipherBase64);
            byte[] key = Rfc2898DeriveBytes.Pbkdf2(password, data.AsSpan(0, 16), 10000, HashAlgorithmName.SHA256, 32);
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(32), data.AsSpan(16, 16), PaddingMode.PKCS7));
            }
        }
    }
}
