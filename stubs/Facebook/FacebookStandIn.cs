// Stand-in for the Facebook SDK (Facebook.Unity, sign-in): the local data its Graph answers come from (a stand-in type, not in the SDK; tests fill it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FacebookStandIn
	{
		public class User
		{
			public string Id;
			public string Name;
			public string PictureUrl;		// null: the blank silhouette
		}

		public class AppRequest
		{
			public string Id;			// the full id: "<request>_<recipient>"
			public string FromId;
			public string FromName;
			public string ToIds;		// comma separated
			public string Message;
			public string Title;
			public string Data;
			public DateTime CreatedTime;
		}

		public class Post
		{
			public string Id;
			public string Link;
			public string LinkName;
			public string LinkCaption;
			public string LinkDescription;
			public string Picture;
		}

		public class Purchase
		{
			public float Amount;
			public string Currency;
			public Dictionary<string, object> Parameters;
		}

		static int next_id_;

		// The local user who logs in (this machine's user unless a test sets another).
		public static User Me { get; private set; }
		// The local user's friends who play the game (empty unless a test adds some).
		public static List<User> Friends { get; private set; }
		// Requests waiting for the local user (empty unless a test adds some).
		public static List<AppRequest> Inbox { get; private set; }
		// Requests the local user sent, posts made and purchases logged.
		public static List<AppRequest> Sent { get; private set; }
		public static List<Post> Posts { get; private set; }
		public static List<Purchase> Purchases { get; private set; }
		// When set, the user closes the login dialog instead of logging in.
		public static bool CancelLogin { get; set; }

		// The first use fills the local data only: it must not undo an init or a login made before it.
		static FacebookStandIn()
		{
			Clear();
		}

		// Forgets everything a test added, logs out and drops the calls not yet answered.
		public static void Reset()
		{
			Clear();
			FB.Reset();
		}

		static void Clear()
		{
			Me = new User { Id = LocalUserId(), Name = Environment.UserName };
			Friends = new List<User>();
			Inbox = new List<AppRequest>();
			Sent = new List<AppRequest>();
			Posts = new List<Post>();
			Purchases = new List<Purchase>();
			CancelLogin = false;
		}

		public static User AddFriend(string id, string name, string picture_url = null)
		{
			var user = new User { Id = id, Name = name, PictureUrl = picture_url };
			Friends.Add(user);
			return user;
		}

		// A request from a friend to the local user; data is the request's data string (or null).
		public static AppRequest AddAppRequest(string from_id, string from_name, string data, DateTime created_time)
		{
			var request = new AppRequest
			{
				Id = NextId() + "_" + Me.Id, FromId = from_id, FromName = from_name, ToIds = Me.Id,
				Data = data, CreatedTime = created_time.ToUniversalTime(),
			};
			Inbox.Add(request);
			return request;
		}

		internal static string NextId()
		{
			return (1000000000L + (++next_id_)).ToString();
		}

		// A stable numeric id made from this machine's id.
		static string LocalUserId()
		{
			var hash = SHA256.HashData(Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier));
			return (100000000000000UL + BitConverter.ToUInt64(hash, 0) % 900000000000000UL).ToString();
		}

		// The blank picture (a PNG of the size asked for) that a user without a picture has.
		internal static string SilhouetteUrl(int width, int height)
		{
			var folder = Path.Combine(Path.GetTempPath(), "facebook-pictures");
			var path = Path.Combine(folder, "silhouette_" + width + "x" + height + ".png");
			if(!File.Exists(path))
			{
				Directory.CreateDirectory(folder);
				File.WriteAllBytes(path, new Texture2D(width, height).EncodeToPNG());
			}
			return new Uri(path).AbsoluteUri;
		}
	}
}
