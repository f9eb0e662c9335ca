using System;

namespace FenriZo.TLLInterface
{
    /// <summary>
    /// The license of a product for one machine
    /// </summary>
    public class License
    {
        /// <summary>
        /// Hardware ID of the machine the license is for
        /// </summary>
        public string HardwareID { get; set; }

        /// <summary>
        /// Demo or trial license
        /// </summary>
        public bool IsDemo { get; set; }

        /// <summary>
        /// Expiration date (UTC)
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Vendor's signature of the license
        /// </summary>
        public string Signature { get; set; }
    }
}
