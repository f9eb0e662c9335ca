using System;
using System.IO;
using FenriZo.Hardware;
using System.Runtime.Serialization;
using System.Reflection;
using System.Threading;
using System.Net;

namespace FenriZo.TLLInterface
{
    [Serializable]
    [DataContract]
    public class TLLInitChunk
    {
        public string TLLLicense { get; set; }
        [DataMember(Name = "_PublicKey")]
        public string PublicKey { get; set; }
        [OptionalField]
        string _LicenseFilePath = "";

        [DataMember(Name = "_ObfuscationPass")]
        public string ObfuscationPass { get; set; }
        [DataMember(Name = "_ObfuscationSalt")]
        public string ObfuscationSalt { get; set; }
        [DataMember(Name = "_ObfuscationIV")]
        public string ObfuscationIV { get; set; }
        [DataMember(Name = "_ObfuscationIterations")]
        public int ObfuscationIterations { get; set; }

        [DataMember(Name = "_RegistryScope")]
        public string RegistryScope { get; set; }
        [DataMember(Name = "_RegistryKey")]
        public string RegistryKey { get; set; }
        [DataMember(Name = "_RegistryValueName")]
        public string RegistryValueName { get; set; }

        public string LicenseFilePath
        {
            get
            {
                return _LicenseFilePath;
            }
            set
            {
                _LicenseFilePath = value;
            }
        }

        /// <summary>
        /// Plain concatenation, so the scope must end with a backslash: "HKEY_CURRENT_USER\" plus
        /// "Software\App" gives "HKEY_CURRENT_USER\Software\App", the form
        /// WindowsRegistry.DeleteValue splits.
        /// </summary>
        public string LicenseRegistryFullPath
        {
            get
            {
                return RegistryScope + RegistryKey;
            }
        }

        [DataMember(Name = "_APIURL")]
        public string APIURL { get; set; }

        [DataMember(Name = "_ProductID")]
        public int ProductID { get; set; }

        /// <summary>
        /// Empty strings rather than nulls, so a fresh chunk passes the empty checks on the license
        /// file path. The defaults are 10000 iterations and product 1.
        /// </summary>
        public TLLInitChunk()
        {
            TLLLicense = "";
            PublicKey = "";
            ObfuscationPass = "";
            ObfuscationSalt = "";
            ObfuscationIV = "";
            ObfuscationIterations = 10000;
            RegistryScope = "";
            RegistryKey = "";
            RegistryValueName = "";
            ProductID = 1;
            APIURL = "";
        }
    }

    /// <summary>
    /// Main class of FenriZo
    /// </summary>
    public class TLLInterface
    {
        TLLInitChunk objChunk;
        public TLLInitChunk InitChunk
        {
            get
            {
                return objChunk;
            }
        }

        public string CurrentLicenseFilePath
        {
            get
            {
                return TagToPathConvertor.ReplacePathTags(objChunk.LicenseFilePath);
            }
        }

        /// <summary>
        /// Set false only after a full initialization; if verification throws, initialization can
        /// be retried.
        /// </summary>
        bool CanBeInitialized = true; //to avoid initialization during the process, this variable is later set to false

        FenriZo.Registry.IRegistry registry = FenriZo.Registry.RegistryFactory.CreateRegistry();
        public IHardwareIdProvider HWID { get; set; } = HardwareIdFactory.CreateProvider();
        public LicenseVerification LicenseVerificator { get; set; } = new LicenseVerification();
        public string LastVerificationResult { get; set; } = "";
        string UsageStatus = "";
        License l;
        Rijndael enc = new Rijndael();

        /// <summary>
        /// Constructor with TLLInitChunk module
        /// </summary>
        public TLLInterface(byte[] initchunk, string ChunkKey = "CHUNK_KEY_PLACEHOLDER", bool MakeAppDPIAware = false)
        {
            ComInitializeBytes(initchunk, ChunkKey);
        }

