using System;
using System.Security.Cryptography;
using System.Text;
using FenriZo.Hardware;

namespace FenriZo.TLLInterface
{
    /// <summary>
    /// Verifies licenses signed by the vendor
    /// </summary>
    public class LicenseVerification
    {
        string PublicKey = "";

        /// <summary>
        /// Password under which the licenses are obfuscated
        /// </summary>
        public string ObfuscationPassword { get; set; } = "";

        /// <summary>
        /// Set the vendor's RSA public key
        /// </summary>
        /// <param name="publicKey">The key in .NET's XML form (&lt;RSAKeyValue&gt;...)</param>
        public void SetPublicKey(string publicKey)
        {
            PublicKey = publicKey;
        }

        /// <summary>
        /// Verify the license
        /// </summary>
        /// <param name="licenseBase64">The obfuscated license in base64</param>
        /// <param name="result">"OK", or the reason of the refusal</param>
        /// <param name="license">The verified license; null when refused</param>
        /// <returns>true - the license is valid</returns>
        public bool VerifyLicenseString(string licenseBase64, out string result, out License license)
        {
            license = null;
            try
            {
                Convert.FromBase64String(licenseBase64);
            }
            catch (Exception)
            {
                result = "The license is not in base64 format.";
                return false;
            }

            License candidate = null;
            try
            {
                candidate = XMLSerializeHelper.XMLDeserialize<License>(new Rijndael().DecryptString(licenseBase64, ObfuscationPassword));
            }
            catch (Exception)
            {
                //not decryptable under the obfuscation password
            }
            if (candidate == null)
            {
                result = "The license cannot be decrypted or is no license.";
                return false;
            }

            if (!IsSignatureValid(candidate))
            {
                result = "The license signature is invalid.";
                return false;
            }

            if (candidate.HardwareID != HardwareIdFactory.CreateProvider().ActualHardwareID(false))
            {
                result = "The license is for another hardware ID.";
                return false;
            }

            if (candidate.ExpirationDate < DateTime.UtcNow)
            {
                result = "The license has expired.";
                return false;
            }

            result = "OK";
            license = candidate;
            return true;
        }

        /// <summary>
        /// Check the RSA PKCS#1 v1.5 SHA-256 signature of the license serialized with an empty signature
        /// </summary>
        bool IsSignatureValid(License candidate)
        {
            string signature = candidate.Signature;
            try
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.FromXmlString(PublicKey);
                    candidate.Signature = "";
                    byte[] data = Encoding.UTF8.GetBytes(XMLSerializeHelper.XMLSerialize(candidate));
                    return rsa.VerifyData(data, Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                candidate.Signature = signature;
            }
        }
    }
}
