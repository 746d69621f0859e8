/*
 * A bindable set of fields describing a licensing error, the user who met it, and its
 * ActivationStatusCode. Every setter stores a new value and calls OnPropertyChanged from
 * PropertyChangedBase with the property's name. Both steps are skipped when the value is
 * unchanged, so listeners get one notice per actual change.
 */
using TELTATRO.CoreKit;

namespace TELTATRO.ActivationCommonKit
{
    public class LicenseErrorModel : PropertyChangedBase
    {
        private string mFirstName;
        private string mLastName;
        private string mEmailAddress;
        private string mCompany;
        private string mAdditionalDetails;
        private string mDetails;
        private string mProductTitle;
        /// <summary>
        /// Status code behind the error; the Code setter compares it by enum value.
        /// </summary>
        private ActivationStatusCode mCode;

        public string FirstName
        {
            get
            {
                return mFirstName;
            }
            set
            {
                // String comparison is by value, so assigning an equal string, or null over null,
                // raises no notice.
                if (mFirstName != value)
                {
                    mFirstName = value;
                    // Each setter passes a literal name that must match its property exactly, or
                    // listeners watching that property will miss the change.
                    OnPropertyChanged("FirstName");
                }
            }
        }

        public string LastName
        {
            get
            {
                return mLastName;
            }
            set
            {
                if (mLastName != value)
                {
                    mLastName = value;
                    OnPropertyChanged("LastName");
                }
            }
        }

        public string EmailAddress
        {
            get
            {
                return mEmailAddress;
            }
            set
            {
                if (mEmailAddress != value)
                {
                    mEmailAddress = value;
                    OnPropertyChanged("EmailAddress");
                }
            }
        }

        public string Company
        {
            get
            {
                return mCompany;
            }
            set
            {
                if (mCompany != value)
                {
                    mCompany = value;
                    OnPropertyChanged("Company");
                }
            }
        }

        public string AdditionalDetails
        {
            get
            {
                return mAdditionalDetails;
            }
            set
            {
                if (mAdditionalDetails != value)
                {
                    mAdditionalDetails = value;
                    OnPropertyChanged("AdditionalDetails");
                }
            }
        }

        public string Details
        {
            get
            {
                return mDetails;
            }
            set
            {
                if (mDetails != value)
                {
                    mDetails = value;
                    OnPropertyChanged("Details");
                }
            }
        }

        public string ProductTitle
        {
            get
            {
                return mProductTitle;
            }
            set
            {
                if (mProductTitle != value)
                {
                    mProductTitle = value;
                    OnPropertyChanged("ProductTitle");
                }
            }
        }

        public ActivationStatusCode Code
        {
            get
            {
                return mCode;
            }
            set
            {
                // Enum values compare by number, so assigning the same status again raises
                // nothing.
                if (mCode != value)
                {
                    mCode = value;
                    OnPropertyChanged("Code");
                }
            }
        }

        /// <summary>
        /// Leaves every string null and Code at its enum default of zero until set.
        /// </summary>
        public LicenseErrorModel()
        {
        }
    }
}
