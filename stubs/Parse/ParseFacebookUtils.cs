// Stand-in for the Parse SDK (the game's server): signing in to the in-memory server with a Facebook user.
using System;
using System.Threading.Tasks;

namespace Parse
{
	public static class ParseFacebookUtils
	{
		// Finds the server user linked to this Facebook id, or makes one, and opens a session for it.
		public static Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime expiration)
		{
			if(string.IsNullOrEmpty(userId))
			{
				return Task.FromException<ParseUser>(new ParseException(ParseException.ErrorCode.LinkedIdMissing, "Facebook user id is missing."));
			}
			if(string.IsNullOrEmpty(accessToken))
			{
				return Task.FromException<ParseUser>(new ParseException(ParseException.ErrorCode.InvalidLinkedSession, "Facebook access token is missing."));
			}
			var user = ParseServer.LogInFacebook(userId, accessToken, expiration);
			ParseUser.CurrentUser = user;
			return Task.FromResult(user);
		}
	}
}
