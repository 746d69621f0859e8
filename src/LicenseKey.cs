/*
 * Reads the license type from a license key and checks key length. The type is the digit in the
 * fifth character, mapped onto LicenseType. Each Is... test and DoesKeyTypeHaveMaintenance comes
 * in two overloads: a string form that goes through GetLicenseType, and a LicenseType form that
 * holds the actual test.
 */
using System;
using System.Text;


namespace TELTATRO.ActivationCommonKit
{
    public static class LicenseKey
    {
        /// <summary>
        /// Length without dashes; grouping in fives adds 7 dashes to 40 characters, giving the 47
        /// that VerifyLicenseKey accepts.
        /// </summary>
        public static readonly int smLicenseKeyLength = 40;
       
        /// <summary>
        /// Null, empty or shorter-than-five keys are Invalid. Otherwise the character at index 4
        /// must be a digit naming a defined LicenseType. For example, "ABCD3..." gives
        /// (LicenseType)3 if 3 is defined, while "ABCDX..." or an undefined digit gives Invalid.
        /// Index 4 lies in the first group, so dashes do not move it.
        /// </summary>
        public static LicenseType GetLicenseType(string licenseKey)
        {
            if (string.IsNullOrEmpty(licenseKey) == true || licenseKey.Length < 5)
            {
                return LicenseType.Invalid;
            }

            char key = licenseKey[4];

            int int_key = -1;

            LicenseType type;
            if (Int32.TryParse(key.ToString(), out int_key) == true)
            {
                try
                {
                    // An integer cast to an enum never throws, so a digit with no matching
                    // LicenseType throws here and the catch gives Invalid.
                    if (Enum.IsDefined(typeof(LicenseType), int_key) == false)
                    {
                        throw new ArgumentOutOfRangeException("licenseKey");
                    }
                    type = (LicenseType)int_key;
                }
                catch
                {
                    type = LicenseType.Invalid;
                }
            }
            else
            {
                return LicenseType.Invalid;
            }
            return type;
        }
       
        /// <summary>
        /// Puts a dash before every fifth character after the first group: "ABCDEFGHIJK" becomes
        /// "ABCDE-FGHIJ-K". j always equals i, so the test depends on position alone.
        /// </summary>
        public static string InjectDividers(string data)
        {
            StringBuilder builder = new StringBuilder();

            int j = 0;
            for (int i = 0; i < data.Length; i++)
            {
                if (j % 5 == 0 && j > 0)
                {
                    builder.Append("-");
                }
                builder.Append(data[i]);
                j++;
            }
            return builder.ToString();
        }

        public static bool IsSubscriptionKey(string licenseKey)
        {
            return IsSubscriptionKey(GetLicenseType(licenseKey));
        }

        public static bool IsSubscriptionKey(LicenseType type)
        {
            switch (type)
            {
                case LicenseType.Subscription:
                case LicenseType.FloatingSubscription:
                case LicenseType.EnterpriseFloatingSubscription:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsEvaluationKey(string licenseKey)
        {
            return IsEvaluationKey(GetLicenseType(licenseKey));
        }

        public static bool IsEvaluationKey(LicenseType type)
        {
            return type == LicenseType.Evaluation;
        }

        public static bool IsFloatingKey(string licenseKey)
        {
            return IsFloatingKey(GetLicenseType(licenseKey));
        }

        /// <summary>
        /// Covers plain and enterprise floating types, each with its subscription form;
        /// IsEnterpriseFloating is the narrower test that activation codes use.
        /// </summary>
        public static bool IsFloatingKey(LicenseType type)
        {
            return type == LicenseType.Floating || type == LicenseType.FloatingSubscription || type == LicenseType.EnterpriseFloating || type == LicenseType.EnterpriseFloatingSubscription;
        }

        public static bool IsEnterpriseFloating(string licenseKey)
        {
            return IsEnterpriseFloating(GetLicenseType(licenseKey));
        }

        public static bool IsEnterpriseFloating(LicenseType type)
        {
            return type == LicenseType.EnterpriseFloating || type == LicenseType.EnterpriseFloatingSubscription;
        }

        public static bool IsTrialExtendingKey(string licenseKey)
        {
            return IsTrialExtendingKey(GetLicenseType(licenseKey));
        }

        public static bool IsTrialExtendingKey(LicenseType type)
        {
            return type == LicenseType.TrialExtender;
        }

        /// <summary>
        /// Checks length alone: a key with any dash must be exactly 47 characters and one without
        /// must be 40; the characters and dash positions are not examined.
        /// </summary>
        public static bool VerifyLicenseKey(string key)
        {
            if (string.IsNullOrEmpty(key) == true)
            {
                return false;
            }

            if (key.IndexOf('-') > -1)
            {
                if (key.Length != smLicenseKeyLength + 7)
                {
                    return false;
                }
            }
            else
            {
                if (key.Length != smLicenseKeyLength)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Every type except TrialExtender and Evaluation counts as having maintenance, Invalid
        /// included.
        /// </summary>
        public static bool DoesKeyTypeHaveMaintenance(LicenseType type)
        {
            return (type != LicenseType.TrialExtender) && (type != LicenseType.Evaluation);
        }

        public static bool DoesKeyTypeHaveMaintenance(string licenseKey)
        {
            return DoesKeyTypeHaveMaintenance(GetLicenseType(licenseKey));
        }
    }
}
