using System;
using System.IO;
using System.Security.Cryptography;

namespace FenriZo
{
    /// <summary>
    /// Hash computations
    /// </summary>
    public class Hashes
    {
        /// <summary>
        /// Hash of the file's bytes
        /// </summary>
        /// <param name="algorithm">Name of the hash algorithm, e.g. "sha256"</param>
        /// <param name="path">Path of the file</param>
        /// <returns>The hash in hex</returns>
        public static string FileHash(string algorithm, string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return Convert.ToHexString(CryptographicOperations.HashData(new HashAlgorithmName(algorithm.ToUpperInvariant()), stream));
            }
        }
    }
}
