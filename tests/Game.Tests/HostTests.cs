using System.Diagnostics;
using System.IO;
using Xunit;
using static Game.Tests.TestScenes;

namespace Game.Tests
{
	// The program as a player starts it: host/ in its own process, driven by taps, drags and keys.
	public class HostTests
	{
		// Runs the host with the player's commands; what it printed.
		public static string Play(params string[] commands)
		{
			var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(System.AppContext.BaseDirectory, "Host.dll") + "\" --play")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			using(var host = Process.Start(start))
			{
				var error = host.StandardError.ReadToEndAsync();
				host.StandardInput.Write(string.Join("\n", commands) + "\n");
				host.StandardInput.Close();
				var output = host.StandardOutput.ReadToEnd();
				host.WaitForExit();
				return output + error.Result;
			}
		}

		// J35 from the start (story skipped): the title's login button logs in to Facebook and the server (the logout button
		// then shown), and the logout button logs out.
		[Fact]
		public void TitleLoginButtonLogsInAndLogoutButtonLogsOut()
		{
			DeleteSaves();
			try
			{
				var output = Play("until Story 60", "tap CloseButton", "until Title", "tap LoginButton", "frames 200", "look", "tap LogoutButton", "frames 30", "look");
				Assert.DoesNotContain("not initialized", output);
				Assert.Contains("LoggedIn!!!", output);
				var after_login = output.Substring(output.IndexOf("LoggedIn!!!"));
				Assert.Contains("[button] Title/UICanvas/LogoutButton", after_login.Substring(0, after_login.IndexOf("tap LogoutButton")));
				Assert.Contains("[button] Title/UICanvas/LoginButton", after_login.Substring(after_login.IndexOf("tap LogoutButton")));
			}
			finally
			{
				DeleteSaves();
			}
		}
	}
}
