using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FenriZo;
using FenriZo.TLLInterface;
using Xunit;

// the tests share static state: Telemetry, TLLInsights and DeveloperLicense
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenriZoTests
{
    /// <summary>
    /// The vendor side as far as the tests need it: the example's public key, whose private key is kept nowhere,
    /// init chunks, the obfuscation format, and licences signed by another key
    /// </summary>
    static class TestVendor
    {
        /// <summary>
        /// Read on first use of TestVendor; if the file is missing from the output folder, every
        /// test using it fails with a TypeInitializationException.
        /// </summary>
        public static readonly string PublicKey = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "vendor-public-key.xml"));
        public const string ObfuscationPass = "test obfuscation password";

        /// <summary>
        /// A chunk keeping its licence in the registry under a value of its own, with TLL Insights off
        /// </summary>
        public static TLLInitChunk Chunk(string url = "http://127.0.0.1:9/")
        {
            // Every call turns pings off and points Telemetry at the URL, so a test that wants
            // pings enables them afterwards.
            TLLInsights.DisableTLLInsights = true;
            Telemetry.TTLInsightsUrl = url;
            return new TLLInitChunk
            {
                PublicKey = PublicKey,
                ObfuscationPass = ObfuscationPass,
                RegistryScope = "HKEY_CURRENT_USER",
                RegistryKey = @"\Software\FenriZoTests",
                RegistryValueName = Guid.NewGuid().ToString("N"),
                APIURL = url,
                ProductID = 7
            };
        }

        /// <summary>
        /// 16-byte salt, 16-byte IV, then AES-256-CBC under PBKDF2-HMAC-SHA256(password, salt, 10000)
        /// </summary>
        public static byte[] Encrypt(string text, string password)
        {
            // Salt and IV are new on each call, so the same text never encrypts the same way; the
            // reader takes them from the first 32 bytes.
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            byte[] iv = RandomNumberGenerator.GetBytes(16);
            using (Aes aes = Aes.Create())
            {
                // 32 bytes make an AES-256 key.
                aes.Key = Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 32);
                return [.. salt, .. iv, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv)];
            }
        }

        /// <summary>
        /// An unexpired licence for this machine, signed by a key other than the vendor's
        /// </summary>
        public static byte[] ForeignLicence(string hardwareId)
        {
            // The signed XML holds an empty Signature, so a verifier must serialize the licence
            // the same way before checking.
            License licence = new License { HardwareID = hardwareId, ExpirationDate = DateTime.UtcNow.AddDays(30), Signature = "" };
            // A fresh key, so the signature can never verify, while hardware ID and expiry stay
            // valid.
            using (RSA other = RSA.Create(2048))
            {
                byte[] data = Encoding.UTF8.GetBytes(XMLSerializeHelper.XMLSerialize(licence));
                licence.Signature = Convert.ToBase64String(other.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }
            return Encrypt(XMLSerializeHelper.XMLSerialize(licence), ObfuscationPass);
        }
    }
}
