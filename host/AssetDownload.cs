using app;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace host
{
	public static partial class Scenes
	{
		// For tests: the game started on the download scene, as the editor plays it opened beside Setup (it loads in
		// the frame Setup loads): GameManager wakes first, the download registers as the current scene before
		// GameManager starts, so the game stays on it and the set-up that follows a download waits for its end.
		public static void StartOnAssetDownload()
		{
			LoadSetup();
			SceneManager.LoadScene(SceneTags.AssetDownload.ToString(), LoadSceneMode.Additive);
			Engine.RunFrame();
		}

		// AssetDownload: the progress bar with its percent, and the windows the download opens (closed until then):
		// the Wi-Fi notice (a touch on it goes on), the timeout and the network error (retry and exit).
		static void BuildAssetDownload(GameObject root, Component script)
		{
			var scene = (AssetDownloadScene)script;
			var canvas = Child(root.transform, "UICanvas").transform;
			Set(scene, "percent_slider_", Add<Slider>("ProgressBar", canvas), "percent_text_", Add<Text>("Percent", canvas));
			var wifi = Child(canvas, "WifiConnectionWindow");
			Button(wifi.transform, "CloseButton", scene.CloseWifiWindow);
			wifi.SetActive(false);
			Set(scene, "wifi_connection_window_", wifi,
				"timeout_window_", DownloadWindow(canvas, "TimeoutWindow", "MSG_UI_NETWORK_CONNECT_ERROR", scene),
				"network_error_window_", DownloadWindow(canvas, "NetworkErrorWindow", "MSG_UI_NETWORK_ERROR", scene));
		}

		// A window of the download's failures: its message, retry and exit; closed.
		static GameObject DownloadWindow(Transform parent, string name, string label, AssetDownloadScene scene)
		{
			var obj = Child(parent, name);
			Set(Label(obj.transform, "Message"), "label_", label);
			Button(obj.transform, "RetryButton", scene.Connect);
			Button(obj.transform, "ExitButton", scene.Exit);
			obj.SetActive(false);
			return obj;
		}
	}
}
