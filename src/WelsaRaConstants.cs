/// <summary>
/// Groups the numeric codes exchanged with the native login and payment layer: provider numbers,
/// session states, error codes and login-step error codes. It also holds the game's own Provider
/// enum and GetProvider, which turns a native provider number into a Provider.
/// </summary>
public static class WelsaRaConstants
{
	#region enum WelsaRaLoginProvider
	/// <summary>
	/// These are the numbers the native side reports. They differ from Provider and must go through
	/// GetProvider.
	/// </summary>
	public enum NativeProvider
	{
		PLATFORM_UNKNOWN = 0,
		PLATFORM_CALSARIA = 1,
		PLATFORM_WELSARA = 2,
		PLATFORM_FACEBOOK = 3,
		PLATFORM_GUEST = 4,
	};
	#endregion

	#region enum WelsaRaLoginSession
	public enum LoginSession
	{
		CREATED = 1,
		OPENING = 2,
		TOKEN_AVAILABLE = 3,
		CLOSED = 4,
		CLOSED_WITH_ERROR = 5,
		INSPECTION_WITH_ERROR = 6,
		CLOSED_WITH_BIND_FAIL = 7,
	}
	#endregion

	#region enum WelsaRaErrorCode
	/// <summary>
	/// Every value is explicit, so declaration order does not matter. Login and session codes sit
	/// in the 2000s and payment codes in the 7000s; ACCESS_TOKEN_INVALID_GRANT, though declared
	/// last, is 2017.
	/// </summary>
	public enum ErrorCode
	{
		SUCCESS = 0,
			APP_NOT_INSTALLED = 2000,
			UNSUPPORTED_API = 2001,
			USER_CANCELLED = 2002,
			USER_DENIED_REQUEST = 2003,
			LOGIN_FAILED = 2004,
			REFRESH_TOKEN_SUCCESS = 2005,
			REFRESH_TOKEN_FAILED = 2006,
			ACCESS_TOKEN_EXPIRED = 2007,
			NETWORK_EXCEPTION = 2008,
			ACCESS_TOKEN_EXCHANGE_FAILED = 2009,
			NETWORK_CONNECTION_EXCEPTION = 2010,
			CANNOT_GET_RESULT = 2011,
			ERROR_IN_PARAMS = 2012,
			CANNOT_START_ACTIVITY = 2013,
			REQUEST_ID_MISMATCH = 2014,
			ACCESS_TOKEN_INSPECTION_FAILED = 2015,
			SESSION_NOT_INITIALIZED = 2016,
			BATCH_SIZE_EXCEEDED = 2102,
			BIND_FAILED = 2201,
			GUEST_ACCOUNT_INVALID = 2202,
			ERROR = 2999,
			
			PAYMENT_NO_ERROR = 7000,
			PAYMENT_CANNOT_START_ACTIVITY = 7001,
			PAYMENT_REQUEST_ID_MISMATCH = 7002,
			PAYMENT_USER_CANCELLED = 7003,
			PAYMENT_INVALID_SERVER_RESPONSE = 7004,
			PAYMENT_NETWORK_CONNECTION_EXCEPTION = 7005,
			PAYMENT_BUNDLE_RESULT_INVALID = 7006,
			PAYMENT_ERROR_IN_PARAMS = 7007,
			PAYMENT_ERROR_IN_SCOPE = 7008,
			PAYMENT_ERROR_IN_TOKEN = 7009,
			PAYMENT_GENERAL_ERROR = 7999,
			
			UNKNOWN_ERROR = -1,
			ACCESS_TOKEN_INVALID_GRANT = 2017,
	}
	#endregion

	#region enum LoginErrorCode
	/// <summary>
	/// These values are negative, and none of them equals an ErrorCode value.
	/// </summary>
	public enum LoginErrorCode
	{
		WELSARA_LOGIN = -1001,
		WELSARA_FACEBOOK_LOGIN = -1002,
		GUEST_LOGIN = -1003,
		GET_USER_INFO = -1004,
		GET_USER_FRIEND_IDS = -1005,
		GET_USER_FRIEND_INFOES = -1006,
		GET_USER_APPFRIEND_IDS = -1007,
	};
	#endregion

	#region enum Provider
	/// <summary>
	/// Facebook is 1 here but 3 in NativeProvider, so casting one enum to the other gives the wrong
	/// provider.
	/// </summary>
	public enum Provider
	{
		WelsaRa = 0,
		Facebook = 1,
		Guest = 2,	
	};
	#endregion

	#region GetProvider
	/// <summary>
	/// Maps a native provider number to the game-side Provider. Only WelsaRa, Facebook and Guest
	/// have matches; any other value, including PLATFORM_UNKNOWN and PLATFORM_CALSARIA, falls through
	/// to Guest.
	/// </summary>
	public static Provider GetProvider(int provider)
	{
		// For example, GetProvider(3) returns Facebook and GetProvider(0) returns Guest.
		switch (provider)
		{
		case (int) NativeProvider.PLATFORM_WELSARA: 
			return Provider.WelsaRa;
		case (int) NativeProvider.PLATFORM_FACEBOOK: 
			return Provider.Facebook;
		case (int) NativeProvider.PLATFORM_GUEST: 
			return Provider.Guest;
		}
		return Provider.Guest;
	}
	#endregion
}
