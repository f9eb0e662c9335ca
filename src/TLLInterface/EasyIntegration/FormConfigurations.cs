/*
 * Holds plain settings objects for a registration form and a nag screen, and every property has a
 * default, so a new instance is usable without setup.
 */
using FenriZo.TLLInterface;
using FenriZo;

namespace FenriZo.TLLInterface.EasyIntegration
{
    public class RegistrationFormConfiguration
    {
        /// <summary>
        /// Text settings default to empty strings rather than null.
        /// </summary>
        public string Title { get; set; } = "";
        public string BuyNowURL { get; set; } = "";
        public bool HideAdvancedOptions { get; set; }
        public bool DisableAutomaticOnlineActivation { get; set; }

        public RegistrationFormConfiguration()
        {

        }
    }

    public class NagScreenConfiguration
    {
        public string WindowTitle { get; set; } = "Warning!";
        public string MainLabelText { get; set; } = "You are using demo version";
        /// <summary>
        /// Defaults to 5; these classes neither give its unit nor read it.
        /// </summary>
        public int CloseTimeout { get; set; } = 5;
        public string MoreInformationText { get; set; } = "";
        public string PurchaseLink { get; set; } = "";
        public string EnterLicenseButtonText { get; set; } = "Enter license";
        public string OKButtonText { get; set; } = "Continue";
        public string PurchaseLinkText { get; set; } = "Purchase now";
        public string MoreInformationGroupboxHeaderText { get; set; } = "More information";
        public bool ShowEnterLicenseButton { get; set; }
        /// <summary>
        /// Left false when not set, like ShowEnterLicenseButton and the bools of the registration
        /// form.
        /// </summary>
        public bool AutoClose { get; set; }
    }
}
