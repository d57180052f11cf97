// Stand-in for the Unity engine: Debug, printing the log to the console.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4,
	}

	public static class Debug
	{
#if DEBUG
		public static bool isDebugBuild { get { return true; } }
#else
		public static bool isDebugBuild { get { return false; } }
#endif

		public static void Log(object message)
		{
			Write(LogType.Log, message);
		}

		public static void Log(object message, Object context)
		{
			Write(LogType.Log, message);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message);
		}

		public static void LogWarning(object message, Object context)
		{
			Write(LogType.Warning, message);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message);
		}

		public static void LogError(object message, Object context)
		{
			Write(LogType.Error, message);
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace);
		}

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			string line = type == LogType.Log ? text : "[" + type + "] " + text;
			if(Application.printLog)
			{
				Console.WriteLine(line);
			}
			Application.SendLog(text, type);
		}
	}
}
