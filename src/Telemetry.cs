using System;
using System.Reflection;
using FenriZo.Hardware;
using FenriZo.TLLInterface;

namespace FenriZo
{
    public class Telemetry
    {
        /// <summary>
        /// Counts pings started in this process; each ping sends the value it copies when it runs.
        /// </summary>
        static int counter = 0;
        /// <summary>
        /// Milliseconds SendPing sleeps before gathering data, so a synchronous call blocks at
        /// least this long.
        /// </summary>
        static int WaitInterval = 3000;

        /// <summary>
        /// Every send method sets this, so once any ping has started the startup-ping calls do
        /// nothing until a failed send resets it.
        /// </summary>
        static bool StartupPingDone = false;
        static string ActualLicense = "";
        static string ActualLicenseValidationResult = "";
        static string ActualLicenseObfuscationPw = "";
        
        /// <summary>
        /// Starts as an unstarted thread, so IsAlive is false on the first AsyncSendPing; each
        /// later async license ping replaces it.
        /// </summary>
        static System.Threading.Thread th = new System.Threading.Thread(SendPing);
        
#region public

        public static string TTLInsightsUrl = "https://dordatro.io/Telemetry/Telemetrys/ReceiveTelemetry";

        public static void SendPingSynchronously(string alicense = "", string alicvalres = "", string alicpw = "")
        {
            StartupPingDone = true;
            ActualLicense = alicense;
            ActualLicenseValidationResult = alicvalres;
            ActualLicenseObfuscationPw = alicpw;
            counter++;
            Telemetry.SendPing();
        }

        /// <summary>
        /// Sends to TTLInsights the ping if only there is not previous request with same data
        /// </summary>
        public static void AsyncSendPing(string alicense = "", string alicvalres = "", string alicpw = "")
        {
            // Skips the ping when the license equals the last one stored or an earlier async
            // license ping is still running, e.g. a second check of the same stored license sends
            // nothing.
            if ((alicense != ActualLicense) && (!th.IsAlive))
            {
                StartupPingDone = true;
                ActualLicense = alicense;
                ActualLicenseValidationResult = alicvalres;
                ActualLicenseObfuscationPw = alicpw;
                counter++;
                th = new System.Threading.Thread(SendPing);
                th.TrySetApartmentState(System.Threading.ApartmentState.STA);
                th.Start();        
            }
        }

        public static void SendStartupPingSynchronously()
        {
            if (!StartupPingDone)
            {
                StartupPingDone = true;
                counter++;
                Telemetry.SendPing();
            }
        }

        public static void AsyncSendStartupPing()
        {
            if (!StartupPingDone)
            {
                StartupPingDone = true;
                counter++;
                // A local thread, so AsyncSendPing neither sees nor waits for this one.
                System.Threading.Thread th = new System.Threading.Thread(SendPing);
                th.TrySetApartmentState(System.Threading.ApartmentState.STA);
                th.Start();
            }
        }

#endregion

#region private

        static IHardwareIdProvider hardwareIdProvider = HardwareIdFactory.CreateProvider();

        private static void SendPing()
        {
            try
            {
                // Copies the shared values before sleeping, so a call that changes them meanwhile
                // does not alter this ping's data.
                string lChangeableLicense = ActualLicense;
                string lChangeableValidationResult = ActualLicenseValidationResult;
                string lChangeableObfuscationPw = ActualLicenseObfuscationPw;
                int lChangeableCounter = counter;

                //hold the thread for a while to let the original operation goes and do not interfere it
                System.Threading.Thread.Sleep(WaitInterval);

                Assembly CurrentAssembly = System.Reflection.Assembly.GetEntryAssembly();
                string Separator = "°";
                // If GetEntryAssembly returned null this throws, and the catch clears
                // StartupPingDone.
                string AssemblyName = CurrentAssembly.GetName().Name;
                string AssemblyLocation = CurrentAssembly.Location;
                string AssemblyVersion = CurrentAssembly.GetName().Version.ToString();

                string ComputerName = Environment.MachineName;
                string ComputerUser = Environment.UserName;
                string ComputerDomain = Environment.UserDomainName;

                string lDeveloperLicense = DeveloperLicense.DeveloperLicenseContent;

                // do nothing if this is developer's computer
                if ((lDeveloperLicense != "") && (lDeveloperLicense == lChangeableLicense))
                    return;

                string AssemblyHash = "";
                try
                {
                    // A hashing failure is sent as text instead of stopping the ping.
                    AssemblyHash = Hashes.FileHash("sha256", AssemblyLocation);
                }
                catch (Exception e)
                {
                    AssemblyHash = "Hash unknown: " + e.Message;
                }

                string MySpecifiedHardwareID = hardwareIdProvider.ActualHardwareID(false); //specified hardware id

                string PingVersion = "PV2";

                // Fourteen values in fixed order, with the "PV2" tag eighth and the counter ninth.
                string PingData = AssemblyName + Separator + 
                        AssemblyLocation + Separator +
                        ComputerName + Separator +
                        ComputerUser + Separator +
                        ComputerDomain + Separator +
                        lDeveloperLicense + Separator +
                        MySpecifiedHardwareID + Separator +
                        PingVersion + Separator +
                        lChangeableCounter.ToString() + Separator +
                        lChangeableLicense + Separator +
                        lChangeableValidationResult + Separator +
                        AssemblyHash + Separator +
                        AssemblyVersion + Separator +
                        lChangeableObfuscationPw;

                string LPingData = "tdata=" + PingData;
                // A failed post clears StartupPingDone so a later startup-ping call can send
                // again.
                if (WebRequestManager.MakePostRequest(TTLInsightsUrl, LPingData, "error|").StartsWith("error|"))
                {
                    StartupPingDone = false;
                }
            }
            catch (Exception)
            {
                StartupPingDone = false;
                //if there is a problem, the TLL just does not send the ping to the TTLInsights
            }
        }
#endregion

    }
}
