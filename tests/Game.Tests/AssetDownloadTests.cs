using System;
using System.IO;
using System.Linq;
using System.Text;
using app;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.NetWorld;
using static Game.Tests.TestScenes;

namespace Game.Tests
{
	// J8: the asset download over the server stand-in; the test makes the version file and the packs.
	public class AssetDownloadTests : IDisposable
	{
		static readonly string PACK_A = AssetBundleDef.TagToSha256(AssetBundleDef.Tags.DLC001);
		static readonly string PACK_B = AssetBundleDef.TagToSha256(AssetBundleDef.Tags.DLC002);
		static readonly string CACHE = Network.GetAssetBundlePlatformLocalPath();
		static readonly string SERVER_FILES = ParseServer.FilesFolder;

		string root_ = Path.Combine(Path.GetTempPath(), "network-dl-" + Guid.NewGuid().ToString("N"));
		AssetDownloadScene scene_;

		// The game started on the download scene (the host's), the server keeping its files in the test's folder;
		// publish fills it (or cuts the network) before the start; keep_data keeps the save and the cache.
		void StartDownload(bool keep_data = false, Action publish = null)
		{
			ParseServer.FilesFolder = Path.Combine(root_, "server");
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			if(!keep_data)
			{
				ParseServer.Reset();
				DeleteSaves();
				if(Directory.Exists(CACHE))
				{
					Directory.Delete(CACHE, true);
				}
			}
			publish?.Invoke();
			host.Scenes.StartOnAssetDownload();
			scene_ = UnityEngine.Object.FindObjectOfType<AssetDownloadScene>();
		}

		public void Dispose()
		{
			End();
			ParseServer.FilesFolder = SERVER_FILES;
			if(Directory.Exists(CACHE))
			{
				Directory.Delete(CACHE, true);
			}
			if(Directory.Exists(root_))
			{
				Directory.Delete(root_, true);
			}
		}

		// A pack as the build leaves it: two layers of encryption over the bundle's bytes.
		static byte[] Pack(string content)
		{
			var bundle = Encoding.UTF8.GetBytes("UnityFS" + content.PadRight(40, '.'));
			var inner = Cryptography.Encrypt(bundle, Cryptography.GenerageKey(AssetBundleDef.Tags.DLC001.ToString()), Cryptography.GenerageIV(PlayerID.puck_001.ToString()));
			return Cryptography.Encrypt(inner, Cryptography.GenerageKey("KEY_SEED_PLACEHOLDER"), Cryptography.GenerageIV(PlayerID.puck_002.ToString()));
		}

		// A file on the server as the upload tool leaves it: a server file in the platform's class, by name.
		internal static void Upload(string dir, string name)
		{
			var file = new ParseFile(name, File.ReadAllBytes(Path.Combine(dir, name)));
			file.SaveAsync(null).Wait();
			var obj = new ParseObject(Network.GetAssetBundleClassName());
			obj["applicantName"] = name;
			obj["applicantResumeFile"] = file;
			obj.SaveAsync().Wait();
		}

		// Publishes pack A (split in parts) and pack B (whole) with their versions, then the version file.
		void Publish(int version_a, int version_b)
		{
			foreach(var old in Rows(Network.GetAssetBundleClassName()))
			{
				old.DeleteAsync().Wait();
			}
			var dir = Path.Combine(root_, "build" + version_a + version_b);
			Directory.CreateDirectory(dir);
			File.WriteAllBytes(Path.Combine(dir, PACK_A), Pack("A" + version_a));
			File.WriteAllBytes(Path.Combine(dir, PACK_B), Pack("B" + version_b));
			var parts = Util.SplitFile(Path.Combine(dir, PACK_A), 40);
			Assert.True(parts.Length > 1);
			foreach(var part in parts.Append(PACK_B))
			{
				Upload(dir, part);
			}
			var infos = new[]
			{
				new AssetBundleInfo { name_tag = AssetBundleDef.Tags.DLC001, version = version_a, split_files = parts },
				new AssetBundleInfo { name_tag = AssetBundleDef.Tags.DLC002, version = version_b },
			};
			var version = AssetBundleDef.TagToSha256(AssetBundleDef.Tags.version);
			Cryptography.Save(Path.Combine(dir, version), Util.GetStrRand(), LitJson.JsonMapper.ToJson(new AssetBundleVersion { params_ = infos }));
			Upload(dir, version);
		}

		GameObject Window(string name)
		{
			return Field<GameObject>(scene_, name);
		}

		// A tap on a window's button.
		void Tap(string window, string button)
		{
			Engine.Run(Window(window).transform.Find(button).GetComponent<Button>().onClick.Invoke);
		}