        public TLLInterface(TLLInitChunk chunk, bool MakeAppDPIAware = false)
        {
            ComInitializeObj(chunk);
        }

        /// <summary>
        /// Leaves the chunk null, so a ComInitialize method must run before any verification,
        /// activation or telemetry call.
        /// </summary>
        public TLLInterface(bool MakeAppDPIAware = false)
        {
            
        }

        /// <summary>
        /// Same rule: the chunk stays null until a ComInitialize method runs.
        /// </summary>
        public TLLInterface()
        {

        }

        /// <summary>
        /// Initialization with TLLInitChunk module. Can be used within COM environment
        /// </summary>
        /// <param name="chunk">The init chunk module</param>
        public void ComInitializeObj(TLLInitChunk chunk)
        {
            if (!CanBeInitialized)
                throw new Exception("TLLInterface class cannot be reinitialized.");

            // The public key and password must be set before IsLicenseValid, which verifies with
            // them. SetLicenseInformation also runs first so that the ping it triggers can compare
            // against the developer license.
            objChunk = chunk;
            LicenseVerificator.SetPublicKey(objChunk.PublicKey);
            LicenseVerificator.ObfuscationPassword = objChunk.ObfuscationPass;

            SetLicenseInformation();
            // The outcome is kept in LastVerificationResult and MyLicense; the return value is
            // dropped.
            IsLicenseValid();
            CanBeInitialized = false;
        }

        /// <summary>
        /// Algorithm for deserializing obscured string to InitChunk
        /// Serves as support for COM integration
        /// </summary>
        /// <param name="initchunk">Obfuscated string of InitChunk</param>
        public void ComInitializeBytes(byte[] initchunk, string ChunkKey  = "CHUNK_KEY_PLACEHOLDER")
        {
            if (!CanBeInitialized)
                throw new Exception("TLLInterface class cannot be reinitialized.");

            ChunkInit(initchunk, ChunkKey);
            SetLicenseInformation();
            IsLicenseValid();
            CanBeInitialized = false;
        }

        /// <summary>
        /// Algorithm for deserializing obscured string to TLLinitChunk
        /// </summary>
        /// <param name="initchunk">Obfuscated string of TLLInitChunk</param>
        void ChunkInit(byte[] initchunk, string chunkkey)
        {
            // The bytes are base64-encoded because DecryptString takes a string. ChunkKey must
            // match the key used to make the chunk, or decryption or JSON parsing throws.
            string ichunk = Convert.ToBase64String(initchunk);
            string decrypted = enc.DecryptString(ichunk, chunkkey);

            objChunk = JsonHelper.JsonDeserialize<TLLInitChunk>(decrypted);
            LicenseVerificator.SetPublicKey(objChunk.PublicKey);
            LicenseVerificator.ObfuscationPassword = objChunk.ObfuscationPass;
        }


        public License MyLicense
        {
            get { return l; }
        }

        // ---------------------------------------------------- FUNCTIONS FOR VERIFICATION

        /// <summary>
        /// Check if Customer Registration Data (CRD) are verified
        /// </summary>
        /// <returns></returns>
        public bool IsLicenseValid()
        {
            byte[] RawLic;
            // A non-empty file path selects file storage; otherwise the registry scope, key and
            // value name are used. Register and DeleteLicenseInRegistry make the same choice.
            if ((objChunk.LicenseFilePath != "")&&(objChunk.LicenseFilePath != null))
                RawLic = (System.IO.File.Exists(CurrentLicenseFilePath))?System.IO.File.ReadAllBytes(CurrentLicenseFilePath):null;
            else
                RawLic = registry.ReadBinaryValue(objChunk.LicenseRegistryFullPath, objChunk.RegistryValueName, null);

            if (RawLic != null)
            {
                string sLic = Convert.ToBase64String(RawLic);
                
                string result;
                if (LicenseVerificator.VerifyLicenseString(sLic, out result, out l))
                {
                    LastVerificationResult = result;
                    // On success the stored text is always "OK", not the verifier's message.
                    LastVerificationResult = "OK";
                    ReportToTLLInsights(sLic);
                    return true;
                }
                else
                {
                    LastVerificationResult = result;
                    ReportToTLLInsights(sLic);
                    return false;
                }
            }
            else
            {
                LastVerificationResult = "License in registry not present.";
                // With no stored license, only the once-per-process startup ping is sent.
                ReportToTLLInsights(null);
                return false;
            }
        }

