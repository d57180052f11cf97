// Stand-in for the Parse SDK (the game's server): the error a failed server call carries.
using System;

namespace Parse
{
	public class ParseException : Exception
	{
		// The server's error numbers (the ones this stand-in answers with and the game reads).
		public enum ErrorCode
		{
			OtherCause = -1,
			ObjectNotFound = 101,
			ScriptFailed = 141,
			LinkedIdMissing = 250,
			InvalidSessionToken = 209,
			InvalidLinkedSession = 251,
		}

		public ErrorCode Code { get; private set; }

		internal ParseException(ErrorCode code, string message, Exception cause = null) : base(message, cause)
		{
			Code = code;
		}
	}
}