		// The download is over and the game moves on to the story (the first scene of a new player).
		static bool WentOn()
		{
			return GameManager.NextScene == SceneTags.Story || GameManager.NowScene == SceneTags.Story;
		}

		// A first download: the Wi-Fi notice is closed, then the packs come down and the game goes on.
		void DownloadAfterNotice()
		{
			Assert.True(Engine.RunUntil(() => Window("wifi_connection_window_").activeSelf, 30));
			Tap("wifi_connection_window_", "CloseButton");
			Assert.True(Engine.RunUntil(WentOn, 120));
		}

		// J8: a first start downloads the version file and the packs from the server, joins a split pack,
		// keeps them and the version file in the cache, then goes on to the story.
		[Fact]
		public void FirstStartDownloadsPacksAndGoesOn()
		{
			StartDownload(false, () => Publish(1, 1));
			DownloadAfterNotice();

			Assert.Equal(Pack("A1"), File.ReadAllBytes(Path.Combine(CACHE, PACK_A)));
			Assert.Equal(Pack("B1"), File.ReadAllBytes(Path.Combine(CACHE, PACK_B)));
			Assert.True(File.Exists(scene_.GetLocalVersionCachePath()));
			Assert.False(Directory.Exists(Path.Combine(CACHE, "tmp")));
			Assert.Equal("100%", Field<Text>(scene_, "percent_text_").text);
			Assert.False(Window("network_error_window_").activeSelf);
		}

		// The cache is kept: the next start asks nothing, keeps a pack whose version did not change (even
		// with it gone from the server) and downloads a pack whose version rose.
		[Fact]
		public void NextStartKeepsUnchangedPacksAndUpdatesChanged()
		{
			StartDownload(false, () => Publish(1, 1));
			DownloadAfterNotice();

			StartDownload(true, () =>
			{
				Publish(1, 2);
				foreach(var part in Rows(Network.GetAssetBundleClassName()).Where(r => r.Get<string>("applicantName").StartsWith(PACK_A)))
				{
					part.DeleteAsync().Wait();
				}
			});
			Assert.True(Engine.RunUntil(WentOn, 120));
			Assert.False(Window("wifi_connection_window_").activeSelf);
			Assert.Equal(Pack("A1"), File.ReadAllBytes(Path.Combine(CACHE, PACK_A)));
			Assert.Equal(Pack("B2"), File.ReadAllBytes(Path.Combine(CACHE, PACK_B)));
		}

		// A pack that fails to come down stops the download with the network error, and the cache keeps the old
		// version file, so the next start asks for that pack again.
		[Fact]
		public void FailedPackDownloadKeepsTheOldVersionFile()
		{
			StartDownload(false, () => Publish(1, 1));
			DownloadAfterNotice();
			byte[] cached = File.ReadAllBytes(scene_.GetLocalVersionCachePath());

			StartDownload(true, () =>
			{
				Publish(1, 2);
				Rows(Network.GetAssetBundleClassName()).Single(r => r.Get<string>("applicantName") == PACK_B).DeleteAsync().Wait();
			});
			Assert.True(Engine.RunUntil(() => Window("network_error_window_").activeSelf, 60));
			Engine.RunFrames(30);
			Assert.False(WentOn());
			Assert.Equal(cached, File.ReadAllBytes(scene_.GetLocalVersionCachePath()));
		}

		// Offline, a start with a cache goes on with it; a start without one shows the network error and stays.
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void OfflineStartGoesOnOnlyWithCache(bool cached)
		{
			StartDownload(false, () => Publish(1, 1));
			if(cached)
			{
				DownloadAfterNotice();
			}
			StartDownload(true, () => Application.internetReachability = NetworkReachability.NotReachable);
			Engine.RunUntil(WentOn, 60);

			Assert.Equal(cached, WentOn());
			Assert.Equal(!cached, Window("network_error_window_").activeSelf);
			Assert.False(Window("wifi_connection_window_").activeSelf);
		}

		// A server without the version file shows the network error; its retry button hides it and downloads
		// once the file is there.
		[Fact]
		public void MissingVersionFileShowsErrorAndRetryDownloads()
		{
			StartDownload();
			Assert.True(Engine.RunUntil(() => Window("network_error_window_").activeSelf, 30));
			Assert.False(File.Exists(scene_.GetLocalVersionCachePath()));

			Publish(1, 1);
			Tap("network_error_window_", "RetryButton");
			Assert.False(Window("network_error_window_").activeSelf);
			DownloadAfterNotice();
			Assert.Equal(Pack("B1"), File.ReadAllBytes(Path.Combine(CACHE, PACK_B)));
			Assert.False(Window("network_error_window_").activeSelf);
		}
	}
}
