// Stand-in for the Parse SDK (the game's server): cloud functions, answered only by functions a test registered.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
	public static class ParseCloud
	{
		static readonly Dictionary<string, Func<IDictionary<string, object>, object>> functions_ = new Dictionary<string, Func<IDictionary<string, object>, object>>();

		// Stand-in call (not in the SDK): puts a cloud function on the server. The function gets the
		// parameters as the server reads them (whole numbers as long) and its answer goes back to the caller.
		public static void RegisterFunction(string name, Func<IDictionary<string, object>, object> function)
		{
			lock(functions_)
			{
				functions_[name] = function;
			}
		}

		internal static void Clear()
		{
			lock(functions_)
			{
				functions_.Clear();
			}
		}

		// A function the server does not hold fails as the server answers: ScriptFailed.
		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			string user_id;
			var error = ParseServer.CheckSession(out user_id);
			if(error != null)
			{
				return Task.FromException<T>(error);
			}
			Func<IDictionary<string, object>, object> function;
			lock(functions_)
			{
				functions_.TryGetValue(name, out function);
			}
			if(function == null)
			{
				return Task.FromException<T>(new ParseException(ParseException.ErrorCode.ScriptFailed, "Invalid function: \"" + name + "\""));
			}
			try
			{
				var args = (IDictionary<string, object>)ParseServer.Encode(parameters ?? new Dictionary<string, object>());
				var result = ParseServer.Encode(function(args));
				return Task.FromResult((T)ParseServer.ConvertTo(result, typeof(T)));
			}
			catch(ParseException e)
			{
				return Task.FromException<T>(e);
			}
			catch(Exception e)
			{
				return Task.FromException<T>(new ParseException(ParseException.ErrorCode.ScriptFailed, e.Message, e));
			}
		}
	}
}
