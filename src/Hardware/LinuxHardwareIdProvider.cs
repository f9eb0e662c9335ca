using System.IO;

namespace FenriZo.Hardware
{
    /// <summary>
    /// Hardware ID of a Linux machine, from its machine-id
    /// </summary>
    public class LinuxHardwareIdProvider : IHardwareIdProvider
    {
        /// <summary>
        /// Get the hardware ID from /etc/machine-id, else /var/lib/dbus/machine-id
        /// </summary>
        public string ActualHardwareID(bool raw)
        {
            string path = File.Exists("/etc/machine-id") ? "/etc/machine-id" : "/var/lib/dbus/machine-id";
            return HardwareIdFactory.HardwareID(File.ReadAllText(path).Trim(), raw);
        }
    }
}
