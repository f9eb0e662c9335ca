using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace FenriZo.Hardware
{
    public static class HardwareIdFactory
    {
        static string strDefaultHardwareIDSalt = "HARDWARE_ID_SALT_PLACEHOLDER";

        public static IHardwareIdProvider CreateProvider()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new WindowsHardwareIdProvider();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return new LinuxHardwareIdProvider();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return new MacHardwareIdProvider();
            }
            else
            {
                throw new PlatformNotSupportedException("The current operating system is not supported for hardware ID generation.");
            }
        }

        /// <summary>
        /// Hardware ID from the machine's identifier
        /// </summary>
        /// <param name="identifier">The machine's own identifier</param>
        /// <param name="raw">true - the identifier itself; false - uppercase hex SHA-256 of the identifier followed by the salt</param>
        internal static string HardwareID(string identifier, bool raw)
        {
            if (raw)
                return identifier;
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(identifier + strDefaultHardwareIDSalt)));
        }
    }
}
