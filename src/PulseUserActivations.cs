/*
 * Defines the data exchanged with the activation service: a holder for last-known pulse user
 * counts, one request class per operation, a session response with ping defaults, and the status
 * enums the operations report. Most classes only carry data. The one piece of logic is
 * RequestVersion, which falls back to ActivationCode.CurrentActivationRequestVersion until a
 * caller assigns it. SessionResponse's parameterless constructor fills in default ping settings
 * and a session ID of -1, and leaves Code at None.
 */
using System;
using System.Linq;

namespace TELTATRO.ActivationCommonKit
{
    /*
	 * Pulse User Activations Class
	 * 
	 * This is used to manage the number of user activations reported by pulse clients.
	 * Forge reports the internal domain and external user counts depending on whether the
	 * preferences are set to see if the user is in the company's internal domains.
	 * 
	 *  NOTE: Do not report negative numbers , there is no way to removing a user on prem.
     *  Telemetry reports and forge just re-report you the same number since we can't trust
     *  everyone does a remote systems logoff/shut down.
	 * 
	 */
    /// <summary>
    /// This class holds how many pulse users are in a particular product. 
    /// We always report the last known state of the number of external and internal users.
    /// </summary>
    public class PulseUserActivations
    {
        /// <summary>
        /// Both counts start at zero and the setters accept any int, so the rule against negative
        /// numbers in the class note is not enforced here; callers have to keep it.
        /// </summary>
        private int mExternalUsersCount = 0;
        public int ExternalUsersCount { get => mExternalUsersCount; set => mExternalUsersCount = value; }

        private int mInternalUsersCount = 0;
        public int InternalUsersCount { get => mInternalUsersCount; set => mInternalUsersCount = value; }

        /// <summary>
        /// Leaves both counts at zero.
        /// </summary>
        public PulseUserActivations()
        {

        }
        /// <summary>
        /// Argument order is external first, then internal. Both are int, so swapping them at a
        /// call site compiles and silently swaps the counts.
        /// </summary>
        public PulseUserActivations(int externalUsers, int internalUsers)
        {
            mExternalUsersCount = externalUsers;
            mInternalUsersCount = internalUsers;
        }
    }

    /*
     * Request classes
     */
    public class ActivateProductRequest
    {
        public string LicenseKey { get; set; }
        public string ProductCode { get; set; }
        public string MachineID { get; set; }
        public string MachineName { get; set; }
        public string MachineDomain { get; set; }
        public string EmailAddress { get; set; }
        public string UserFirstName { get; set; }
        public string UserLastName { get; set; }
        public string IpAddress { get; set; }
        public bool ValidateActivation { get; set; }
        public UpdateVersion Version { get; set; }
        
        /// <summary>
        /// Nullable backing field lets the getter tell "never assigned" apart from any explicit
        /// value, including 0.
        /// </summary>
        private int? mRequestVersion = null;
        public int RequestVersion { 
            get {
                // While unset, each get returns ActivationCode.CurrentActivationRequestVersion.
                // Once assigned, the stored value wins, even if it is 0 or lower than that
                // constant.
                if (!mRequestVersion.HasValue) return ActivationCode.CurrentActivationRequestVersion;
                return mRequestVersion.Value;
            } 
            set {
                // The setter takes a non-nullable int, so once a value is stored this property
                // cannot return to the default fallback.
                mRequestVersion = value; 
            }
        }
    }
    /// <summary>
    /// Pulse counts here are nullable, so a request can leave them out entirely, which differs from
    /// sending 0 users.
    /// </summary>
    public class AddProductRequest
    {
        public string LicenseKey { get; set; }
        public string ProductCode { get; set; }
        public int UserQuantity { get; set; }
        public DateTime? EndTime { get; set; }
        public int? PulseExternalUsers { get; set; }
        public int? PulseInternalUsers { get; set; }
    }
    public class AddToProductRequest
    {
        public string LicenseKey { get; set; }
        public string ProductCode { get; set; }
        public int UserQuantity { get; set; }
        /// <summary>
        /// Of the two add requests, only this one carries AllowedActivations; otherwise its fields
        /// match AddProductRequest.
        /// </summary>
        public int AllowedActivations { get; set; }
        public DateTime? EndTime { get; set; }
        public int? PulseExternalUsers { get; set; }
        public int? PulseInternalUsers { get; set; }
    }
    public class CanProductActivateRequest
    {
        public string LicenseKey { get; set; }
        public string ProductCode { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
    }
    public class CreateSessionRequest
    {
        public string LicenseKey { get; set; }
        public string ProductCode { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public string MachineID { get; set; }
    }

