using LitJson;

namespace app
{
	/// <summary>
	/// Facebook Graph helpers for profile pictures.
	/// </summary>
	public static class FBUtil
	{
		/// <summary>
		/// Graph path of a user's picture. redirect=false makes Graph answer with JSON holding the
		/// picture's URL instead of the image.
		/// </summary>
		public static string GetPictureURL(string facebook_id, int? width = null, int? height = null, string type = null)
		{
			string query = "redirect=false";
			if (width != null)
			{
				query += "&width=" + width;
			}
			if (height != null)
			{
				query += "&height=" + height;
			}
			if (type != null)
			{
				query += "&type=" + type;
			}
			return "/" + facebook_id + "/picture?" + query;
		}

		/// <summary>
		/// The URL in Graph's picture answer ({"data":{"url":...}}); null when it holds none.
		/// </summary>
		public static string DeserializePictureURLString(string response)
		{
			if (string.IsNullOrEmpty(response))
			{
				return null;
			}
			JsonData json = JsonMapper.ToObject(response);
			if (!json.ContainsKey("data") || !json["data"].ContainsKey("url"))
			{
				return null;
			}
			return (string)json["data"]["url"];
		}
	}
}
