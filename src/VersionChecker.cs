using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace app
{
	/// <summary>
	/// Asks the server for the newest version of the game (Network.CheckNewVersion) and tells the
	/// player of an update: a major one must be installed, a minor one may be. While disabled (a
	/// puck is on screen) it shows nothing, and checks only when forced.
	/// </summary>
	public class VersionChecker : MonoBehaviour
	{
		public static VersionChecker instance_ { get; private set; }

		static bool enable_ = true;
		static bool dialog_open_ = false;

		void Awake()
		{
			if (instance_ != null && instance_ != this)
			{
				Util.LogError("VersionCheckerインスタンスは複数生成できません");
				return;
			}
			instance_ = this;
		}

		void OnDestroy()
		{
			if (instance_ == this)
			{
				instance_ = null;
			}
		}

		/// <summary>
		/// Coming back to the game checks again, as a long pause may have crossed a release.
		/// </summary>
		void OnApplicationPause(bool pause)
		{
			if (!pause && enable_)
			{
				StartCoroutine(CheckVersion(false, false, false, null));
			}
		}

		public static void SetEnable(bool enable)
		{
			enable_ = enable;
		}

		/// <summary>
		/// show_connecting shows the connecting indicator while asking; force checks and tells even
		/// while disabled; show_error shows the network error when the server cannot be reached.
		/// The callback gets the result (None when disabled and not forced) after any dialog closed.
		/// </summary>
		public static IEnumerator CheckVersion(bool show_connecting, bool force, bool show_error, UnityAction<Network.NewVersionResult> callback)
		{
			Network.NewVersionResult result = Network.NewVersionResult.None;
			if (enable_ || force)
			{
				bool connecting = show_connecting && NetworkManager.instance_ != null;
				if (connecting)
				{
					NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.VersionCheck, true);
				}
				yield return Network.CheckNewVersion((r) => { result = r; });
				if (connecting)
				{
					NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.VersionCheck, false);
				}

				if (result == Network.NewVersionResult.NewVersion || result == Network.NewVersionResult.NewVersionMin)
				{
					if (enable_ || force)
					{
						yield return ShowNewVersion(result == Network.NewVersionResult.NewVersion);
					}
				}
				else if (show_error && NetworkManager.instance_ != null
					&& (result == Network.NewVersionResult.ConnectionFailed || result == Network.NewVersionResult.Exception))
				{
					yield return NetworkManager.instance_.ShowNetworkErrorMessage();
				}
			}
			if (callback != null)
			{
				callback(result);
			}
		}

		/// <summary>
		/// True when this version may go on (log in): no update, or only a minor one.
		/// </summary>
		public static bool CheckNotNewVersion(Network.NewVersionResult result)
		{
			return result == Network.NewVersionResult.NotNewVersion || result == Network.NewVersionResult.NewVersionMin;
		}

		/// <summary>
		/// The update notice (one at a time): a major update sends the player to the store page; a
		/// minor one asks first.
		/// </summary>
		static IEnumerator ShowNewVersion(bool required)
		{
			if (dialog_open_ || GameManager.instance_ == null || GameManager.GameCanvas_ == null)
			{
				yield break;
			}
			ConfrimationUI ui = required ? GameManager.GameCanvas_.ConfirmCommonUI : GameManager.GameCanvas_.ConfirmTwoButtonUI;
			if (ui == null)
			{
				yield break;
			}
			dialog_open_ = true;
			ui.Open(null, null,
				required ? "MSG_UI_NEW_VERSION" : "MSG_UI_NEW_VERSION_MIN",
				required ? "MSG_UI_CONFRIM_BTN_CNFRIM" : "MSG_UI_CONFRIM_BTN_YES",
				"MSG_UI_CONFRIM_BTN_NO",
				true);
			while (ui.Enable)
			{
				yield return null;
			}
			dialog_open_ = false;
			if (required || ui.Decided)
			{
				Application.OpenURL(GameManager.GetStorePageURL());
			}
		}
	}
}
