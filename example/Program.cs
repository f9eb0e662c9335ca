using System;
using System.IO;
using FenriZo;
using FenriZo.TLLInterface;

namespace Example
{
    /// <summary>
    /// A vendor's application using FenriZo: checks its licence, then registers one or asks for a trial
    /// </summary>
    class Program
    {
        /// <summary>
        /// Arguments: the licence server URL, and optionally a licence (base64 text or a file path) to register
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: Example <server URL> [licence text or file]");
                return;
            }

            Telemetry.TTLInsightsUrl = args[0];
            TLLInitChunk chunk = new TLLInitChunk
            {
                PublicKey = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "vendor-public-key.xml")),
                ObfuscationPass = "example obfuscation password",
                RegistryScope = "HKEY_CURRENT_USER",
                RegistryKey = @"\Software\ExampleVendor\ExampleApp",
                RegistryValueName = "License",
                APIURL = args[0],
                ProductID = 1
            };
            TLLInterface tll = new TLLInterface(chunk);

            Console.WriteLine("Hardware ID: " + tll.GetActualHardwareID());
            Console.WriteLine("Licence valid: " + tll.IsLicenseValid() + " (" + tll.LastVerificationResult + ")");
            if (args.Length > 1)
                Console.WriteLine("Register: " + tll.Register(args[1]));
            else
                Console.WriteLine("Trial activation: " + tll.ActivateTrial());
        }
    }
}
