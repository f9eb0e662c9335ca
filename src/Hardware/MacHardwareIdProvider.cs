using System.Diagnostics;

namespace FenriZo.Hardware
{
    /// <summary>
    /// Hardware ID of a macOS machine, from its IOPlatformUUID
    /// </summary>
    public class MacHardwareIdProvider : IHardwareIdProvider
    {
        /// <summary>
        /// Get the hardware ID from the IOPlatformUUID that ioreg prints
        /// </summary>
        public string ActualHardwareID(bool raw)
        {
            ProcessStartInfo info = new ProcessStartInfo("ioreg", "-rd1 -c IOPlatformExpertDevice") { RedirectStandardOutput = true };
            string uuid = "";
            using (Process ioreg = Process.Start(info))
            {
                foreach (string line in ioreg.StandardOutput.ReadToEnd().Split('\n'))
                {
                    //line format: "IOPlatformUUID" = "XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX"
                    if (line.Contains("\"IOPlatformUUID\""))
                        uuid = line.Split('"')[3];
                }
                ioreg.WaitForExit();
            }
            return HardwareIdFactory.HardwareID(uuid, raw);
        }
    }
}
