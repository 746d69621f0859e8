/*
 * Creates and checks signed activation codes, and the encrypted XML that can wrap them.
 * GenerateActivationCode builds a text string from key, product, version, e-mail, machine and an
 * effective date, hashes it with SHA-1 and signs it with a DSA private key loaded from an XML key
 * file. IsValidActivationCode rebuilds the same string and verifies the signature with the public
 * key, so both sides must get identical inputs and requestVersion. When XML output is requested,
 * the signature goes into an <ActivationCode> element with dates and features. That element is
 * encrypted with a pass phrase of the license key alone for enterprise floating keys, or of key
 * and machine ID joined by a dash. GetActivationCodeFromXml and GetExpireDateFromXml undo that
 * wrapping to read the signature or a stored date.
 */
using System;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.ActivationCommonKit
{
    //Summary:
    //      The classes contained in this namespace are commonly shared by the activation server
    //      and the client applications that communicate with it.
	public static class ActivationCode
    {
        /// <summary>
        /// Request version that the XML readers below pass to UseLicenseKeyActivationCode;
        /// GetMachineHash switches to its newer string layout from version 3 on.
        /// </summary>
        public static readonly int CurrentActivationRequestVersion = 3;
        /// <summary>
        /// Attribute name under which the expiry date is stored in the XML; CreateActivationCode
        /// writes the same name as a literal, and GetExpireDateFromXml reads whichever attribute
        /// name it is given, such as this one or MaintenanceProperty.
        /// </summary>
        public static string SubProperty = "expires";

        /// <summary>
        /// Attribute name for the maintenance end date in the XML.
        /// </summary>
        public static string MaintenanceProperty = "maintenance";

        /// <summary>
        /// Returns the bare base64 signature, or that signature wrapped in encrypted XML when
        /// useXmlActivationCode is true. internalUsers and externalUsers are written only for the
        /// feedback pulse products.
        /// </summary>
        public static string GenerateActivationCode(IUrl privateFile, string licenseKey, string emailAddress, string machineID, string productCode, int majorVersion, int minorVersion, DateTime? maintenanceExpiration, DateTime? expireDate, int internalUsers, int externalUsers, StringList featureNames, bool useXmlActivationCode, int requestVersion)
        {
            XmlDocument doc = new XmlDocument();
            XmlDocumentWrapper.Load(doc, privateFile);
            string privKey = doc.DocumentElement.OuterXml;

            string activationCode = null;

            using (DSACryptoServiceProvider dsa = new DSACryptoServiceProvider())
            {
                dsa.FromXmlString(privKey); // Import the private key

                // Get the hash value of our data 
                string machineHash = GetMachineHash(licenseKey, emailAddress, machineID, productCode, majorVersion, minorVersion, maintenanceExpiration, expireDate, requestVersion);
                // The hash string becomes UTF-16 bytes; IsValidActivationCode uses the same
                // encoding, and any difference would change the SHA-1 value and break
                // verification.
                byte[] hbuf = Encoding.Unicode.GetBytes(machineHash);

                byte[] hbf = null;

                using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
                {
                    hbf = sha1.ComputeHash(hbuf);
                }

                // SignData hashes its input itself, so the signature covers the SHA-1 of the SHA-1
                // digest; VerifyData in IsValidActivationCode repeats both steps, and changing
                // either side alone makes every code fail.
                activationCode = Convert.ToBase64String(dsa.SignData(hbf)); // Sign the hash and convert it to a base64 string for export
            }

            if (useXmlActivationCode == true)
            {
                if (IsFeedbackPulseProduct(productCode) == true)
                {
                    return CreateFeedbackServerActivationCode(activationCode, licenseKey, machineID, maintenanceExpiration, expireDate, internalUsers, externalUsers, featureNames, requestVersion);
                }
                else
                {
                    //DEV NOTE: the sentinel 7.0 GA release was made as FIPS-compliant, but had a defect where
                    // non-FIPS compliant activations incorrectly granted floating licenses.  While fixing the issue,
                    // we don't want ot make any changes to 7.0 installs that are already in the field, so we need to create
                    // a specific compatibility that says to only use non-FIPS-compliant encryption for these types of
                    // activations.
                    bool isSentinel70 = productCode == "MIM" && majorVersion == 7;
                    // For example, product code "MIM" with major version 7 gets useFipsCompliant
                    // false, while "MIM" 8 or any other product gets true.
                    return CreateActivationCode(activationCode, licenseKey, machineID, maintenanceExpiration, expireDate, featureNames, !isSentinel70, requestVersion);
                }                
            }
            // Without XML wrapping the caller receives the base64 DSA signature itself.
            return activationCode;
        }

        /// <summary>
        /// Any field that differs from generation, including requestVersion, gives false, and so
        /// does a code that is not valid base64.
        /// </summary>
        public static bool IsValidActivationCode(IUrl publicFile, string activationCode, string licenseKey, string emailAddress, string machineID, string productCode, int majorVersion, int minorVersion, DateTime? maintenanceExpiration, DateTime? expireDate, int requestVersion)
        {
            XmlDocument doc = new XmlDocument();
            XmlDocumentWrapper.Load(doc, publicFile);
            string pubKey = doc.DocumentElement.OuterXml;

            string machineHash = GetMachineHash(licenseKey, emailAddress, machineID, productCode, majorVersion, minorVersion, maintenanceExpiration, expireDate, requestVersion);

            byte[] hbuf = Encoding.Unicode.GetBytes(machineHash);
            byte[] hbf = null;

            using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
            {
                hbf = sha1.ComputeHash(hbuf);
            }

            using (DSACryptoServiceProvider dsa = new DSACryptoServiceProvider())
            {
                dsa.FromXmlString(pubKey);
                bool isValid = false;

                try
                {
                    byte[] signedHashValue = Convert.FromBase64String(activationCode);
                    isValid = dsa.VerifyData(hbf, signedHashValue);
                }
                catch (Exception)
                {
                    // Bad base64, or a signature that VerifyData cannot use, ends here as false
                    // instead of an exception.
                    return false;
                }

                return isValid;
            }
        }

        private static string GetMachineHash(string licenseKey, string emailAddress, string machineID, string productCode, int majorVersion, int minorVersion, DateTime? maintenanceExpiration, DateTime? expireDate, int requestVersion)
        {
            string machineForHash = machineID;
            // Enterprise floating keys use "floating" in place of the machine ID, so their hash
            // does not depend on the machine.
            if (UseLicenseKeyActivationCode(licenseKey, requestVersion) == true)
            {
                machineForHash = "floating";
            }
            DateTime? effectiveDate = null;

            if (requestVersion < 3)
            {
                effectiveDate = expireDate;
                if (effectiveDate != null)
                {
                    return string.Format("{0}-{1}{2}-{3}-{4}-{5:MM-dd-yyyy}", licenseKey, productCode, majorVersion, emailAddress, machineForHash, effectiveDate.Value);
                }
                else
                {
                    return string.Format("{0}-{1}{2}-{3}-{4}", licenseKey, productCode, majorVersion, emailAddress, machineForHash);
                }
            }
            else
            {
                // Subscription and evaluation keys sign their expiry date, and other types with
                // maintenance sign the maintenance end date. A key GetLicenseType reads as Invalid
                // counts as having maintenance; only a trial extender signs no date.
                if (LicenseKey.IsSubscriptionKey(licenseKey) == true ||
                    LicenseKey.IsEvaluationKey(licenseKey) == true)
                {
                    effectiveDate = expireDate;
                }
                else if (LicenseKey.DoesKeyTypeHaveMaintenance(licenseKey) == true)
                {
                    effectiveDate = maintenanceExpiration;
                }
                if (effectiveDate != null)
                {
                    return string.Format("{0}-{1}-{2}.{3}-{4}-{5}-{6:MM-dd-yyyy}", licenseKey, productCode, majorVersion, minorVersion, emailAddress, machineForHash, effectiveDate.Value);
                }
                else
                {
                    return string.Format("{0}-{1}-{2}.{3}-{4}-{5}", licenseKey, productCode, majorVersion, minorVersion, emailAddress, machineForHash);
                }
            }
        }

        /// <summary>
        /// Like CreateActivationCode, but also records the internal and external user counts, and
        /// always uses StringCipher with the same pass phrase rules.
        /// </summary>
        private static string CreateFeedbackServerActivationCode(string activationCode, string licenseKey, string machineID, DateTime? maintenanceExpiration, DateTime? expireOn, int internalUsers, int externalUsers, StringList features, int requestVersion)
        {
            XmlDocument doc = new XmlDocument();
            doc.InnerXml = "<ActivationCode />";
            doc.DocumentElement.SetAttributeString("code", activationCode, true, null);
            doc.DocumentElement.SetAttribute("internal", internalUsers);
            doc.DocumentElement.SetAttribute("external", externalUsers);

            if (maintenanceExpiration != null)
            {
                // Date drops the time of day, and ToBinary stores the value as a 64-bit number
                // that keeps the DateTime kind; GetExpireDateFromXml reads it back with
                // DateTime.FromBinary.
                doc.DocumentElement.SetAttribute(MaintenanceProperty, maintenanceExpiration.Value.Date.ToBinary());
            }

            if (expireOn != null)
            {
                doc.DocumentElement.SetAttribute(SubProperty, expireOn.Value.Date.ToBinary());
            }

            // The features attribute is written only when at least one feature name exists, so a
            // missing attribute means no features.
            if (features != null && features.Count > 0)
            {
                XmlNodeWrapper.SetAttribute(doc.DocumentElement, "features", features.ToString());
            }

            // Enterprise floating keys encrypt with the key alone, matching their "floating" hash;
            // other keys use "key-machineID", so their XML only decrypts when given the same
            // machine ID.
            if (ActivationCode.UseLicenseKeyActivationCode(licenseKey, requestVersion) == true)
            {
                return StringCipher.Encrypt(doc.OuterXml, licenseKey);
            }
            else
            {
                return StringCipher.Encrypt(doc.OuterXml, string.Format("{0}-{1}", licenseKey, machineID));
            }
        }

        /// <summary>
        /// Wraps the signature in XML without user counts. useFipsCompliant true picks StringCipher
        /// with the usual pass phrase rules, while false picks StringCipherNonFips with
        /// "key-machineID" for any key.
        /// </summary>
        private static string CreateActivationCode(string activationCode, string licenseKey, string machineID, DateTime? maintenanceExpiration, DateTime? expireOn, StringList features, bool useFipsCompliant, int requestVersion)
        {
            XmlDocument doc = new XmlDocument();
            doc.InnerXml = "<ActivationCode />";
            doc.DocumentElement.SetAttributeString("code", activationCode, true, null);

            if (maintenanceExpiration != null)
            {
                doc.DocumentElement.SetAttribute(MaintenanceProperty, maintenanceExpiration.Value.Date.ToBinary());
            }

            if (expireOn != null)
            {
                doc.DocumentElement.SetAttribute("expires", expireOn.Value.Date.ToBinary());
            }

            if (features != null && features.Count > 0)
            {
                XmlNodeWrapper.SetAttribute(doc.DocumentElement, "features", features.ToString());
            }

            if (useFipsCompliant == true)
            {
                if (ActivationCode.UseLicenseKeyActivationCode(licenseKey, requestVersion) == true)
                {
                    return StringCipher.Encrypt(doc.OuterXml, licenseKey);
                }
                else
                {
                    return StringCipher.Encrypt(doc.OuterXml, string.Format("{0}-{1}", licenseKey, machineID));
                }
            }
            else
            {
                return StringCipherNonFips.Encrypt(doc.OuterXml, string.Format("{0}-{1}", licenseKey, machineID));
            }
        }

        /// <summary>
        /// Decrypts an XML activation code and returns its code attribute, the base64 signature
        /// that IsValidActivationCode expects. Null or empty input, a failed decrypt or a parse
        /// failure all give null, and an empty string is passed as the attribute default.
        /// </summary>
        public static string GetActivationCodeFromXml(string activationCodeXml, string licenseKey, string machineID)
        {
            //DEV NOTE: this may get called due to a license manager event handler on boot, even without having a license key set
            if (string.IsNullOrEmpty(activationCodeXml) == true)
            {
                return null;
            }
            string xml = null;
            XmlDocument doc = new XmlDocument();

            try
            {
                if (ActivationCode.UseLicenseKeyActivationCode(licenseKey, CurrentActivationRequestVersion) == true)
                {
                    xml = StringCipher.Decrypt(activationCodeXml, licenseKey);
                }
                else
                {
                    xml = StringCipher.Decrypt(activationCodeXml, string.Format("{0}-{1}", licenseKey, machineID));
                }
                // A wrong key can pass the padding check and give text that is no XML, so the
                // parse is covered by the same catch.
                doc.InnerXml = xml;
            }
            catch
            {
                return null;
            }

            string code = doc.DocumentElement.GetAttributeString("code", "", true, null);

            return code;
        }

        /// <summary>
        /// Decrypts in the same way as GetActivationCodeFromXml, then reads the attribute named by
        /// property and turns its number back into a DateTime. Empty input, a failed decrypt or
        /// parse, a missing attribute, or text that is not a 64-bit integer each give null.
        /// </summary>
        public static DateTime? GetExpireDateFromXml(string activationCodeXml, string licenseKey, string machineID, string property)
        {
            if (string.IsNullOrEmpty(activationCodeXml) == true)
            {
                return null;
            }
            string xml = null;
            XmlDocument doc = new XmlDocument();

            try
            {
                if (ActivationCode.UseLicenseKeyActivationCode(licenseKey, ActivationCode.CurrentActivationRequestVersion) == true)
                {
                    xml = StringCipher.Decrypt(activationCodeXml, licenseKey);
                }
                else
                {
                    xml = StringCipher.Decrypt(activationCodeXml, string.Format("{0}-{1}", licenseKey, machineID));
                }            
                doc.InnerXml = xml;
            }
            catch
            {
                return null;
            }

            string binaryDate = doc.DocumentElement.GetAttributeString(property, string.Empty, true, null);

            if (string.IsNullOrEmpty(binaryDate) == true)
            {
                return null;
            }

            long bDate = -1;
            if (Int64.TryParse(binaryDate, out bDate) == false)
            {
                return null;
            }

            // FromBinary restores the value and kind written by ToBinary in the create methods;
            // the time of day is midnight because only the Date part was stored.
            DateTime date = DateTime.FromBinary(bDate);

            return date;
        }

        /// <summary>
        /// True only for a non-empty code equal to one of the four pulse brand codes from Branding;
        /// these products get the XML that carries user counts.
        /// </summary>
        public static bool IsFeedbackPulseProduct(string productCode)
        {
            if (string.IsNullOrEmpty(productCode) == true)
            {
                return false;
            }
            return productCode == Branding.GetProductCodeForBrand(Brand.PulseClient) || productCode == Branding.GetProductCodeForBrand(Brand.PulseManager) || productCode == Branding.GetProductCodeForBrand(Brand.PulseServerClient) || productCode == Branding.GetProductCodeForBrand(Brand.PulseServerManager);
        }

        /// <summary>
        /// True only for a non-empty enterprise floating key, plain or subscription. This one test
        /// picks both the "floating" machine hash and the key-only pass phrase, which keeps
        /// generation and reading in step.
        /// </summary>
        public static bool UseLicenseKeyActivationCode(string licenseKey, int requestVersion)
        {
            return (string.IsNullOrEmpty(licenseKey) == false && LicenseKey.IsEnterpriseFloating(licenseKey));
        }
    }
}
