/*
 * Shop panel for the part currently offered in the character creator: it shows the region icon,
 * the diamond and coin prices and the remaining sale time. Purchases go through a shared
 * confirmation dialog, with the UI state machine paused while it is open. On a successful charge
 * the buy flag is set and saved, buy_parts_event_ notifies subscribers such as the select panel,
 * and the shop selection is cleared. A coroutine refreshes the remaining time once per second in
 * unscaled time.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

namespace app.create
{
	public class UICharaCreatePartsShop : MonoBehaviour
	{
		public delegate void BuyPartsEvent(CharaCreateParts info);

		[SerializeField]
		public Image parts_icon_;
		[SerializeField]
		private Text vanish_text_;
		[SerializeField]
		private Text vanish_timer_text_;
		[SerializeField]
		private NumberText price_diamond_text_;
		[SerializeField]
		private NumberText price_coin_text_;
		[SerializeField]
		private RectTransform shop_buttons_;
		[SerializeField]
		private Button buy_coin_button_;
		private IEnumerator left_time_update_ = null;
		public bool CAPTURING_ICON = false;

		/// <summary>
		/// Raised only after a successful charge and save, with the shop part that was bought.
		/// </summary>
		public event BuyPartsEvent buy_parts_event_;

		/// <summary>
		/// The enumerator is kept so OnEnable can restart the same loop after disabling stops
		/// coroutines.
		/// </summary>
		void Start()
		{
			left_time_update_ = LeftTimeUpdate();
			StartCoroutine(left_time_update_);
		}

		void OnEnable()
		{
			if (CharaCreateScene.ShopParts == null)
			{
				ChangeParts(null);
			}
			else
			{
				ChangeParts(CharaCreateScene.ShopParts.SharedInfo);
			}
			if (left_time_update_ != null)
			{
				StartCoroutine(left_time_update_);
			}
		}

		void OnDisable()
		{
			var btn_img = buy_coin_button_.GetComponent<Image>();
			if (btn_img)
			{
				btn_img.color = Color.white;
			}
		}

		/// <summary>
		/// Loops without end; it stops only when Unity halts coroutines on this object.
		/// </summary>
		IEnumerator LeftTimeUpdate()
		{
			while (true)
			{
				UpdateTimeText();
				yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(1.0f));
			}
		}
		/// <summary>
		/// パーツの購入可能期間残り表示の更新
		/// </summary>
		/// <remarks>期間が過ぎた場合は非表示にします</remarks>
		public void UpdateTimeText()
		{
			if (CharaCreateScene.ShopParts == null)
			{
				if (vanish_text_.gameObject.activeSelf)
				{
					vanish_text_.gameObject.SetActive(false);
				}
				if(vanish_timer_text_.gameObject.activeSelf)
				{
					vanish_timer_text_.gameObject.SetActive(false);
				}
				vanish_timer_text_.text = string.Empty;
				return;
			}

			// An index of -1 means no open timer, and both texts are hidden. One day or more shows
			// the day count with a localized suffix. Less than a day formats the tick value
			// through DateTime as HH:mm:ss; for example, 90 minutes reads 01:30:00.
			var tick_index = SaveDataManager.PlayData.FindPartsOpenTimerIndex(CharaCreateScene.ShopParts.SharedInfo, false);
			if (tick_index != -1)
			{
				var vanish_days = Util.TimeTickToDays(SaveDataManager.PlayData.PartsOpenTimer[tick_index]);
				if (vanish_days >= 1)
				{
					vanish_timer_text_.text = vanish_days + TextManager.GetText("MSG_TXT_CHARA_CREATE_DAY");
				}
				else
				{
					vanish_timer_text_.text = new DateTime(SaveDataManager.PlayData.PartsOpenTimer[tick_index]).ToString("HH:mm:ss");
				}
				if (!vanish_text_.gameObject.activeSelf)
				{
					vanish_text_.gameObject.SetActive(true);
				}
				if (!vanish_timer_text_.gameObject.activeSelf)
				{
					vanish_timer_text_.gameObject.SetActive(true);
				}
			}
			else
			{
				if (vanish_text_.gameObject.activeSelf)
				{
					vanish_text_.gameObject.SetActive(false);
				}
				if (vanish_timer_text_.gameObject.activeSelf)
				{
					vanish_timer_text_.gameObject.SetActive(false);
				}
				vanish_timer_text_.text = string.Empty;
			}
		}

		public void ChangeParts(CharaCreatePartsSharedInfo info)
		{
			// A null part or the Max region hides the buttons, the timer texts and the icon.
			if (info == null || info.region == CharaCreatePartsRegion.Max)
			{
				shop_buttons_.gameObject.SetActive(false);
				vanish_text_.gameObject.SetActive(false);
				vanish_timer_text_.gameObject.SetActive(false);
				parts_icon_.sprite = null;
				parts_icon_.enabled = false;

			}
			else
			{
				shop_buttons_.gameObject.SetActive(true);
				parts_icon_.enabled = true;
				parts_icon_.sprite = CharaCreateScene.UIPrefabs.PartsRegionSprites[(int)info.region];
				price_diamond_text_.Value = PriceManager.GetPriceInfo(CharaCreatePartsParam.GetRegionToPriceLabelDiamond(info.region)).value;
				var coin = PriceManager.GetPriceInfo(CharaCreatePartsParam.GetRegionToPriceLabelCoin(info.region)).value;
				price_coin_text_.Value = coin;
				// Only the coin button is gated by the balance here. Diamond affordability is
				// checked when its button is pressed.
				buy_coin_button_.interactable = SaveDataManager.instance_.GetCoin() >= coin;
				UpdateTimeText();
			}
		}

		/// <summary>
		/// 選択中のアイテムを外部参照したポップアップで購入します
		/// </summary>
		public void PressBuySelectedItem_Coin()
		{
			// Pauses the UI state machine while the dialog is open; both callbacks resume it.
			CharaCreateScene.StateMachine.StateMachine.PauseState(true);
			var price = PriceManager.GetPriceInfo(CharaCreatePartsParam.GetRegionToPriceLabelCoin(CharaCreateScene.ShopParts.SharedInfo.region));
			GameManager.GameCanvas_.ConfirmPriceUI.GetComponent<PricedUI>().Apply(price);
			GameManager.GameCanvas_.ConfirmPriceUI.Open(BuyDecideCallback, BuyCancelCallback, "MSG_UI_CONFRIM_MSG_BUY_CREATE_PARTS_COIN", "MSG_UI_CONFRIM_BTN_YES", "MSG_UI_CONFRIM_BTN_NO");
		}
		public void PressBuySelectedItem_Diamond()
		{
			// When the diamond check fails, the diamond shop state is stacked instead of opening
			// the dialog.
			if (SaveDataManager.instance_.AddDiamondCheck(CharaCreatePartsParam.GetRegionToPriceLabelDiamond(CharaCreateScene.ShopParts.SharedInfo.region), false))
			{
				CharaCreateScene.StateMachine.StateMachine.PauseState(true);
				var price = PriceManager.GetPriceInfo(CharaCreatePartsParam.GetRegionToPriceLabelDiamond(CharaCreateScene.ShopParts.SharedInfo.region));
				GameManager.GameCanvas_.ConfirmPriceUI.GetComponent<PricedUI>().Apply(price);
				GameManager.GameCanvas_.ConfirmPriceUI.Open(BuyDecideCallback, BuyCancelCallback, "MSG_UI_CONFRIM_CREATE_PARTS_BUY_DIAMOND", "MSG_UI_CONFRIM_BTN_YES", "MSG_UI_CONFRIM_BTN_NO");
			}
			else
			{
				CharaCreateScene.StateMachine.ChangeState(EnumCharacterCreateStateMachine.DiamondShop, UIStateMachine.RequestType.Stack);
			}
		}

		private void BuyDecideCallback(ConfrimationUI ui)
		{
			// Resumes first, so every return path leaves the state machine running. The flag, the
			// save, the event and the deselect all happen only when ComputePrice returns true.
			CharaCreateScene.StateMachine.StateMachine.PauseState(false);
			if (CharaCreateScene.ShopParts == null)
			{
				return;
			}
			if (GameManager.GameCanvas_.ConfirmPriceUI.GetComponent<PricedUI>().ComputePrice())
			{
				// Marks the shop part's own color variation as bought.
				SaveDataManager.PlayData.SetPartsFlag(PlayDataParam.PartsSaveFlags.Buy, CharaCreateScene.ShopParts.SharedInfo.region, CharaCreateScene.ShopParts.SharedInfo.parts_index, CharaCreateScene.ShopParts.SharedInfo.color_index);
				SaveDataManager.Save();
				if (buy_parts_event_ != null)
				{
					buy_parts_event_(CharaCreateScene.ShopParts);
				}
				CharaCreateScene.instance_.SelectPartsShopParts(null);
			}
		}

		private void BuyCancelCallback(ConfrimationUI ui)
		{
			CharaCreateScene.StateMachine.StateMachine.PauseState(false);
		}
	}
}
