// The library's start: what a caller of ActivationCommonKit does, run against the stand-in server
// whose address is its one argument (README.md gives both commands).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using TELTATRO.ActivationCommonKit;
using TELTATRO.CoreKit;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Needs args[0] as the server's base address, but reads it only at the first client, so
        /// without an argument the offline part still prints before an IndexOutOfRangeException.
        /// </summary>
        public static async Task Main(string[] args)
        {
            string licenseKey = "ABCD1EFGHIJKLMNOPQRSTUVWXYZ0123456789ABC";
            DateTime maintenance = new DateTime(2027, 6, 30);
            DateTime expires = new DateTime(2027, 12, 31);
            // Each run makes a new DSA key pair and keeps it only in these two temporary files:
            // the private XML (with private parameters) signs and the public XML checks.
            FileUrl privateFile = new FileUrl(Path.GetTempFileName());
            FileUrl publicFile = new FileUrl(Path.GetTempFileName());
            // Disposing the provider right after writing is fine because from here on the key pair
            // is read only from the files.
            using (DSACryptoServiceProvider dsa = new DSACryptoServiceProvider())
            {
                File.WriteAllText(privateFile.LocalPath, dsa.ToXmlString(true));
                File.WriteAllText(publicFile.LocalPath, dsa.ToXmlString(false));
            }

            // Signs a plain (non-XML, since the flag before the request version is false)
            // activation code for machine-1 with the private key file.
            string code = ActivationCode.GenerateActivationCode(privateFile, licenseKey, "ada@example.org", "machine-1", "APP", 7, 0, maintenance, expires, 0, 0, null, false, ActivationCode.CurrentActivationRequestVersion);
            Console.WriteLine("Activation code: " + code);
            // The same code is checked for two machines; the tests expect true for machine-1 and
            // false for machine-2, because the machine ID must match the one signed.
            foreach (string machineID in new[] { "machine-1", "machine-2" })
            {
                bool isValid = ActivationCode.IsValidActivationCode(publicFile, code, licenseKey, "ada@example.org", machineID, "APP", 7, 0, maintenance, expires, ActivationCode.CurrentActivationRequestVersion);
                Console.WriteLine("Valid on " + machineID + ": " + isValid);
            }

            // Same details with the XML flag set; the three readers below must be given the
            // licence key and machine ID the code was made for.
            string xml = ActivationCode.GenerateActivationCode(privateFile, licenseKey, "ada@example.org", "machine-1", "APP", 7, 0, maintenance, expires, 0, 0, null, true, ActivationCode.CurrentActivationRequestVersion);
            Console.WriteLine("XML code signature: " + ActivationCode.GetActivationCodeFromXml(xml, licenseKey, "machine-1"));
            // The tests expect null from this reader for any other machine ID, which is why ?.
            // guards the ToString call.
            Console.WriteLine("XML code expires: " + ActivationCode.GetExpireDateFromXml(xml, licenseKey, "machine-1", ActivationCode.SubProperty)?.ToString("yyyy-MM-dd"));
            Console.WriteLine("XML code maintenance: " + ActivationCode.GetExpireDateFromXml(xml, licenseKey, "machine-1", ActivationCode.MaintenanceProperty)?.ToString("yyyy-MM-dd"));

            // Both calls work from the key string alone, with no server; InjectDividers splits the
            // key into groups of five joined by '-'.
            Console.WriteLine("Licence type: " + LicenseKey.GetLicenseType(licenseKey));
            Console.WriteLine("Key with dividers: " + LicenseKey.InjectDividers(licenseKey));

            UpdateVersion version = new UpdateVersion() { Major = 7, Minor = 0 };
            // The client is disposed at the end of the block; against the server the tests use,
            // the status comes back as InvalidLicenseKey.
            using (ActivationClient client = new ActivationClient(args[0]))
            {
                AppActivation activation = await client.ActivateProduct(licenseKey, "APP", version, "machine-1", Environment.MachineName, "corp", "ada@example.org", "Ada", "Lovelace", null, ActivationCode.CurrentActivationRequestVersion);
                Console.WriteLine("Activation: " + activation.Status);
            }
            // A separate client on the same base address; the off-maintenance request carries no
            // licence key, and with the tests' releases.json it offers APP 7.2.
            using (UpdateClient client = new UpdateClient(args[0]))
            {
                UpdateProductResponse update = await client.UpdateProductOffMaintenance("APP", UpdateChannelTypes.Live, UpdateArchitectureType.x64, version);
                Console.WriteLine(string.Format("Update: {0} {1} {2}.{3} at {4}", update.ResponseCode, update.Name, update.Version.Major, update.Version.Minor, update.DownloadPath));
            }
        }
    }
}
