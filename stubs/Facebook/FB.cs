// Stand-in for the Facebook SDK (Facebook.Unity, sign-in): FB's calls, answered on a later frame from FacebookStandIn's local data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		static readonly JsonSerializerOptions json_options_ = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		static bool initialized_;

		public static bool IsInitialized
		{
			get { return initialized_; }
		}

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		/// <summary>
		/// This stub ignores onHideUnity and authResponse. The SDK calls onHideUnity when its own
		/// views cover the game and come off it again, so here that callback never runs.
		/// </summary>
		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			Later(() =>
			{
				initialized_ = true;
				if(onInitComplete != null)
				{
					onInitComplete();
				}
			});
		}

		// The local user logs in with the permissions asked for (or closes the dialog when a test says so).
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			CheckInit();
			// This stub grants every permission asked for. In the SDK the user may decline some,
			// so the granted list can be shorter than the one asked for.
			var asked = permissions == null ? new List<string>() : permissions.ToList();
			Later(() =>
			{
				var result = new FacebookResult();
				if(FacebookStandIn.CancelLogin)
				{
					result.Cancelled = true;
					result.RawResult = Json(new Dictionary<string, object> { { "cancelled", true } });
				}
				else
				{
					var me = FacebookStandIn.Me;
					var expiration = DateTime.UtcNow.AddDays(60);
					AccessToken.CurrentAccessToken = new AccessToken(Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"), me.Id, expiration, asked);
					result.AccessToken = AccessToken.CurrentAccessToken;
					result.RawResult = Json(new Dictionary<string, object>
					{
						{ "access_token", AccessToken.CurrentAccessToken.TokenString },
						{ "user_id", me.Id },
						{ "expiration_timestamp", new DateTimeOffset(expiration).ToUnixTimeSeconds().ToString() },
						{ "permissions", string.Join(",", asked) },
						{ "granted_permissions", string.Join(",", asked) },
					});
				}
				Call(callback, result);
			});
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		// Graph API over the local data: me, <id>, <id>/picture, me/friends, me/invitable_friends,
		// me/apprequests, and DELETE of a request id.
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			// This stub ignores formData and answers only GET and DELETE from local data. The SDK
			// sends formData with the request to the Graph API.
			CheckInit();
			Later(() => Call(callback, Graph(query, method)));
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			// This stub ignores filters, excludeIds and maxRecipients. The SDK's request dialog
			// uses them to limit which friends the picker offers and how many can be chosen.
			CheckInit();
			var to_ids = to == null ? new List<string>() : to.Where(s => !string.IsNullOrEmpty(s)).ToList();
			Later(() =>
			{
				var result = new FacebookResult();
				if(!IsLoggedIn)
				{
					SetError(result, "An active access token must be used.", "OAuthException", 2500);
				}
				else if(to_ids.Count == 0)
				{
					// No one to send to: the friend picker is closed.
					result.Cancelled = true;
					result.RawResult = Json(new Dictionary<string, object> { { "cancelled", true } });
				}
				else if(to_ids.Any(id => !FacebookStandIn.Friends.Any(f => f.Id == id)))
				{
					SetError(result, "Recipients must be friends of the sender.", "FacebookApiException", 100);
				}
				else
				{
					var me = FacebookStandIn.Me;
					var request = new FacebookStandIn.AppRequest
					{
						Id = FacebookStandIn.NextId(), FromId = me.Id, FromName = me.Name, ToIds = string.Join(",", to_ids),
						Message = message, Title = title, Data = data, CreatedTime = DateTime.UtcNow,
					};
					FacebookStandIn.Sent.Add(request);
					result.RequestID = request.Id;
					result.To = to_ids;
					result.RawResult = Json(new Dictionary<string, object> { { "request", request.Id }, { "to", request.ToIds } });
				}
				Call(callback, result);
			});
		}

		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			// This stub ignores toId and mediaSource, and the post is always the local user's own.
			// The SDK's feed dialog uses toId to post on another user's timeline.
			CheckInit();
			Later(() =>
			{
				var result = new FacebookResult();
				if(!IsLoggedIn)
				{
					SetError(result, "An active access token must be used.", "OAuthException", 2500);
				}
				else
				{
					var post = new FacebookStandIn.Post
					{
						Id = FacebookStandIn.Me.Id + "_" + FacebookStandIn.NextId(),
						Link = link == null ? null : link.ToString(), LinkName = linkName, LinkCaption = linkCaption,
						LinkDescription = linkDescription, Picture = picture == null ? null : picture.ToString(),
					};
					FacebookStandIn.Posts.Add(post);
					result.PostId = post.Id;
					result.RawResult = Json(new Dictionary<string, object> { { "id", post.Id } });
				}
				Call(callback, result);
			});
		}

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			CheckInit();
			FacebookStandIn.Purchases.Add(new FacebookStandIn.Purchase { Amount = logPurchase, Currency = currency, Parameters = parameters });
			Debug.Log("FB.LogPurchase: " + logPurchase + " " + currency);
		}

		internal static void Reset()
		{
			initialized_ = false;
			AccessToken.CurrentAccessToken = null;
		}

		// ---- answers ----------------------------------------------------------------

		static FacebookResult Graph(string query, HttpMethod method)
		{
			var result = new FacebookResult();
			if(!IsLoggedIn)
			{
				SetError(result, "An active access token must be used to query information about the current user.", "OAuthException", 2500);
				return result;
			}
			string path = query ?? string.Empty;
			Uri uri;
			if(Uri.TryCreate(path, UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
			{
				path = uri.PathAndQuery;
			}
			var args = new Dictionary<string, string>();
			int mark = path.IndexOf('?');
			if(mark >= 0)
			{
				foreach(var pair in path.Substring(mark + 1).Split('&'))
				{
					var kv = pair.Split(new[] { '=' }, 2);
					args[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : string.Empty;
				}
				path = path.Substring(0, mark);
			}
			var segments = path.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			if(segments.Count > 0 && segments[0].Length > 1 && segments[0][0] == 'v' && char.IsDigit(segments[0][1]))
			{
				segments.RemoveAt(0);		// the API version
			}
			var me = FacebookStandIn.Me;
			if(method == HttpMethod.DELETE)
			{
				var request = segments.Count == 1 ? FacebookStandIn.Inbox.FirstOrDefault(r => r.Id == segments[0]) : null;
				if(request == null)
				{
					SetError(result, "Unsupported delete request.", "GraphMethodException", 100);
					return result;
				}
				FacebookStandIn.Inbox.Remove(request);
				result.RawResult = Json(new Dictionary<string, object> { { "success", true } });
				return result;
			}
			if(method != HttpMethod.GET || segments.Count == 0 || segments.Count > 2)
			{
				SetError(result, "Unsupported request.", "GraphMethodException", 100);
				return result;
			}
			var id = segments[0] == "me" ? me.Id : segments[0];
			var user = id == me.Id ? me : FacebookStandIn.Friends.FirstOrDefault(f => f.Id == id);
			if(user == null)
			{
				SetError(result, "Unsupported get request. Object with ID '" + id + "' does not exist.", "GraphMethodException", 100);
				return result;
			}
			object answer = null;
			var edge = segments.Count > 1 ? segments[1] : null;
			if(edge == null)
			{
				answer = new Dictionary<string, object> { { "id", user.Id }, { "name", user.Name } };
			}
			else if(edge == "picture")
			{
				int width = ArgInt(args, "width", 50);
				int height = ArgInt(args, "height", width);
				answer = new Dictionary<string, object> { { "data", Picture(user, width, height) } };
			}
			else if(user == me && edge == "friends")
			{
				answer = new Dictionary<string, object>
				{
					{ "data", FacebookStandIn.Friends.Select(f => new Dictionary<string, object> { { "id", f.Id }, { "name", f.Name } }).ToList() },
					{ "summary", new Dictionary<string, object> { { "total_count", FacebookStandIn.Friends.Count } } },
				};
			}
			else if(user == me && edge == "invitable_friends")
			{
				// Every local friend plays already: no one left to invite.
				answer = new Dictionary<string, object> { { "data", new List<object>() } };
			}
			else if(user == me && edge == "apprequests")
			{
				answer = new Dictionary<string, object> { { "data", FacebookStandIn.Inbox.Select(RequestJson).ToList() } };
			}
			if(answer == null)
			{
				SetError(result, "Tried accessing nonexisting field (" + edge + ")", "OAuthException", 100);
				return result;
			}
			result.RawResult = Json(answer);
			return result;
		}

		static Dictionary<string, object> Picture(FacebookStandIn.User user, int width, int height)
		{
			return new Dictionary<string, object>
			{
				{ "height", height },
				{ "is_silhouette", user.PictureUrl == null },
				{ "url", user.PictureUrl ?? FacebookStandIn.SilhouetteUrl(width, height) },
				{ "width", width },
			};
		}

		static Dictionary<string, object> RequestJson(FacebookStandIn.AppRequest r)
		{
			var me = FacebookStandIn.Me;
			var json = new Dictionary<string, object>
			{
				{ "id", r.Id },
				{ "from", new Dictionary<string, object> { { "id", r.FromId }, { "name", r.FromName } } },
				{ "to", new Dictionary<string, object> { { "id", me.Id }, { "name", me.Name } } },
				{ "created_time", r.CreatedTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture) + "+0000" },
			};
			if(r.Message != null)
			{
				json["message"] = r.Message;
			}
			if(r.Data != null)
			{
				json["data"] = r.Data;
			}
			return json;
		}

		static int ArgInt(Dictionary<string, string> args, string key, int fallback)
		{
			string text;
			int value;
			return args.TryGetValue(key, out text) && int.TryParse(text, out value) && value > 0 ? value : fallback;
		}

		static void SetError(FacebookResult result, string message, string type, int code)
		{
			result.Error = message;
			result.RawResult = Json(new Dictionary<string, object>
			{
				{ "error", new Dictionary<string, object> { { "message", message }, { "type", type }, { "code", code } } },
			});
		}

		static string Json(object value)
		{
			return JsonSerializer.Serialize(value, json_options_);
		}

		// ---- delivery on a later frame ----------------------------------------------

		static void CheckInit()
		{
			if(!initialized_)
			{
				throw new InvalidOperationException("Facebook object is not yet loaded. Did you call FB.Init()?");
			}
		}

		static void Call<T>(FacebookDelegate<T> callback, T result) where T : IResult
		{
			if(callback != null)
			{
				callback(result);
			}
		}

		static void Later(Action action)
		{
			Engine.Later(action);
		}
	}
}