        /// <summary>
        /// Report the result of the license check to TLL Insights as TLLInsights sets it
        /// </summary>
        /// <param name="sLic">The stored license in base64; null when none is stored</param>
        void ReportToTLLInsights(string sLic)
        {
            // The TLLInsights flags are read on every call, so they must be set before
            // initialization to affect its check.
            if (TLLInsights.DisableTLLInsights)
                return;
            if (sLic == null)
            {
                if (TLLInsights.MakeTLLInsightsRequestSynchronous)
                    Telemetry.SendStartupPingSynchronously();
                else
                    Telemetry.AsyncSendStartupPing();
            }
            else if (TLLInsights.MakeTLLInsightsRequestSynchronous)
                Telemetry.SendPingSynchronously(sLic, LastVerificationResult, objChunk.ObfuscationPass);
            else
                Telemetry.AsyncSendPing(sLic, LastVerificationResult, objChunk.ObfuscationPass);
        }

        //------------------------------------------------------ REGISTRY AND REGISTRATION OPERATIONS

        /// <summary>
        ///  Get actual hardware ID
        /// </summary>
        public string GetActualHardwareID()
        {
            return HWID.ActualHardwareID(false);
        }

        /// <summary>
        /// Sets license information
        /// </summary>
        void SetLicenseInformation()
        {
            DeveloperLicense.DeveloperLicenseContent = objChunk.TLLLicense;
        }

        /// <summary>
        /// Get actual directory where is located actual library
        /// </summary>
        /// <returns>Directory with slash at the end</returns>
        string LibraryDLLPath()
        {
            string LPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (!LPath.EndsWith("\\"))
                LPath += "\\";
            return LPath + "TelbezaLicensingLibrary2.dll";
        }

        /// <summary>
        /// Register license
        /// </summary>
        /// <param name="strLicense">Base64 encoded or binary license file path</param>
        /// <returns></returns>
        public string Register(string strLicense)
        {
            try
            {
                string VerResult = "";
                // The argument is either a path to a license file or the license text itself.
                if (System.IO.File.Exists(strLicense))
                {
                    //check if the license is in base64 format
                    try
                    {
                        // Spaces become '+' because form and query decoding turn '+' into spaces.
                        // A file whose text decodes as base64 is taken as text; anything else is
                        // taken as raw bytes.
                        string FileContent = System.IO.File.ReadAllText(strLicense).Replace(" ", "+");
                        Convert.FromBase64String(FileContent);
                        strLicense = FileContent;
                    }
                    catch (Exception)
                    {
                        //not base64 = binary license
                        strLicense = Convert.ToBase64String(System.IO.File.ReadAllBytes(strLicense)).Replace(" ", "+");
                    }
                }

                bool VerifyResult = LicenseVerificator.VerifyLicenseString(strLicense, out VerResult, out l);

                if (VerifyResult)
                {
                    // Stored as raw bytes; IsLicenseValid re-encodes them to base64 before
                    // verifying.
                    byte[] RawData = Convert.FromBase64String(strLicense.Replace(" ", "+"));

                    if ((objChunk.LicenseFilePath != "")&&(objChunk.LicenseFilePath != null))
                    {
                        string DirName = Path.GetDirectoryName(CurrentLicenseFilePath);
                        if (!Directory.Exists(DirName))
                            Directory.CreateDirectory(DirName);

                        System.IO.File.WriteAllBytes(CurrentLicenseFilePath, RawData);
                    }
                    else
                        registry.WriteBinaryValue(objChunk.LicenseRegistryFullPath, objChunk.RegistryValueName, RawData);

                    return "OK";
                }
                else
                {
                    //the license is perhaps verification error
                    //make sure it's not error message string
                    try
                    {
                        // Valid base64 that fails verification gets a fixed message. Anything
                        // else, such as an "error|" reply passed on by an activation call, returns
                        // the verifier's text.
                        byte[] TestData = Convert.FromBase64String(strLicense.Replace(" ", "+"));
                        return "The license data are invalid.";
                    }
                    catch (Exception)
                    {
                        //default message
                        return VerResult;
                    }
                }
            }
            catch (Exception e)
            {
                // Any I/O or decoding failure comes back as text, so Register never throws.
                return e.Message;
            }
        }

