// Stand-in for the Parse SDK (the game's server): the signed-in user of the in-memory server.
using System.Threading.Tasks;

namespace Parse
{
	public class ParseUser : ParseObject
	{
		static ParseUser current_;

		internal ParseUser() : base("_User")
		{
		}

		internal string SessionToken { get; set; }

		public static ParseUser CurrentUser
		{
			get { return current_; }
			internal set { current_ = value; }
		}

		// Ends the session on the server and forgets the user.
		public static Task LogOutAsync()
		{
			var user = current_;
			current_ = null;
			if(user != null)
			{
				ParseServer.EndSession(user.SessionToken);
			}
			return Task.CompletedTask;
		}
	}
}