    public class EntitlementFeatureRequest
    {
        public string LicenseKey { get; set; }
        public string ProductCode { get; set; }
        public string FeatureName { get; set; }
    }
    /// <summary>
    /// Unlike most requests, this one has no LicenseKey, since it describes the key to be produced.
    /// Its pulse counts follow the same null-means-absent convention as the add requests.
    /// </summary>
    public class GenerateLicenseRequest
    {
        public string ProductCode { get; set; }
        public int UserQuantity { get; set; }
        /// <summary>
        /// If the caller never sets this, it stays at LicenseType.Invalid (0), the enum default.
        /// </summary>
        public LicenseType LicenseType { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? MaintenanceExpiration { get; set; }
        public int? PulseExternalUsers { get; set; }
        public int? PulseInternalUsers { get; set; }
    }
    public class GetLicenseKeyDataRequest
    {
        public string LicenseKey { get; set; }
    }
    public class SetActivationStatusRequest
    {
        /// <summary>
        /// Identifies the activation by ID only; no target status field is carried.
        /// </summary>
        public int ActivationID { get; set; }
    }
    public class RegisterUserRequest
    {
        public string LicenseKey { get; set; }
        public string ProductCode { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleInitial { get; set; }
        public string EmailAddress { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string Company { get; set; }
        public string PhoneNumber { get; set; }
    }
    /// <summary>
    /// Identifies the session by ID alone, whereas ReleaseSessionRequest also carries key, product,
    /// version and machine.
    /// </summary>
    public class ReleaseSessionByIDRequest
    {
        public int SessionID { get; set; }
    }
    public class ReleaseSessionRequest
    {
        public string LicenseKey { get; set; }
        public string ProductCode { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public string MachineID { get; set; }
        public int SessionID { get; set; }
    }
    /// <summary>
    /// Same fields as ReleaseSessionRequest and ValidateActiveSessionRequest, so the three can be
    /// filled from the same session state.
    /// </summary>
    public class SessionPingRequest
    {
        public string LicenseKey { get; set; }
        public string ProductCode { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public string MachineID { get; set; }
        public int SessionID { get; set; }
    }
    public class ReleaseActivationRequest
    {
        public string LicenseKey { get; set; }
        public string ProductCode { get; set; }
        public string MachineID { get; set; }
        public string MachineDomain { get; set; }
    }
    /// <summary>
    /// Inherits LicenseKey, ProductCode, MachineID and MachineDomain from ReleaseActivationRequest
    /// and adds the major and minor version.
    /// </summary>
    public class ReleaseProductActivationRequest : ReleaseActivationRequest
    {
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
    }
    public class SetEntitlementActiveStatusRequest
    {
        public string LicenseKey { get; set; }
        public int EntitlementID { get; set; }
    }
    public class SetLicenseKeyState
    {
        public string LicenseKey { get; set; }
    }
    public class UpdateMaintenanceExpirationRequest
    {
        public string LicenseKey { get; set; }
        /// <summary>
        /// Nullable, so the request can carry no expiration date at all.
        /// </summary>
        public DateTime? MaintenanceExpiration { get; set; }
    }
    public class UpdateProductRequest
    {
        public string LicenseKey { get; set; }
        public string ProductCode { get; set; }
        /// <summary>
        /// Channel and architecture are plain strings, not the UpdateChannelTypes and
        /// UpdateArchitectureType enums. UpdateProductResponseCode has UnknownUpdateChannel and
        /// UnknownUpdateArchitecture for text that matches neither.
        /// </summary>
        public string UpdateChannel { get; set; }
        public string UpdateArchitecture { get; set; }
        public UpdateVersion ProductVersion { get; set; }
    }
    /// <summary>
    /// Same shape as UpdateProductRequest minus LicenseKey.
    /// </summary>
    public class UpdateProductOffMaintenanceRequest
    {
        public string ProductCode { get; set; }
        public string UpdateChannel { get; set; }
        public string UpdateArchitecture { get; set; }
        public UpdateVersion ProductVersion { get; set; }
    }
    public class ValidateActiveSessionRequest
    {
        public string LicenseKey { get; set; }
        public string ProductCode { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public string MachineID { get; set; }
        public int SessionID { get; set; }
    }
    public class ValidateFeedbackServiceKeyRequest
    {
        public string LicenseKey { get; set; }
    }

    /*
     * Response classes
     */
    public class UpdateProductResponse
    {
        /// <summary>
        /// Stays at UpdateProductResponseCode.None, the enum default, until assigned.
        /// </summary>
        public UpdateProductResponseCode ResponseCode { get; set; }
        public string Name { get; set; }
        public string DownloadPath { get; set; }
        public string Description { get; set; }
        public UpdateVersion Version { get; set; }
    }
    public class SessionResponse
    {
        /// <summary>
        /// Per its note this is five minutes, which holds if the unit is milliseconds: 300000 /
        /// 1000 / 60 = 5. It is static readonly, so only the parameterless constructor picks it up.
        /// </summary>
        public static readonly int smDefaultPingRate = 300000; //set for 5 minutes
        /// <summary>
        /// Default copied into PingTimeouts by the parameterless constructor; the other constructor
        /// ignores it.
        /// </summary>
        public static readonly int smDefaultTimeouts = 5;

        private SessionRequestCode mCode;
        public SessionRequestCode Code { get => mCode; set => mCode = value; }

        private int mPingRate;
        public int PingRate { get => mPingRate; set => mPingRate = value; }

        private int mPingTimeouts;
        public int PingTimeouts { get => mPingTimeouts; set => mPingTimeouts = value; }

        private int mSessionID;
        public int SessionID { get => mSessionID; set => mSessionID = value; }

        /// <summary>
        /// Applies the static ping defaults and sets SessionID to -1. Code is not assigned, so it
        /// stays at SessionRequestCode.None (0).
        /// </summary>
        public SessionResponse()
        {
            mPingRate = smDefaultPingRate;
            mPingTimeouts = smDefaultTimeouts;
            mSessionID = -1;
        }
        /// <summary>
        /// Takes the session ID first and the code last, and stores every argument as given without
        /// range checks. A ping rate of 0 or a negative ID is accepted.
        /// </summary>
        public SessionResponse(int sessionID, int pingRate, int pingTimeouts, SessionRequestCode code)
        {
            mPingRate = pingRate;
            mPingTimeouts = pingTimeouts;
            mCode = code;
            mSessionID = sessionID;
        }
    }

    //activation enums
    public enum ActivationStatusCode
    {
        /// <summary>
        /// Members have implicit values counting up from 0, so None is the default. Inserting or
        /// reordering members shifts the numbers of every later member, which matters wherever
        /// these codes are stored or sent as integers.
        /// </summary>
        None,
        Ok,
        InvalidLicenseKey,
        InvalidLicenseKeyForProduct,
        LicenseKeyExpired,
        LicenseKeyDisabled,
        OutofActivationsForProduct,
        OutOfActivationsForProductOnDomain,
        UnableToConnectToActivationServer,
        ActivationDisabled,
        NonActivatedMachine,
        UnableToReadDatabase,
        InvalidProduct,
        EvaluationKeyExpired,
        ExtendTrialKeyOk,
        ExtendTrialKeyFailed,
        ExtendTrialKeyFailedUsed,
        ExtendTrialKeyExpired,
        InvalidActivationCode,
        NoActiveInternetFloatingKey,
        SystemClockChanged,
        SessionRequestError,
        NoMachineID,
        InvalidProductVersion,
        UnableToCreateActivationCode,
        ProductNotAvailableOffMaintenance,
        ProductNotAvailableNoMaintenance,
        ProductNotAvailableOffEvaluation,
        ProductNotAvailableOffSubscription
    }

    public enum CanProductActivateResponseTypes
    {
        /// <summary>
        /// None is 0 and the default. Numbering is implicit, so later members move if one is
        /// inserted above them.
        /// </summary>
        None,
        OK,
        ProductNotAvailableOffMaintenance,
        LicenseKeyDisabled,
        InvalidLicenseKey,
        InvalidProduct,
        InvalidProductVersion,
        InvalidEntitlement,
        ProductNotAvailableOffEvaluation
    }

    public enum LicenseType
    {
        /// <summary>
        /// Values are numbered explicitly, so reordering members keeps their stored numbers.
        /// Invalid (0) is what an unset field holds.
        /// </summary>
        Invalid = 0,                    //no license type set
        Perpetual = 1,                  // licenses for purchased release
        Subscription = 2,               // yearly subscription
        Floating = 3,                   // Licensing Expiration Disabled
        FloatingSubscription = 4,       // Yearly Subscription, Licensing Expiration from Yearly Renewals
        Evaluation = 5,                 // 30 Day Evaluation Key
        TrialExtender = 6,              // 30 Day extension, is already adjust to remaining days
        EnterpriseFloating = 7,         // unlimited users floating, forced version lock
        EnterpriseFloatingSubscription = 8, // unlimited users floating subscription, forced version lock
    }

    public enum SessionRequestCode
    {
        /// <summary>
        /// None (0) is the default, and it is what a SessionResponse built without arguments
        /// reports.
        /// </summary>
        None,
        SessionCreated,
        InvalidLicenseKey,
        LicenseKeyDisabled,
        InvalidProductRequest,
        MachineNotActivated,
        NoSessionsAvailable
    }

    public enum UpdateArchitectureType
    {
        /// <summary>
        /// Implicit numbering makes x32 equal 0, and therefore the default.
        /// </summary>
        x32,
        x64
    }

    public enum UpdateChannelTypes
    {
        /// <summary>
        /// Live is 0, so an unset UpdateChannelTypes value reads as Live.
        /// </summary>
        Live,
        Nightly,
        Beta
    }


    public enum UpdateProductResponseCode
    {
        /// <summary>
        /// None (0) is the default. The members after it keep their numbers only as long as the
        /// order is unchanged.
        /// </summary>
        None,
        OK,
        LicenseKeyInvalid,
        LicenseKeyNotFound,
        LicenseKeyDisabled,
        LicenseKeyOffMaintenance,
        UnknownUpdateChannel,
        UnknownProduct,
        UnknownProductVersion,
        UnknownProductFullVersion,
        UnknownUpdateArchitecture,
        ProductNotAvailableToLicense,
        InvalidRequest
    }
}