        /// <summary>
        /// Activate trial version of product and register automatically.
        /// </summary>
        /// <param name="Email">Customer e-mail</param>
        /// <returns></returns>
        public string ActivateTrial(string Email = "")
        {
            // Callers compare the result with "OK". Any other value is the server reply or an
            // "error|"-prefixed transport message.
            string Post = "qt=activate-trial&hwid=" + HWID.ActualHardwareID(false)
                + "&productid=" + objChunk.ProductID.ToString()  
                + "&hostname=" + GetLocalHostName();

            if (Email != "")
                Post += "&email=" + WebUtility.UrlEncode(Email);

            string Res = WebRequestManager.MakeRequest(objChunk.APIURL, Post, "error|");
            
            // The reply goes straight to Register, which stores it only if it verifies as a
            // license.
            if (Register(Res) == "OK")
            {
                return "OK";
            }
            else
            {
                //WebReq didn't result in good license. 
                return Res;
            }
        }

        public void AsyncSilentReactivation()
        {
            // New threads run in the foreground by default, so the process stays alive until the
            // request ends. The result is discarded.
            Thread th = new Thread(SilentReactivation);
            th.TrySetApartmentState(ApartmentState.STA);
            th.Start();                    
        }

        private void SilentReactivation()
        {
            ActivateHWID();
        }

        /// <summary>
        /// Activate the actual hardware id and register the obtained license
        /// </summary>
        /// <returns>"OK" - activated; otherwise the server response</returns>
        public string ActivateHWID()
        {
            string Post = "qt=activate-hwid&hwid=" + HWID.ActualHardwareID(false)
                + "&productid=" + objChunk.ProductID.ToString()
                + "&hostname=" + GetLocalHostName();

            string Res = WebRequestManager.MakeRequest(objChunk.APIURL, Post, "error|");

            if (Register(Res) == "OK")
            {
                return "OK";
            }
            else
            {
                //WebReq didn't result in good license. 
                return Res;
            }
        }

        /// <summary>
        /// Obtain acual hostname
        /// </summary>
        /// <returns></returns>
        private string GetLocalHostName()
        {
            try
            {
                return Dns.GetHostName();
            }
            catch (Exception)
            {
                return "Unknown";
            }
        }

        /// <summary>
        /// Activate serial number for product for a customer
        /// </summary>
        /// <param name="serial">serial number</param>
        /// <param name="name">customer first name</param>
        /// <param name="surname">customer last name</param>
        /// <param name="email">customer e-mail</param>
        /// <returns></returns>
        public string ActivateSerial(string serial, string name = "", string surname = "", string email = "")
        {
            string Post = "qt=activate-serial&hwid=" + HWID.ActualHardwareID(false)
                + "&serial=" + WebUtility.UrlEncode(serial)
                + "&cname=" + WebUtility.UrlEncode(name)
                + "&csurname=" + WebUtility.UrlEncode(surname)
                + "&cemail=" + WebUtility.UrlEncode(email);
                Post += "&hostname=" + GetLocalHostName();

            string Res = WebRequestManager.MakeRequest(objChunk.APIURL, Post, "error|");
            string RegRes = Register(Res); 
            if (RegRes == "OK")
            {
                return "OK";
            }
            else
            {
                //WebReq didn't result in good license
                //make sure it's not error message string
                try
                {
                    // A base64 reply that failed verification returns Register's message; a reply
                    // that is not base64 is the server's own text.
                    byte[] TestData = Convert.FromBase64String(Res);
                    return RegRes;
                }
                catch (Exception)
                {
                    //default message
                    return Res;
                }
            }
        }

