/*
 * Tests TLLInterface without a network: initialization from a chunk object or from an encrypted
 * JSON chunk, refusal of malformed or wrongly signed licences with the reason in
 * LastVerificationResult, tag expansion in the licence file path, LinuxRegistry round trips and
 * the hardware ID format. Every licence here comes from TestVendor.ForeignLicence, which signs
 * with a throwaway RSA key, so no test can reach a valid licence. Each TestVendor.Chunk call gives
 * a new GUID value name, so every test starts with nothing stored, and it switches TLL Insights
 * off.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using FenriZo.Registry;
using FenriZo.TLLInterface;
using Xunit;

namespace FenriZoTests
{
    public class LicenceTests
    {
        [Fact]
        public void InitializesFromChunkObjectOnlyOnce()
        {
            TLLInitChunk chunk = TestVendor.Chunk();
            TLLInterface tll = new TLLInterface(chunk);

            Assert.Same(chunk, tll.InitChunk);
            // The constructor has already initialized this instance, so a second ComInitializeObj
            // must throw with exactly this message.
            Exception e = Assert.Throws<Exception>(() => tll.ComInitializeObj(chunk));
            Assert.Equal("TLLInterface class cannot be reinitialized.", e.Message);
        }

        [Fact]
        public void InitializesFromEncryptedChunkUnderChunkKey()
        {
            TLLInitChunk chunk = TestVendor.Chunk();
            // 42 differs from TestVendor's 7, so the assertion below shows the value really came
            // from the decrypted chunk.
            chunk.ProductID = 42;
            MemoryStream json = new MemoryStream();
            new DataContractJsonSerializer(typeof(TLLInitChunk)).WriteObject(json, chunk);
            // The JSON is encrypted in TestVendor's layout: 16-byte salt, 16-byte IV, then
            // AES-256-CBC ciphertext.
            byte[] encrypted = TestVendor.Encrypt(Encoding.UTF8.GetString(json.ToArray()), "chunk key");

            TLLInterface tll = new TLLInterface(encrypted, "chunk key");

            Assert.Equal(42, tll.InitChunk.ProductID);
            Assert.Equal(chunk.APIURL, tll.InitChunk.APIURL);
            Assert.Equal(TestVendor.PublicKey, tll.InitChunk.PublicKey);
            Assert.Equal(chunk.RegistryValueName, tll.InitChunk.RegistryValueName);
            // Another password makes PBKDF2 derive another AES key, so decryption fails; ThrowsAny
            // accepts any exception type.
            Assert.ThrowsAny<Exception>(() => new TLLInterface(encrypted, "another key"));
        }

        [Fact]
        public void RegisterRefusesWhatIsNoValidLicence()
        {
            TLLInterface tll = new TLLInterface(TestVendor.Chunk());
            string garbage = Path.GetTempFileName();
            // The file's raw bytes are not a licence; Register receives the file's path.
            File.WriteAllBytes(garbage, new byte[] { 0, 1, 2, 250, 251, 252 });

            // Spaces and '!' are not base64 characters, so this is refused before any decryption.
            Assert.Equal("The license is not in base64 format.", tll.Register("not a licence!"));
            Assert.Equal("The license data are invalid.", tll.Register(garbage));
            // A licence that decrypts correctly but carries another key's signature gets the same
            // reply as garbage.
            Assert.Equal("The license data are invalid.", tll.Register(Convert.ToBase64String(TestVendor.ForeignLicence(tll.GetActualHardwareID()))));
            // No refused registration was stored, so the fresh registry value is still absent.
            Assert.False(tll.IsLicenseValid());
            Assert.Equal("License in registry not present.", tll.LastVerificationResult);
            File.Delete(garbage);
        }

        [Fact]
        public void IsLicenseValidGivesTheReasonOfTheRefusal()
        {
            TLLInitChunk chunk = TestVendor.Chunk();
            string folder = "FenriZoTests" + Guid.NewGuid().ToString("N");
            // [LocalApplicationData] names an Environment.SpecialFolder and is expanded;
            // [NoSuchFolder] does not, so it stays literal, e.g.
            // root/FenriZoTests…/[NoSuchFolder]/app.lic.
            chunk.LicenseFilePath = "[LocalApplicationData]/" + folder + "/[NoSuchFolder]/app.lic";
            TLLInterface tll = new TLLInterface(chunk);
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            Assert.False(tll.IsLicenseValid());
            Assert.Equal("License in registry not present.", tll.LastVerificationResult);
            Assert.Equal(root + "/" + folder + "/[NoSuchFolder]/app.lic", tll.CurrentLicenseFilePath);

            Directory.CreateDirectory(Path.GetDirectoryName(tll.CurrentLicenseFilePath));
            // Raw encrypted bytes are written, not base64; the expected reason shows that the file
            // was read and decrypted and that the check failed at the RSA signature.
            File.WriteAllBytes(tll.CurrentLicenseFilePath, TestVendor.ForeignLicence(tll.GetActualHardwareID()));
            Assert.False(tll.IsLicenseValid());
            Assert.Equal("The license signature is invalid.", tll.LastVerificationResult);
            // After a refusal no licence object is exposed.
            Assert.Null(tll.MyLicense);
            Directory.Delete(Path.Combine(root, folder), true);
        }

        [Fact]
        public void LinuxRegistryGivesBackStoredStringsAndIntegers()
        {
            LinuxRegistry registry = new LinuxRegistry("");
            Assert.True(registry.SetValue("Software/FenriZoTests", "Name", "Ann"));
            Assert.True(registry.SetValue("Software/FenriZoTests", "Count", 3));

            Assert.Equal("Ann", (string)registry.GetValue("Software/FenriZoTests", "Name", null));
            // The cast checks that an integer comes back as an int, not as its text.
            Assert.Equal(3, (int)registry.GetValue("Software/FenriZoTests", "Count", 0));
            Assert.True(registry.DeleteValue("Software/FenriZoTests", "Count"));
            Assert.Equal(0, registry.GetValue("Software/FenriZoTests", "Count", 0));
        }

        [Fact]
        public void HardwareIdIsStableSha256Hex()
        {
            TLLInterface tll = new TLLInterface(TestVendor.Chunk());

            // 64 uppercase hex digits is the hex length of a SHA-256 digest.
            Assert.Matches("^[0-9A-F]{64}$", tll.GetActualHardwareID());
            // Repeated calls must agree, so the hash cannot depend on anything drawn afresh per
            // call.
            Assert.Equal(tll.GetActualHardwareID(), tll.GetActualHardwareID());
        }
    }
}
