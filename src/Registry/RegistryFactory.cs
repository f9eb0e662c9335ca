/*
 * Picks an IRegistry implementation for the running operating system: Windows gets
 * WindowsRegistry, while Linux and macOS both get a LinuxRegistry rooted at the same directory;
 * any other platform throws NotSupportedException.
 */
using System;
using System.Runtime.InteropServices;
using FenriZo.Registry;

namespace FenriZo.Registry
{
    public static class RegistryFactory
    {
        public static IRegistry CreateRegistry()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new WindowsRegistry();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return new LinuxRegistry("/usr/share/dordatro");
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // macOS reuses the Linux implementation and the same root path as the Linux
                // branch, so changing the path means changing both lines.
                return new LinuxRegistry("/usr/share/dordatro");
            }
            else
            {
                throw new NotSupportedException("Operating system not supported for this registry implementation.");
            }
        }
    }
}