        /// <summary>
        /// Deactivate license
        /// </summary>
        /// <returns></returns>
        public string DeactivateLicense()
        {
            string Post = "qt=deactivate-license&hwid=" + HWID.ActualHardwareID(false)
                + "&productid=" + objChunk.ProductID.ToString();

            string Res = WebRequestManager.MakeRequest(objChunk.APIURL, Post, "error|");

            // The local license is removed only on an exact "OK" reply; MakeRequest trims
            // whitespace so this comparison holds.
            if (Res == "OK")
            {
                DeleteLicenseInRegistry();
                return "OK";
            }
            else
                return Res;
        }

        /// <summary>
        /// Check online if the license was revoked. A revoked, expired or unknown license is deleted.
        /// </summary>
        /// <returns>true - license valid or server unreachable; otherwise revoked</returns>
        public bool OnlineRevocationCheck()
        {
            string Post = "qt=revocation-check&hwid=" + HWID.ActualHardwareID(false)
                + "&productid=" + objChunk.ProductID.ToString();

            string Res = WebRequestManager.MakeRequest(objChunk.APIURL, Post, "error|");

            // Network failures keep the license, because an unreachable server counts as not
            // revoked.
            if (Res.StartsWith("error|"))
                return true;

            // Only these three exact replies delete the local license; any other text counts as
            // valid.
            if ((Res == "License revoked.")||(Res == "No customer record was found.")||(Res == "License expired."))
            {
                DeleteLicenseInRegistry();
                return false;
            }

            return true;
        }

        //------------------------------------------------ USAGE STATISTIC TRACKING

        /// <summary>
        /// Send usage info string. This string can be anything you like.
        /// This can be used for continually checking if the customer use the trial-only version for long time beyond
        /// the trial period. Or it can be used to count program's startups
        /// </summary>
        /// <param name="strUsageStatus">Any string you like</param>
        public void AsyncSendUsageInfo(string strUsageStatus = "")
        {
            // Passed to the thread through this field; SendUsageInfo copies it first thing.
            UsageStatus = strUsageStatus;
            Thread th = new Thread(SendUsageInfo);
            th.TrySetApartmentState(ApartmentState.STA);
            th.Start();
        }

        void SendUsageInfo()
        {
            string LocalUsageStatus = UsageStatus;

            //detect actual license status
            string strLStatus = DetectLicenseStatus();
            // Kept when there is no entry assembly, for example under an unmanaged host.
            string strVersion = "No entry assembly";

            try
            {
                strVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
            catch (Exception)
            {
                //do nothing
            }

            string Post = "qt=startup-tracking&hwid=" + HWID.ActualHardwareID(false)
                + "&productid=" + objChunk.ProductID.ToString()
                + "&lstatus=" + strLStatus
                + "&version=" + strVersion
                + "&note=" + WebUtility.UrlEncode(LocalUsageStatus);

            WebRequestManager.MakeRequest(objChunk.APIURL, Post, "error|");
        }

        string DetectLicenseStatus()
        {
            if (MyLicense == null)
                return "No license present";
            // l holds the license from the last verification or registration.
            if (l.IsDemo)
                return "Demo/trial version";
            return "Full version";
        }

        public bool DeleteLicenseInRegistry()
        {
            try
            {
                // File.Delete does not throw for a missing file, so deleting an absent license
                // still returns true.
                if ((objChunk.LicenseFilePath != "")&&(objChunk.LicenseFilePath != null))
                    System.IO.File.Delete(CurrentLicenseFilePath);
                else
                    registry.DeleteValue(objChunk.LicenseRegistryFullPath, objChunk.RegistryValueName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
