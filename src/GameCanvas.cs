using System.Collections.Generic;
using UnityEngine;

namespace app
{
	/// <summary>
	/// The game-wide canvas that lives beside GameManager (GameManager.GameCanvas_): the shared
	/// confirmation dialogs, the error dialog, the touch effect and the consume effects.
	/// </summary>
	public class GameCanvas : MonoBehaviour
	{
		/// <summary>
		/// What was consumed; picks the consume effect.
		/// </summary>
		public enum ConsumeType
		{
			Coin,
			Diamond,
			Life,
		}

		static GameCanvas instance_ = null;

		public ConfrimationUI ConfirmCommonUI;
		public ConfrimationUI ConfirmAdUI;
		public ConfrimationUI ConfirmNoButtonUI;
		public ConfrimationUI ConfirmTwoButtonUI;
		public ConfrimationUI ConfirmImageOneButtonUI;
		/// <summary>Carries a PricedUI for the price it asks about.</summary>
		public ConfrimationUI ConfirmPriceUI;
		/// <summary>Fatal errors; its button leaves the game.</summary>
		public ConfrimationUI ConfirmErrorUI;

		/// <summary>One effect object a ConsumeType, in ConsumeType order.</summary>
		[SerializeField]
		GameObject[] consume_efcs_ = null;

		/// <summary>Touch effects emitted on this canvas.</summary>
		List<EffectManager.ParticleInfo> touch_efcs_ = new List<EffectManager.ParticleInfo>();

		/// <summary>The message the error dialog shows.</summary>
		string error_msg_ = null;

		void Awake()
		{
			instance_ = this;
		}

		void OnDestroy()
		{
			if (instance_ == this)
			{
				instance_ = null;
			}
		}

		void Update()
		{
			// A finger also works mouse button 0, so this covers touches.
			if (Input.GetMouseButtonDown(0))
			{
				PlayTouchEffect(Input.mousePosition);
			}
		}

		/// <summary>
		/// The touch effect at a screen point, on this canvas (its centre is the screen's centre).
		/// </summary>
		void PlayTouchEffect(Vector3 screen_pos)
		{
			EffectManager.EffectInfo info = EffectManager.LoadResource(EffectDef.Type.TOUCH_EFC);
			// No effect manager or no effect prefab: there is nothing to show.
			if (info == null || info.resource == null)
			{
				return;
			}
			Vector3 local_pos = new Vector3(screen_pos.x - Screen.width * 0.5f, screen_pos.y - Screen.height * 0.5f, 0f);
			EffectManager.ParticleInfo efc = EffectManager.Emit(EffectDef.Type.TOUCH_EFC, local_pos, transform);
			if (efc != null && !touch_efcs_.Contains(efc))
			{
				touch_efcs_.Add(efc);
			}
		}

		/// <summary>
		/// Stops and clears every touch effect on screen (before a screen capture).
		/// </summary>
		public void StopTouchEffect()
		{
			foreach (EffectManager.ParticleInfo efc in touch_efcs_)
			{
				efc.StopParticles();
				efc.ClearParticles();
			}
		}

		/// <summary>
		/// Plays the effect of a consumed coin, diamond or life at a world position.
		/// </summary>
		public static void PlayConsumeEfc(Vector3 position, ConsumeType type)
		{
			if (instance_ == null || instance_.consume_efcs_ == null || (int)type >= instance_.consume_efcs_.Length)
			{
				return;
			}
			GameObject efc = instance_.consume_efcs_[(int)type];
			if (!efc)
			{
				return;
			}
			efc.transform.position = position;
			efc.SetActive(true);
			foreach (ParticleSystem particle in efc.GetComponentsInChildren<ParticleSystem>())
			{
				particle.Stop();
				particle.Play();
			}
		}

		/// <summary>
		/// Shows the error dialog: the label's text, then add_msg (an error code) on a line of its own
		/// when given. Its button leaves the game. Showing the same error again leaves it as it is.
		/// </summary>
		public void ShowErrorMsg(string label, string button_label, string add_msg)
		{
			string msg = TextManager.GetText(label);
			if (!string.IsNullOrEmpty(add_msg))
			{
				msg += "\n" + add_msg;
			}
			if (IsOpen(ConfirmErrorUI) && error_msg_ == msg)
			{
				return;
			}
			error_msg_ = msg;

			ConfirmErrorUI.Release();
			ConfirmErrorUI.Open(ErrorDecided, null, label, button_label, null, false);
			if (!string.IsNullOrEmpty(add_msg))
			{
				ConfirmErrorUI.message_text_.SetMessage(msg);
			}
		}

		void ErrorDecided(ConfrimationUI ui)
		{
			GameManager.instance_.AccessFAQ_ForceExit();
		}

		/// <summary>
		/// The back key: true when the canvas took it. An open error dialog keeps it and stays; an
		/// open confirmation dialog is closed as a cancel.
		/// </summary>
		public bool PressBackButton()
		{
			if (IsOpen(ConfirmErrorUI))
			{
				return true;
			}
			ConfrimationUI[] dialogs =
			{
				ConfirmPriceUI,
				ConfirmAdUI,
				ConfirmTwoButtonUI,
				ConfirmImageOneButtonUI,
				ConfirmCommonUI,
				ConfirmNoButtonUI,
			};
			foreach (ConfrimationUI dialog in dialogs)
			{
				if (IsOpen(dialog))
				{
					dialog.OnCancel();
					return true;
				}
			}
			return false;
		}

		static bool IsOpen(ConfrimationUI ui)
		{
			return ui != null && ui.gameObject.activeInHierarchy && ui.Enable;
		}
	}
}
