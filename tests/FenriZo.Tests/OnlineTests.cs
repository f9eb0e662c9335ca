/*
 * Runs TLLInterface's online calls against a LicenseServer started for each test on a free
 * loopback port. The server has no customer records, so every activation, deactivation and
 * revocation query is refused with the same text, while TLL Insights posts get "OK". Several calls
 * send from background threads, so Received polls the server's kept requests instead of expecting
 * them at once. xUnit builds a new instance per test, so the constructor and Dispose bracket each
 * test; Dispose also resets the two static TLLInsights switches that some tests change.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FenriZo;
using FenriZo.TLLInterface;
using Stubs;
using Xunit;

namespace FenriZoTests
{
    public class OnlineTests : IDisposable
    {
        /// <summary>
        /// LicenseServer's reply to every query carrying qt.
        /// </summary>
        const string Refusal = "No customer record was found.";
        readonly string url = "http://127.0.0.1:" + FreePort() + "/";
        readonly LicenseServer server;

        public OnlineTests()
        {
            server = new LicenseServer(url);
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
            TLLInsights.DisableTLLInsights = true;
            TLLInsights.MakeTLLInsightsRequestSynchronous = false;
        }

        /// <summary>
        /// Port 0 makes the operating system choose a free port; the probe is stopped at once so
        /// the port can be bound again.
        /// </summary>
        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Waits up to 10 s for a request holding all the parts
        /// </summary>
        bool Received(params string[] parts)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 10000)
            {
                // All fragments must occur in one request. The server keeps decoded values, so
                // fragments with '+', '=' or '&' match only if the client escaped them.
                if (server.Requests.Any(r => parts.All(r.Contains)))
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// A chunk whose registry value holds a licence refused for its signature, placed where LinuxRegistry keeps it
        /// </summary>
        TLLInitChunk ChunkWithStoredLicence()
        {
            TLLInitChunk chunk = TestVendor.Chunk(url);
            string folder = Path.Combine(AppContext.BaseDirectory, "licence");
            Directory.CreateDirectory(folder);
            // The licence names "another machine", yet the reason expected later is its signature,
            // which is checked first.
            File.WriteAllBytes(Path.Combine(folder, chunk.RegistryValueName), TestVendor.ForeignLicence("another machine"));
            return chunk;
        }

        [Fact]
        public void OnlineJobsGetTheServersRefusal()
        {
            TLLInterface tll = new TLLInterface(TestVendor.Chunk(url));
            string hwid = "hwid=" + tll.GetActualHardwareID();

            Assert.Equal(Refusal, tll.ActivateTrial("user+tag@example.com"));
            Assert.Equal(Refusal, tll.ActivateHWID());
            Assert.Equal(Refusal, tll.ActivateSerial("SERIAL+1=2", "Ann & Bob", "Smith", "ann@example.com"));
            Assert.Equal(Refusal, tll.DeactivateLicense());
            // productid=7 comes from TestVendor.Chunk; qt and hwid must be adjacent and in this
            // order.
            Assert.True(Received("qt=activate-trial&" + hwid, "productid=7", "email=user+tag@example.com"));
            Assert.True(Received("qt=activate-hwid&" + hwid));
            // The leading and trailing '&' make serial and cemail match whole fields.
            Assert.True(Received("qt=activate-serial&" + hwid, "&serial=SERIAL+1=2&cname=Ann & Bob&csurname=Smith&cemail=ann@example.com&"));
            Assert.True(Received("qt=deactivate-license&" + hwid));
        }

        [Fact]
        public void UnreachableServerIsAnErrorButNoRevocation()
        {
            // A second free port has no listener, so the connection fails.
            TLLInterface tll = new TLLInterface(TestVendor.Chunk("http://127.0.0.1:" + FreePort() + "/"));

            Assert.StartsWith("error|", tll.ActivateTrial("user@example.com"));
            // A failed connection is not treated as revocation, unlike the server's refusal in the
            // next test.
            Assert.True(tll.OnlineRevocationCheck());
        }

        [Fact]
        public void RevocationCheckRemovesTheStoredLicence()
        {
            TLLInterface tll = new TLLInterface(ChunkWithStoredLicence());
            // The constructor has already checked the stored licence.
            Assert.Equal("The license signature is invalid.", tll.LastVerificationResult);

            // After the refusal the stored registry value is gone.
            Assert.False(tll.OnlineRevocationCheck());
            Assert.False(tll.IsLicenseValid());
            Assert.Equal("License in registry not present.", tll.LastVerificationResult);

            TLLInitChunk chunk = TestVendor.Chunk(url);
            // The same check with a licence file: the refusal deletes the file.
            chunk.LicenseFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".lic");
            File.WriteAllBytes(chunk.LicenseFilePath, TestVendor.ForeignLicence("another machine"));
            Assert.False(new TLLInterface(chunk).OnlineRevocationCheck());
            Assert.False(File.Exists(chunk.LicenseFilePath));
        }

        [Fact]
        public void UsageInfoAndSilentReactivationReachTheServer()
        {
            TLLInterface tll = new TLLInterface(TestVendor.Chunk(url));
            string hwid = "hwid=" + tll.GetActualHardwareID();

            tll.AsyncSendUsageInfo("started & running");
            tll.AsyncSilentReactivation();
            // The fresh value name holds no licence, hence this status.
            Assert.True(Received("qt=startup-tracking&" + hwid, "lstatus=No license present", "note=started & running"));
            Assert.True(Received("qt=activate-hwid&" + hwid));
        }

        [Fact]
        public void StartupPingReachesTLLInsights()
        {
            TLLInitChunk chunk = TestVendor.Chunk(url);
            // Set after Chunk(), which switches Insights off.
            TLLInsights.DisableTLLInsights = false;
            TLLInterface tll = new TLLInterface(chunk);

            // The server splits ping fields on '°', so the hardware ID must be a whole field.
            Assert.True(Received("tdata=", "°" + tll.GetActualHardwareID() + "°PV2°"));
        }

        [Fact]
        public void DisabledTLLInsightsSendsNothing()
        {
            new TLLInterface(ChunkWithStoredLicence());
            // Leaves time for a background ping or query that must not come.
            Thread.Sleep(4000);

            Assert.Empty(server.Requests);
        }

        [Fact]
        public void SynchronousPingHasArrivedWhenIsLicenseValidReturns()
        {
            TLLInitChunk chunk = ChunkWithStoredLicence();
            TLLInsights.DisableTLLInsights = false;
            // With a synchronous ping, Requests can be checked at once without polling.
            TLLInsights.MakeTLLInsightsRequestSynchronous = true;
            new TLLInterface(chunk);

            // The ping carries the reason from the constructor's licence check.
            Assert.Contains(server.Requests, r => r.StartsWith("tdata=") && r.Contains("°The license signature is invalid.°"));
        }
    }
}
