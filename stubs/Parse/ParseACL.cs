// Stand-in for the Parse SDK (the game's server): who may read and write an object (the in-memory server enforces it).
using System.Collections.Generic;

namespace Parse
{
	public class ParseACL
	{
		readonly HashSet<string> readers_ = new HashSet<string>();
		readonly HashSet<string> writers_ = new HashSet<string>();

		public ParseACL()
		{
		}

		// Read and write for the owner only (the SDK needs a saved user here, as the real one does).
		public ParseACL(ParseUser owner)
		{
			SetReadAccess(owner, true);
			SetWriteAccess(owner, true);
		}

		public bool PublicReadAccess { get; set; }
		public bool PublicWriteAccess { get; set; }

		public void SetReadAccess(ParseUser user, bool allowed)
		{
			Set(readers_, user.ObjectId, allowed);
		}

		public void SetWriteAccess(ParseUser user, bool allowed)
		{
			Set(writers_, user.ObjectId, allowed);
		}

		static void Set(HashSet<string> set, string user_id, bool allowed)
		{
			if(allowed)
			{
				set.Add(user_id);
			}
			else
			{
				set.Remove(user_id);
			}
		}

		internal bool CanRead(string user_id)
		{
			return PublicReadAccess || (user_id != null && readers_.Contains(user_id));
		}

		internal bool CanWrite(string user_id)
		{
			return PublicWriteAccess || (user_id != null && writers_.Contains(user_id));
		}

		internal ParseACL Copy()
		{
			var acl = new ParseACL();
			acl.PublicReadAccess = PublicReadAccess;
			acl.PublicWriteAccess = PublicWriteAccess;
			acl.readers_.UnionWith(readers_);
			acl.writers_.UnionWith(writers_);
			return acl;
		}
	}
}
