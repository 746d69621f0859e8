/*
 * Holds one activation reply: a status code, the activation code string, and optional expiry,
 * maintenance, warning and evaluation-check values. ActivationClient fills it from JSON through
 * Json.NET, which can use the public parameterless constructor and the setters, so with default
 * settings the property names are what the JSON is matched against.
 */
using System;

namespace TELTATRO.ActivationCommonKit
{
    public class AppActivation
    {
        private ActivationStatusCode mStatus;
        private string mActivationCode;
        private DateTime? mExpireDate;
        private DateTime? mMaintenanceExpireDate;
        private int? mWarnSubscriptionDaysLeft;
        private int? mEvaluationOnlineActivationChecks;

        public ActivationStatusCode Status
        {
            get
            {
                return mStatus;
            }
            set
            {
                mStatus = value;
            }
        }

        public string ActivationCode
        {
            get
            {
                return mActivationCode;
            }
            set
            {
                mActivationCode = value;
            }
        }

        public DateTime? MaintenanceExpireDate
        {
            get
            {
                return mMaintenanceExpireDate;
            }
            set
            {
                mMaintenanceExpireDate = value;
            }
        }

        /// <summary>
        /// Backs mExpireDate, but the property is named ExpiredDate, so that is the name JSON must
        /// use to fill it.
        /// </summary>
        public DateTime? ExpiredDate
        {
            get
            {
                return mExpireDate;
            }
            set
            {
                mExpireDate = value;
            }
        }

        public int? WarnSubscriptionDaysLeft
        {
            get
            {
                return mWarnSubscriptionDaysLeft;
            }

            set
            {
                mWarnSubscriptionDaysLeft = value;
            }
        }

        public int? EvaluationOnlineActivationChecks
        {
            get
            {
                return mEvaluationOnlineActivationChecks;
            }

            set
            {
                mEvaluationOnlineActivationChecks = value;
            }
        }

        public AppActivation()
        {
        }

        /// <summary>
        /// Short form that leaves the subscription warning and evaluation-check counts null.
        /// </summary>
        public AppActivation(string activationCode, ActivationStatusCode status, DateTime? maintenanceExpireTime, DateTime? expireDate) : this(activationCode, status, maintenanceExpireTime, expireDate, null, null)
        {
        }

        /// <summary>
        /// Arguments are stored as given; a null date or count means that value is absent.
        /// </summary>
        public AppActivation(string activationCode, ActivationStatusCode status, DateTime? maintenanceExpireTime, DateTime? expireDate, int? warnSubscriptionDaysLeft, int? evaluationOnlineActivationChecks)
        {
            mActivationCode = activationCode;
            mStatus = status;
            mExpireDate = expireDate;
            mMaintenanceExpireDate = maintenanceExpireTime;
            mWarnSubscriptionDaysLeft = warnSubscriptionDaysLeft;
            mEvaluationOnlineActivationChecks = evaluationOnlineActivationChecks;
        }
    }
}
