namespace FenriZo
{
    /// <summary>
    /// Holds the developer's license given by the init chunk
    /// </summary>
    public class DeveloperLicense
    {
        /// <summary>
        /// The developer's license; empty until TLLInterface sets it
        /// </summary>
        public static string DeveloperLicenseContent = "";
    }
}
