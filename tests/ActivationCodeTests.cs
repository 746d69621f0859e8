/*
 * Tests the offline side of activation: codes signed with a DSA key pair and checked against its
 * public half, the XML form of codes and its readers, the licence-key type and format rules, and
 * LicenseErrorModel change notices. The constructor writes the key pair to temporary files that
 * Generate and IsValid then use. Generate always signs for machine-1, version 7.2 and the fixed
 * dates, while IsValid varies machine, minor version, maintenance date and request version to show
 * which details the signature covers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.ActivationCommonKit.Tests
{
    public class ActivationCodeTests
    {
        /// <summary>
        /// Public so ClientTests can reuse it; five characters plus 35 'E's give 40 characters,
        /// which VerifyLicenseKey accepts while the 39 of Substring(1) are refused.
        /// </summary>
        public static readonly string smPerpetualKey = "ABCD1" + new string('E', 35);
        /// <summary>
        /// Differs from the key above only in its fifth character, which the tests expect to change
        /// how XML codes are keyed.
        /// </summary>
        private static readonly string smFloatingKey = "ABCD7" + new string('E', 35);
        private static readonly DateTime smMaintenance = new DateTime(2027, 6, 30);
        private static readonly DateTime smExpires = new DateTime(2027, 12, 31);
        private IUrl mPrivateFile;
        private IUrl mPublicFile;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test signs and checks with a key
        /// pair of its own.
        /// </summary>
        public ActivationCodeTests()
        {
            using (DSACryptoServiceProvider dsa = new DSACryptoServiceProvider())
            {
                mPrivateFile = WriteKey(dsa.ToXmlString(true));
                mPublicFile = WriteKey(dsa.ToXmlString(false));
            }
        }

        [Fact]
        public void SignedCodeVerifiesOnlyForItsOwnDetails()
        {
            string code = Generate(smPerpetualKey, "APP", false, 3);
            // Matches every detail that Generate signed (machine-1, minor version 2, same dates,
            // request version 3).
            Assert.True(IsValid(code, smPerpetualKey, "machine-1", 2, smMaintenance, 3));
            // Each of the next three checks changes one detail (machine, minor version,
            // maintenance date by one day), and each alone must fail.
            Assert.False(IsValid(code, smPerpetualKey, "machine-2", 2, smMaintenance, 3));
            Assert.False(IsValid(code, smPerpetualKey, "machine-1", 3, smMaintenance, 3));
            Assert.False(IsValid(code, smPerpetualKey, "machine-1", 2, smMaintenance.AddDays(1), 3));
            // Text that is not a valid code must give false rather than throw.
            Assert.False(IsValid("not base64!", smPerpetualKey, "machine-1", 2, smMaintenance, 3));

            // Below version 3 neither the minor version nor the maintenance date is signed.
            string oldCode = Generate(smPerpetualKey, "APP", false, 2);
            // A version 2 code still passes with minor version 5 and a later maintenance date,
            // since neither was signed.
            Assert.True(IsValid(oldCode, smPerpetualKey, "machine-1", 5, smMaintenance.AddDays(1), 2));
            // Checking that old code as request version 3 fails, so the version passed to the
            // check must be the one it was made with.
            Assert.False(IsValid(oldCode, smPerpetualKey, "machine-1", 2, smMaintenance, 3));
        }

        [Fact]
        public void XmlCodeGivesBackItsSignatureAndDates()
        {
            string xml = Generate(smPerpetualKey, "APP", true, 3);
            // The XML reader gives back a code in the plain form that IsValidActivationCode
            // accepts.
            string code = ActivationCode.GetActivationCodeFromXml(xml, smPerpetualKey, "machine-1");
            Assert.True(IsValid(code, smPerpetualKey, "machine-1", 2, smMaintenance, 3));
            Assert.Equal(smExpires, ActivationCode.GetExpireDateFromXml(xml, smPerpetualKey, "machine-1", ActivationCode.SubProperty));
            Assert.Equal(smMaintenance, ActivationCode.GetExpireDateFromXml(xml, smPerpetualKey, "machine-1", ActivationCode.MaintenanceProperty));
            // A wrong machine ID gives null from both readers, and empty input gives null instead
            // of an exception.
            Assert.Null(ActivationCode.GetActivationCodeFromXml(xml, smPerpetualKey, "machine-2"));
            Assert.Null(ActivationCode.GetExpireDateFromXml(xml, smPerpetualKey, "machine-2", ActivationCode.SubProperty));
            Assert.Null(ActivationCode.GetActivationCodeFromXml("", smPerpetualKey, "machine-1"));

            // Enterprise floating codes are keyed on the licence key alone and sign "floating".
            string floating = ActivationCode.GetActivationCodeFromXml(Generate(smFloatingKey, "APP", true, 3), smFloatingKey, "machine-2");
            // Made for machine-1 yet valid on machine-2, which shows the machine ID plays no part
            // for this key.
            Assert.True(IsValid(floating, smFloatingKey, "machine-2", 2, smMaintenance, 3));

            // Takes the product code from Branding so the test follows whatever code the Pulse
            // brand maps to.
            string pulse = Branding.GetProductCodeForBrand(Brand.PulseManager);
            Assert.True(ActivationCode.IsFeedbackPulseProduct(pulse));
            Assert.NotNull(ActivationCode.GetActivationCodeFromXml(Generate(smPerpetualKey, pulse, true, 3), smPerpetualKey, "machine-1"));

            // "MIM" 7 codes use the non-FIPS cipher, which StringCipher does not read.
            Assert.Null(ActivationCode.GetActivationCodeFromXml(Generate(smPerpetualKey, "MIM", true, 3), smPerpetualKey, "machine-1"));
        }

        [Fact]
        public void LicenseKeyRules()
        {
            // Five-character strings suffice here; a four-character string, or 'X' or '9' as fifth
            // character, is expected to give Invalid.
            Assert.Equal(LicenseType.Subscription, LicenseKey.GetLicenseType("ABCD2"));
            Assert.Equal(LicenseType.Invalid, LicenseKey.GetLicenseType("ABCD"));
            Assert.Equal(LicenseType.Invalid, LicenseKey.GetLicenseType("ABCDX"));
            Assert.Equal(LicenseType.Invalid, LicenseKey.GetLicenseType("ABCD9"));
            Assert.True(LicenseKey.IsSubscriptionKey("ABCD8"));
            Assert.True(LicenseKey.IsFloatingKey("ABCD4"));
            Assert.False(LicenseKey.IsEnterpriseFloating("ABCD3"));
            Assert.True(LicenseKey.IsEvaluationKey("ABCD5"));
            Assert.True(LicenseKey.IsTrialExtendingKey("ABCD6"));
            Assert.False(LicenseKey.DoesKeyTypeHaveMaintenance("ABCD6"));
            Assert.True(LicenseKey.DoesKeyTypeHaveMaintenance("ABCD1"));

            // Dividers come after each group of five, so the first twelve characters are the first
            // two groups and two '-'.
            string divided = LicenseKey.InjectDividers(smPerpetualKey);
            Assert.Equal("ABCD1-EEEEE-", divided.Substring(0, 12));
            Assert.True(LicenseKey.VerifyLicenseKey(smPerpetualKey));
            // VerifyLicenseKey must accept the key with or without dividers, and reject both forms
            // once the first character is dropped.
            Assert.True(LicenseKey.VerifyLicenseKey(divided));
            Assert.False(LicenseKey.VerifyLicenseKey(smPerpetualKey.Substring(1)));
            Assert.False(LicenseKey.VerifyLicenseKey(divided.Substring(1)));
        }

        [Fact]
        public void LicenseErrorModelNotifiesOnlyOnChange()
        {
            // Each property is set twice to the same value; only the first set of each may notify,
            // in the order set.
            LicenseErrorModel model = new LicenseErrorModel();
            List<string> changed = new List<string>();
            model.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            model.ProductTitle = "App";
            model.Code = ActivationStatusCode.LicenseKeyExpired;
            model.ProductTitle = "App";
            model.Code = ActivationStatusCode.LicenseKeyExpired;
            Assert.Equal(new[] { "ProductTitle", "Code" }, changed);
        }

        /// <summary>
        /// Fixes every detail but the key, product, form and request version, so codes differ
        /// between calls only where a test asks.
        /// </summary>
        private string Generate(string licenseKey, string productCode, bool useXmlActivationCode, int requestVersion)
        {
            return ActivationCode.GenerateActivationCode(mPrivateFile, licenseKey, "ada@example.org", "machine-1", productCode, 7, 2, smMaintenance, smExpires, 3, 4, null, useXmlActivationCode, requestVersion);
        }

        /// <summary>
        /// Product code, major version 7, e-mail and expiry date are fixed to what Generate signed.
        /// </summary>
        private bool IsValid(string code, string licenseKey, string machineID, int minorVersion, DateTime maintenance, int requestVersion)
        {
            return ActivationCode.IsValidActivationCode(mPublicFile, code, licenseKey, "ada@example.org", machineID, "APP", 7, minorVersion, maintenance, smExpires, requestVersion);
        }

        /// <summary>
        /// The temporary file is kept so later calls can read the key through the returned FileUrl.
        /// </summary>
        private static IUrl WriteKey(string keyXml)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, keyXml);
            return new FileUrl(path);
        }
    }
}
