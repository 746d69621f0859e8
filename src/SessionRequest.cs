/*
 * Holds the settings of a session request (a code, a ping rate, a ping timeout count and a session
 * ID), with one constructor that fills in defaults and one that takes every value.
 */
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.ActivationCommonKit
{
	public class SessionRequest
	{
		private SessionRequestCode mCode;
		private int mPingRate;
		private int mPingTimeouts;
		private int mSessionID;
		
		/// <summary>
		/// (60*1000)*5 evaluates to 300000; the default constructor copies this and
		/// smDefaultTimeouts into each new instance.
		/// </summary>
		public static readonly int smDefaultPingRate = (60*1000)*5;
		public static readonly int smDefaultTimeouts = 5;

		public SessionRequestCode Code
		{
			get { return mCode; }
			set { mCode = value; }
		}

		public int PingRate
		{
			get { return mPingRate; }
			set { mPingRate = value; }
		}

		public int PingTimeouts
		{
			get { return mPingTimeouts; }
			set { mPingTimeouts = value; }
		}

		public int SessionID
		{
			get { return mSessionID; }
			set { mSessionID = value; }
		}

		public SessionRequest()
		{
			// Code is left at its enum default here, because only the four-argument constructor
			// sets it.
			mPingRate = smDefaultPingRate;
			mPingTimeouts = smDefaultTimeouts;

			mSessionID = -1;
		}

		/// <summary>
		/// Stores the values as given, with no range checks.
		/// </summary>
		public SessionRequest(int sessionID, int pingRate, int pingTimeouts, SessionRequestCode code)
		{
			mPingRate = pingRate;
			mPingTimeouts = pingTimeouts;
			mCode = code;
			mSessionID = sessionID;
		}
	}
}
