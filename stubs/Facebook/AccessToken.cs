// Stand-in for the Facebook SDK (Facebook.Unity, sign-in): the access token of the signed-in local user.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public class AccessToken
	{
		internal AccessToken(string token_string, string user_id, DateTime expiration_time, IEnumerable<string> permissions)
		{
			TokenString = token_string;
			UserId = user_id;
			ExpirationTime = expiration_time;
			Permissions = new List<string>(permissions);
		}

		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public DateTime ExpirationTime { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
	}
}
