// Stand-in for the Unity engine: Application, Screen and SystemInfo for this machine.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2,
	}

	public enum SystemLanguage
	{
		Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
		Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
		Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
		Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
		Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
		Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42,
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		// Stand-in setting: whether the log is printed to the console.
		public static bool printLog = true;

		internal static void SendLog(string text, LogType type)
		{
			if(logMessageReceived != null)
			{
				logMessageReceived(text, "", type);
			}
		}

		public static bool isPlaying
		{
			// Always true here, unlike Unity, where it is false in the editor outside play mode.
			get { return true; }
		}

		public static RuntimePlatform platform
		{
			// Fixed whatever the machine is, where Unity reports the platform actually running.
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static int targetFrameRate { get; set; } = -1;

		// The network state; a test sets it to play an offline device.
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static SystemLanguage systemLanguage
		{
			get
			{
				// Only Japanese and Korean are told apart here; any other language gives English,
				// where Unity names that language.
				switch(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
				{
				case "ja": return SystemLanguage.Japanese;
				case "ko": return SystemLanguage.Korean;
				default: return SystemLanguage.English;
				}
			}
		}

		static string DataDir(string name)
		{
			var dir = Path.Combine(Path.GetTempPath(), "game-standin", name);
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static string persistentDataPath
		{
			get { return DataDir("persistent"); }
		}

		public static string temporaryCachePath
		{
			get { return DataDir("cache"); }
		}

		public static string streamingAssetsPath
		{
			get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
		}

		public static bool isQuitting { get; private set; }

		public static void Quit()
		{
			// Only logs and sets isQuitting, so the process goes on, unlike Unity's Quit, which
			// ends the player.
			Debug.Log("Application.Quit");
			isQuitting = true;
		}

		public static void OpenURL(string url)
		{
			// Only logs the address, where Unity opens it.
			Debug.Log("Application.OpenURL: " + url);
		}

		// Writes a blank image where the screenshot would go.
		public static void CaptureScreenshot(string filename)
		{
			var tex = new Texture2D(Screen.width, Screen.height);
			File.WriteAllBytes(Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename), tex.EncodeToPNG());
		}
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1080;
		public static int height { get; private set; } = 1920;
		public static bool fullScreen { get; set; } = true;

		public static void SetResolution(int w, int h, bool full_screen)
		{
			width = w;
			height = h;
			fullScreen = full_screen;
		}
	}

	public static class SystemInfo
	{
		static string ReadFirst(string path, string fallback)
		{
			try
			{
				var text = File.ReadAllText(path).Trim();
				return text.Length > 0 ? text : fallback;
			}
			catch(Exception)
			{
				return fallback;
			}
		}

		public static string deviceModel
		{
			get { return ReadFirst("/sys/class/dmi/id/product_name", Environment.MachineName); }
		}

		public static string deviceUniqueIdentifier
		{
			get { return ReadFirst("/etc/machine-id", Environment.MachineName); }
		}
	}
}
