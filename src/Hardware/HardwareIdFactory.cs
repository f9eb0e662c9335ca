using System;
using System.Runtime.InteropServices;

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
    }
}
