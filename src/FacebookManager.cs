using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

namespace app
{
	/// <summary>
	/// The game's calls to Facebook. Each busy flag (Initializing, IsLogining, IsApiCalling,
	/// IsPictureLoading, IsAppReqenting) holds from the call until its callback has run. Calls may
	/// overlap (a callback may start the next call), so they are counted.
	/// </summary>
	public static class FacebookManager
	{
		public delegate void LoadPictureCallback(Texture texture);

		/// <summary>
		/// Runs the picture downloads, which are coroutines.
		/// </summary>
		class PictureLoader : MonoBehaviour
		{
		}

		static int api_calling_ = 0;
		static int picture_loading_ = 0;
		static int app_requesting_ = 0;
		/// <summary>
		/// Raised by each login and logout, so a login given up by Logout ignores its late answer.
		/// </summary>
		static int login_serial_ = 0;
		static PictureLoader picture_loader_ = null;

		public static bool IsInitialized { get { return FB.IsInitialized; } }
		public static bool Initializing { get; private set; }
		public static bool IsLoggedIn { get { return FB.IsLoggedIn; } }
		public static bool IsLogining { get; private set; }
		public static bool IsLoginingCancel { get; private set; }
		// No call is pending before Facebook is initialized.
		public static bool IsApiCalling { get { return FB.IsInitialized && api_calling_ > 0; } }
		public static bool IsPictureLoading { get { return picture_loading_ > 0; } }
		public static bool IsAppReqenting { get { return FB.IsInitialized && app_requesting_ > 0; } }

		public static string UserId
		{
			get
			{
				var token = Facebook.Unity.AccessToken.CurrentAccessToken;
				return token != null ? token.UserId : null;
			}
		}

		public static string AccessToken
		{
			get
			{
				var token = Facebook.Unity.AccessToken.CurrentAccessToken;
				return token != null ? token.TokenString : null;
			}
		}

		public static void Init()
		{
			if (FB.IsInitialized)
			{
				return;
			}
			Initializing = true;
			api_calling_ = 0;
			app_requesting_ = 0;
			FB.Init(OnInitComplete);
		}

		static void OnInitComplete()
		{
			Util.Log("FacebookManager: initialized.");
			Initializing = false;
		}

		/// <summary>
		/// Starts a login with the comma separated read permissions; false when Facebook is not
		/// initialized.
		/// </summary>
		public static bool Login(string permissions)
		{
			if (!FB.IsInitialized)
			{
				return false;
			}
			int serial = ++login_serial_;
			IsLogining = true;
			IsLoginingCancel = false;
			FB.LogInWithReadPermissions(permissions.Split(','), (ILoginResult result) =>
			{
				if (serial != login_serial_)
				{
					// Given up by Logout: the late login is undone.
					if (FB.IsLoggedIn)
					{
						FB.LogOut();
					}
					return;
				}
				if (result.Cancelled)
				{
					Util.Log("FacebookManager: login cancelled.");
					IsLoginingCancel = true;
				}
				else if (!string.IsNullOrEmpty(result.Error))
				{
					Util.Log("FacebookManager: login error:" + result.Error);
				}
				IsLogining = false;
			});
			return true;
		}

		/// <summary>
		/// Also gives up a login still waiting for its answer.
		/// </summary>
		public static void Logout()
		{
			++login_serial_;
			IsLogining = false;
			if (FB.IsLoggedIn)
			{
				FB.LogOut();
			}
		}

		public static void ApiGet(string query, FacebookDelegate<IGraphResult> callback)
		{
			Api(query, HttpMethod.GET, callback);
		}

		public static void ApiDel(string id, FacebookDelegate<IGraphResult> callback)
		{
			Api(id, HttpMethod.DELETE, callback);
		}

		static void Api(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			if (!FB.IsInitialized)
			{
				Util.LogWarning("FacebookManager: not initialized, " + method + " " + query + " not sent.");
				return;
			}
			++api_calling_;
			FB.API(query, method, (IGraphResult result) =>
			{
				try
				{
					if (callback != null)
					{
						callback(result);
					}
				}
				finally
				{
					--api_calling_;
				}
			});
		}

		/// <summary>
		/// Downloads a picture; the callback gets it only when it loaded.
		/// </summary>
		public static void LoadPictureURL(string url, LoadPictureCallback callback)
		{
			if (picture_loader_ == null)
			{
				// A destroyed loader took its downloads with it.
				picture_loading_ = 0;
				GameObject go = new GameObject("FacebookPictureLoader");
				Object.DontDestroyOnLoad(go);
				picture_loader_ = go.AddComponent<PictureLoader>();
			}
			++picture_loading_;
			picture_loader_.StartCoroutine(LoadPicture(url, callback));
		}

		static IEnumerator LoadPicture(string url, LoadPictureCallback callback)
		{
			WWW www = new WWW(url);
			yield return www;
			try
			{
				Texture2D texture = new Texture2D(0, 0);
				if (www.error != null)
				{
					Util.LogWarning("FacebookManager: picture load error:" + www.error + "\n" + url);
				}
				else if (!texture.LoadImage(www.bytes))
				{
					Util.LogWarning("FacebookManager: not an image:" + url);
				}
				else if (callback != null)
				{
					callback(texture);
				}
			}
			finally
			{
				--picture_loading_;
			}
		}

		/// <summary>
		/// Sends a request to the friends in to (ids joined by commas).
		/// </summary>
		public static void AppRequest(string message, string to, IEnumerable<object> filters, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			if (!FB.IsInitialized)
			{
				Util.LogWarning("FacebookManager: not initialized, request not sent.");
				return;
			}
			++app_requesting_;
			string[] to_ids = string.IsNullOrEmpty(to) ? new string[0] : to.Split(',');
			FB.AppRequest(message, to_ids, filters, null, null, data, title, (IAppRequestResult result) =>
			{
				try
				{
					if (callback != null)
					{
						callback(result);
					}
				}
				finally
				{
					--app_requesting_;
				}
			});
		}

		public static void Feed(string link, string link_name, string link_caption, string link_description, string picture, FacebookDelegate<IShareResult> callback)
		{
			if (!FB.IsInitialized)
			{
				Util.LogWarning("FacebookManager: not initialized, feed not posted.");
				return;
			}
			FB.FeedShare(
				string.Empty,
				string.IsNullOrEmpty(link) ? null : new System.Uri(link),
				link_name,
				link_caption,
				link_description,
				string.IsNullOrEmpty(picture) ? null : new System.Uri(picture),
				string.Empty,
				callback);
		}

		public static void FBLogPurchase(float price, string currency, Dictionary<string, object> parameters)
		{
			if (!FB.IsInitialized)
			{
				return;
			}
			FB.LogPurchase(price, currency, parameters);
		}
	}
}
