namespace FenriZo.Hardware
{
    /// <summary>
    /// Provides the identifier of this machine
    /// </summary>
    public interface IHardwareIdProvider
    {
        /// <summary>
        /// Get the hardware ID of this machine
        /// </summary>
        /// <param name="raw">true - the machine's own identifier; false - its salted SHA-256 hash</param>
        string ActualHardwareID(bool raw);
    }
}
