using app;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class BootTests
	{
		// J1: after 5 frames the frame rate comes from Util.fps, a tall screen is capped at 1280 keeping its
		// ratio, and after 2 more frames "Setup" is loaded.
		[Fact]
		public void BootSetsFrameRateCapsScreenAndLoadsSetup()
		{
			Engine.Reset();
			SceneManager.ClearScenes();
			bool setup_loaded = false;
			SceneManager.AddScene("Setup", () => { setup_loaded = true; });
			Screen.SetResolution(1440, 2560, true);
			Application.targetFrameRate = -1;
			new GameObject("DummyScene").AddComponent<DummyScene>();

			Engine.RunFrames(5);
			Assert.Equal(-1, Application.targetFrameRate);
			Engine.RunFrame();
			Assert.Equal((int)Util.fps, Application.targetFrameRate);
			Assert.Equal(720, Screen.width);
			Assert.Equal(1280, Screen.height);
			Assert.False(setup_loaded);

			Assert.True(Engine.RunUntil(() => setup_loaded, 4));
			Assert.Equal("Setup", SceneManager.GetActiveScene().name);
		}
	}
}
