namespace FenriZo.Hardware
{
    /// <summary>
    /// Hardware ID of a Windows machine, from its MachineGuid
    /// </summary>
    public class WindowsHardwareIdProvider : IHardwareIdProvider
    {
        /// <summary>
        /// Get the hardware ID from the MachineGuid value under HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography
        /// </summary>
        public string ActualHardwareID(bool raw)
        {
            string guid = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", "");
            return HardwareIdFactory.HardwareID(guid, raw);
        }
    }
}
