// Stand-in for the Unity engine: WWW and WWWForm (no network: local files only, the server's files from a local folder).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// A download, done on creation: a file:// URL or a local path is read from disk; an
	/// http(s) address is read from LocalServerRoot/host/path (the environment variable
	/// GAME_SERVER_DIR by default); with no such folder or file it fails as an unreachable or
	/// missing address does.
	/// </summary>
	public class WWW : CustomYieldInstruction
	{
		/// <summary>
		/// The folder standing for the servers (not an engine API): one subfolder a host name.
		/// </summary>
		public static string LocalServerRoot = Environment.GetEnvironmentVariable("GAME_SERVER_DIR");

		private string url_;
		private string error_;
		private byte[] bytes_ = new byte[0];

		public WWW(string url)
		{
			url_ = url;
			Load();
		}

		public string url { get { return url_; } }
		public bool isDone { get { return true; } }
		public float progress { get { return 1.0f; } }

		/// <summary>
		/// Null on success, else what went wrong.
		/// </summary>
		public string error { get { return error_; } }

		/// <summary>
		/// The content read (empty on failure).
		/// </summary>
		public byte[] bytes { get { return bytes_; } }

		public override bool keepWaiting { get { return !isDone; } }

		private void Load()
		{
			if (string.IsNullOrEmpty(url_))
			{
				error_ = "malformed URL";
				return;
			}
			string path;
			Uri uri;
			if (Uri.TryCreate(url_, UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
			{
				if (string.IsNullOrEmpty(LocalServerRoot))
				{
					error_ = "Cannot resolve destination host";
					return;
				}
				path = Path.Combine(LocalServerRoot, uri.Host, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
			}
			else if (uri != null && uri.IsFile)
			{
				path = uri.LocalPath;
			}
			else
			{
				path = url_;
			}
			if (!File.Exists(path))
			{
				error_ = "404 Not Found";
				return;
			}
			try
			{
				bytes_ = File.ReadAllBytes(path);
			}
			catch (Exception e)
			{
				error_ = e.Message;
			}
		}
	}

	/// <summary>
	/// The fields of a form to post.
	/// </summary>
	public class WWWForm
	{
		private List<KeyValuePair<string, string>> fields_ = new List<KeyValuePair<string, string>>();
		private List<KeyValuePair<string, byte[]>> files_ = new List<KeyValuePair<string, byte[]>>();

		public void AddField(string fieldName, string value)
		{
			fields_.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
			files_.Add(new KeyValuePair<string, byte[]>(fieldName + ":" + fileName, contents));
		}
	}
}

// The game imports this namespace and uses nothing of it; a namespace with no type does not reach
// another assembly, so it holds this marker.
namespace UnityEngine.Networking
{
	sealed class NamespaceMarker
	{
	}
}
