/*
 * Runs a character-selection screen. Each Open rebuilds a scrolling list of icons:
 * created-character slots when character creation is available, one icon per playable character,
 * the shared random icon, and two dummy fillers. It also derives per-character lock, playable,
 * diamond-unlock and no-sale flags from saved bitmasks and price data. Taps, next/previous and the
 * random icon all route through DoSelect, which updates the large picture, the name and, through
 * RefreshButton, which play or purchase controls show and whether they are affordable. Buy buttons
 * open a confirmation dialog that Update polls each frame, and OnBuy then spends currency, saves
 * and plays the unlock effect.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace app
{
	public class CharaSelectUI : UiBehaviour
	{
		/// <summary>
		/// Sizes the four flag arrays, which are indexed by PlayerNo and also written at index
		/// PlayableMax, so PlayableMax and the length of DIAMOND_PRICE_LABELS must both stay below
		/// this value.
		/// </summary>
		private const int CHARA_ICON_MAX = 17;

		/// <summary>
		/// Counts the selectable entries in icons_: created slots, regular characters and the
		/// random icon, but not the dummy icons. Next and previous wrap against this count.
		/// </summary>
		public int UseIconNum { get; private set; }

		/// <summary>
		/// Parent of every instantiated icon, including the two dummies, so its child count can
		/// exceed icons_.Count.
		/// </summary>
		[SerializeField] private RectTransform scroll_contents_;

		[SerializeField] private RectTransform chara_icon_prefab_;
		/// <summary>
		/// Instantiated twice after the real icons to pad the list. These are never added to
		/// icons_.
		/// </summary>
		[SerializeField] private RectTransform dummy_icon_prefab_;
		[SerializeField] private Button play_button_;
		[SerializeField] private Button coin_buy_button_;
		[SerializeField] private RectTransform coin_lock_button_;
		[SerializeField] private Button diamond_buy_button_;
		[SerializeField] private RectTransform diamond_lock_button_;
		[SerializeField] private RectTransform diamond_nosale_image_;
		[SerializeField] private Animator chara_pic_anim_;
		[SerializeField] private Image chara_pic_;
		[SerializeField] private Image lock_pic_;
		[SerializeField] private NumberText num_chara_max_;
		[SerializeField] private NumberText num_chara_playable_;

		[SerializeField] private UnityEngine.UI.Text chara_name_;
		[SerializeField] private NumberText coin_price_;
		[SerializeField] private NumberText diamond_price_;
		[SerializeField] private NumberText diamond_price_create_;

		[SerializeField] private Image price_icon_coin_;
		[SerializeField] private Image price_icon_diamond_;
		[SerializeField] private Image price_icon_diamond_create_;

		[SerializeField] private Image coin_lock_image_;
		[SerializeField] private NumberText coin_lock_number_;
		[SerializeField] private Image diamond_lock_image_;
		[SerializeField] private NumberText diamond_lock_number_;

		[SerializeField] private RectTransform random_icon_;

		[SerializeField] private DiamondUI diamond_ui_;
		[SerializeField] private CoinUI coin_ui_;

		[SerializeField] private Button chara_create_play_button_;
		[SerializeField] private Button chara_create_buy_button_;
		[SerializeField] private Button chara_create_edit_button_;

		[SerializeField] private GameObject chara_select_guard_; // キャラ詳細表示中に再度表示モーションを行わないようにする
		/// <summary>
		/// Raised on an Open when the create-character tutorial flag is not set. While it stays
		/// active, later Opens skip the tutorial branch. OnCharaCreateEdit lowers it.
		/// </summary>
		[SerializeField] private GameObject chara_create_guard_;

		/// <summary>
		/// Confirmation dialog still waiting for an answer, or null. Update polls it and clears it
		/// once it is decided or canceled.
		/// </summary>
		private ConfrimationUI buy_confrim_ui_;

		private bool started_ = false;
		/// <summary>
		/// Index into icons_ of the current selection. It is set to -1 before a rebuild so
		/// RefreshButton has no previous icon to touch and treats the next pick as a change.
		/// </summary>
		private int select_no_ = 0;
		/// <summary>
		/// UseIconNum from the previous OnStart. Starting at -1 means the first Open always counts
		/// as a changed list.
		/// </summary>
		private int use_icon_num_old_ = -1;

		/// <summary>
		/// Indexed by PlayerNo. Set from OpendPlayerPuck bits, with the random slot at PlayableMax
		/// forced true.
		/// </summary>
		private bool[] unlockd_flag_ = new bool[CHARA_ICON_MAX];
		/// <summary>
		/// Set from UsablePlayerPuck bits. A purchase in OnBuy also sets an entry directly.
		/// </summary>
		private bool[] playable_flag_ = new bool[CHARA_ICON_MAX];
		/// <summary>
		/// Filled from each diamond price's CharaDiamondStageNo; see Refresh for the rule.
		/// </summary>
		private bool[] unlockd_diamond_flag_ = new bool[CHARA_ICON_MAX];
		private bool[] nosaled_diamond_flag_ = new bool[CHARA_ICON_MAX];
		private List<CharaSelectIcon> icons_ = new List<CharaSelectIcon>(CHARA_ICON_MAX);

		/// <summary>
		/// Created-character slots count as always unlocked, so the flag arrays are only indexed
		/// for regular characters.
		/// </summary>
		private bool IsUnlockd(CharaSelectIcon icon)
		{
			if (icon.IsCreateChara)
			{
				return true;
			}
			else
			{
				return unlockd_flag_[icon.PlayerNo];
			}
		}

		/// <summary>
		/// A created slot is playable only while its index is below CHARA_CREATE_DATA_NUM. For
		/// example, with that constant at 2, slots 0 and 1 show play/edit and slot 2 shows the
		/// create-buy button.
		/// </summary>
		private bool IsPlayable(CharaSelectIcon icon)
		{
			if (icon.IsCreateChara)
			{
				return (icon.CharaCreateIndex < CharaCreateDataManager.CHARA_CREATE_DATA_NUM);
			}
			else
			{
				return playable_flag_[icon.PlayerNo];
			}
		}

		private bool IsUnlockdDiamond(CharaSelectIcon icon)
		{
			if (icon.IsCreateChara)
			{
				// Created slots reuse IsUnlockd, which is always true for them.
				return IsUnlockd(icon);
			}
			else
			{
				return unlockd_diamond_flag_[icon.PlayerNo];
			}
		}

		private bool IsNoSaledDiamond(CharaSelectIcon icon)
		{
			if (icon.IsCreateChara)
			{
				return false;
			}
			else
			{
				return nosaled_diamond_flag_[icon.PlayerNo];
			}
		}

		/// <summary>
		/// Created slots use the puck_create sprite variant chosen by slot index. Regular
		/// characters use variant 0.
		/// </summary>
		private Sprite GetPlayerSprite(CharaSelectIcon icon)
		{
			if (icon.IsCreateChara)
			{
				return StageInfo.GetCharaSprite((int)PlayerID.puck_create, icon.CharaCreateIndex);
			}
			else
			{
				return StageInfo.GetCharaSprite(icon.PlayerNo, 0);
			}
		}

		/// <summary>
		/// Returns a text key for regular characters, which GetPlayerNameText resolves, but a
		/// ready-made name for created characters. Returns empty for a slot at or beyond the data
		/// count or one whose Param is null.
		/// </summary>
		private string GetPlayerNameLabel(CharaSelectIcon icon)
		{
			if (icon.IsCreateChara)
			{
				if (icon.CharaCreateIndex < CharaCreateDataManager.CHARA_CREATE_DATA_NUM)
				{
					if (CharaCreateDataManager.GetMyData(icon.CharaCreateIndex).Param.IsNull())
					{
						return string.Empty;
					}
					else
					{
						return CharaCreateUtil.GetCharaNameForIndex(CharaCreateDataManager.GetMyData(icon.CharaCreateIndex).Param.name_index);
					}
				}
				else
				{
					return string.Empty;
				}
			}
			else
			{
				return GameParameter.CHARA_NAME_LABELS[icon.PlayerNo];
			}
		}

		private string GetPlayerNameText(CharaSelectIcon icon)
		{
			// An empty label stays empty and skips the TextManager lookup. Created-character names
			// are already text and are returned unchanged.
			string name_label = GetPlayerNameLabel(icon);
			if (string.IsNullOrEmpty(name_label))
			{
				return string.Empty;
			}
			else if (icon.IsCreateChara)
			{
				return name_label;
			}
			else
			{
				return TextManager.GetText(name_label);
			}
		}

		/// <summary>
		/// RefreshButton must run before select_no_ is updated, because it compares the new index
		/// with the old one to decide whether to fire select/deselect animations. There is no range
		/// check on no, so callers pass valid indices into icons_.
		/// </summary>
		private void DoSelect(int no)
		{
			if (icons_.Count <= 0)
			{
				return;
			}

			CharaSelectIcon selected_icon = icons_[no].GetComponent<CharaSelectIcon>();

			RefreshButton(no);

			// Exactly one of the three animator bools ends up true. Available means playable;
			// Unlocked means not playable but unlocked by stage or diamond; Locked means neither.
			chara_pic_anim_.SetBool("LockedBool", !IsPlayable(selected_icon) && !(IsUnlockd(selected_icon) || IsUnlockdDiamond(selected_icon)));
			chara_pic_anim_.SetBool("UnlockedBool", !IsPlayable(selected_icon) && (IsUnlockd(selected_icon) || IsUnlockdDiamond(selected_icon)));
			chara_pic_anim_.SetBool("AvailableBool", IsPlayable(selected_icon));
			chara_pic_.sprite = GetPlayerSprite(selected_icon);
			// The lock overlay and the placeholder name appear only when neither unlock route
			// applies.
			lock_pic_.gameObject.SetActive(!(IsUnlockd(selected_icon) || IsUnlockdDiamond(selected_icon)));
			if (!(IsUnlockd(selected_icon) || IsUnlockdDiamond(selected_icon)))
			{
				chara_name_.text = TextManager.GetText("MSG_UI_NAME_CHARA_LOCKD");
			}
			else
			{
				chara_name_.text = GetPlayerNameText(selected_icon);
			}
			// Stored last, after RefreshButton has used the previous value.
			select_no_ = no;
		}

		private void RefreshButton(int no)
		{
			CharaSelectIcon prev_selected_icon = null;
			// A value of -1 means there is no previous icon to deselect.
			if (select_no_ >= 0)
			{
				prev_selected_icon = icons_[select_no_].GetComponent<CharaSelectIcon>();
			}
			CharaSelectIcon selected_icon = icons_[no].GetComponent<CharaSelectIcon>();

			if (scroll_contents_.childCount > 0)
			{
				if (prev_selected_icon != null)
				{
					// Both triggers are reset on both icons first so a trigger left pending from
					// an earlier tap cannot fire late.
					prev_selected_icon.GetComponent<Animator>().ResetTrigger("Chara_Select");
					prev_selected_icon.GetComponent<Animator>().ResetTrigger("Chara_Deselect");
				}
				selected_icon.GetComponent<Animator>().ResetTrigger("Chara_Select");
				selected_icon.GetComponent<Animator>().ResetTrigger("Chara_Deselect");
				// Reselecting the same index, as Refresh does, leaves the icon animations alone.
				if (no != select_no_)
				{
					// 前回のキャラを非選択の状態に
					if (prev_selected_icon != null)
					{
						prev_selected_icon.GetComponent<Animator>().SetTrigger("Chara_Deselect");
					}

					// 今回のキャラを選択状態に
					selected_icon.GetComponent<Animator>().SetTrigger("Chara_Select");
				}

				// Without creation, playable shows only Play. Otherwise the coin side shows buy if
				// unlocked and lock if not, and the diamond side shows no-sale, buy or lock. For
				// example, a character unlocked by stage whose diamond stage is not reached and is
				// on sale shows coin buy plus diamond lock.
				bool is_playable = IsPlayable(selected_icon);
				bool play_button_active = is_playable;
				bool coin_lock_button_active = (!IsUnlockd(selected_icon) && !is_playable);
				bool coin_buy_button_active = (IsUnlockd(selected_icon) && !is_playable);
				bool diamond_buy_button_active = (!IsNoSaledDiamond(selected_icon) && IsUnlockdDiamond(selected_icon) && !is_playable);
				bool diamond_lock_button_active = (!IsNoSaledDiamond(selected_icon) && !IsUnlockdDiamond(selected_icon) && !is_playable);
				bool diamond_nosale_image_active = (IsNoSaledDiamond(selected_icon) && !is_playable);

				bool chara_create_play_button_active = false;
				bool chara_create_buy_button_active = false;

				// Created slots hide every regular control. They show play/edit for existing slots
				// or buy otherwise, and is_playable is forced false so the price block below still
				// runs for the create-buy button.
				if (selected_icon.IsCreateChara)
				{
					// キャラ作成のものは非表示にする
					is_playable = false;
					play_button_active = false;
					coin_lock_button_active = false;
					coin_buy_button_active = false;
					diamond_buy_button_active = false;
					diamond_lock_button_active = false;
					diamond_nosale_image_active = false;
					chara_create_play_button_active = (selected_icon.CharaCreateIndex < CharaCreateDataManager.CHARA_CREATE_DATA_NUM);
					chara_create_buy_button_active = !chara_create_play_button_active;
				}

				play_button_.gameObject.SetActive(play_button_active);
				coin_lock_button_.gameObject.SetActive(coin_lock_button_active);
				coin_buy_button_.gameObject.SetActive(coin_buy_button_active);
				diamond_buy_button_.gameObject.SetActive(diamond_buy_button_active);
				diamond_lock_button_.gameObject.SetActive(diamond_lock_button_active);
				// The diamond lock image and number follow the diamond lock button.
				diamond_lock_image_.gameObject.SetActive(diamond_lock_button_active);
				diamond_lock_number_.gameObject.SetActive(diamond_lock_button_active);
				diamond_nosale_image_.gameObject.SetActive(diamond_nosale_image_active);
				chara_create_buy_button_.gameObject.SetActive(chara_create_buy_button_active);
				chara_create_play_button_.gameObject.SetActive(chara_create_play_button_active);
				// Edit shares Play's visibility rule.
				chara_create_edit_button_.gameObject.SetActive(chara_create_play_button_active);

				if (selected_icon.IsCreateChara && chara_create_play_button_active)
				{
					// Play stays visible but is not interactable while the slot's first part index
					// is -1.
					bool play_active = !(CharaCreateDataManager.GetMyData(selected_icon.CharaCreateIndex).Param.parts[0].parts_index == -1);
					chara_create_play_button_.interactable = play_active;
				}

				// Prices are looked up only for controls that are active in the hierarchy, which
				// requires their parents to be active as well.
				if (!is_playable)
				{
					if (coin_lock_number_.gameObject.activeInHierarchy)
					{
						PriceManager.PriceInfo price_info = PriceManager.GetPriceInfo(PriceLabelDef.COIN_PRICE_LABELS[selected_icon.PlayerNo]);
						coin_lock_number_.Value = price_info.CharaCoinStageNo;
					}
					if (coin_buy_button_.gameObject.activeInHierarchy)
					{
						PriceManager.PriceInfo price_info = PriceManager.GetPriceInfo(PriceLabelDef.COIN_PRICE_LABELS[selected_icon.PlayerNo]);
						coin_price_.Value = price_info.Value;

						// A control counts as affordable unless the balance in the price's own
						// currency is below the shown value. For example, a 500-coin price with
						// 300 usable coins disables the button and greys its images.
						bool price_enough = true;
						if ((price_info.IsDiamond) && (diamond_ui_.UsableDiamondNum < coin_price_.Value))
						{
							price_enough = false;
						}
						if ((price_info.IsCoin) && (coin_ui_.UsableCoinNum < coin_price_.Value))
						{
							price_enough = false;
						}

						if (price_enough)
						{
							coin_buy_button_.interactable = true;
							price_icon_coin_.color = Color.white;
							coin_buy_button_.GetComponentInChildren<Image>().color = Color.white;
						}
						else
						{
							coin_buy_button_.interactable = false;
							price_icon_coin_.color = Color.gray;
							coin_buy_button_.GetComponentInChildren<Image>().color = Color.gray;
						}
					}
					if (diamond_lock_number_.gameObject.activeInHierarchy)
					{
						PriceManager.PriceInfo price_info = PriceManager.GetPriceInfo(PriceLabelDef.DIAMOND_PRICE_LABELS[selected_icon.PlayerNo]);
						diamond_lock_number_.Value = price_info.CharaDiamondStageNo;
					}
					if (diamond_buy_button_.gameObject.activeInHierarchy)
					{
						PriceManager.PriceInfo price_info = PriceManager.GetPriceInfo(PriceLabelDef.DIAMOND_PRICE_LABELS[selected_icon.PlayerNo]);
						diamond_price_.Value = price_info.Value;

						bool price_enough = true;
						if ((price_info.IsDiamond) && (diamond_ui_.UsableDiamondNum < diamond_price_.Value))
						{
							price_enough = false;
						}
						if ((price_info.IsCoin) && (coin_ui_.UsableCoinNum < coin_price_.Value))
						{
							price_enough = false;
						}

						if (price_enough)
						{
							diamond_buy_button_.interactable = true;
							price_icon_diamond_.color = Color.white;
							diamond_buy_button_.GetComponentInChildren<Image>().color = Color.white;
						}
						else
						{
							diamond_buy_button_.interactable = false;
							price_icon_diamond_.color = Color.gray;
							diamond_buy_button_.GetComponentInChildren<Image>().color = Color.gray;
						}
					}
					if (chara_create_buy_button_.gameObject.activeInHierarchy)
					{
						PriceManager.PriceInfo price_info = PriceManager.GetPriceInfo(PriceLabelDef.PRICE_CHARA_CREATE_UNLOCK);
						diamond_price_create_.Value = price_info.Value;

						bool price_enough = true;
						// The create-buy button needs room for one more created character and a
						// passing AddDiamondCheck on the unlock price.
						if (!SaveDataManager.instance_.CanAddCharaCreateNum(1))
						{
							price_enough = false;
						}
						if (!SaveDataManager.instance_.AddDiamondCheck(PriceLabelDef.PRICE_CHARA_CREATE_UNLOCK, false))
						{
							price_enough = false;
						}

						if (price_enough)
						{
							chara_create_buy_button_.interactable = true;
							price_icon_diamond_create_.color = Color.white;
							chara_create_buy_button_.GetComponentInChildren<Image>().color = Color.white;
						}
						else
						{
							chara_create_buy_button_.interactable = false;
							price_icon_diamond_create_.color = Color.gray;
							chara_create_buy_button_.GetComponentInChildren<Image>().color = Color.gray;
						}
					}
				}
			}

			// The selected icon's image is refreshed even when the list has no children.
			RefreshButtonIcon(no);
		}

		public void OnSelectChara(int no)
		{
			DoSelect(no);

			SoundManager.PlaySE(SEDef.Tag.SE_UI_TAP);
		}

		public void OnSelectChara_Random()
		{
			// The random icon's IconNo equals its position at the end of icons_, so it selects
			// like any other index.
			DoSelect(random_icon_.GetComponent<CharaSelectIcon>().IconNo);

			SoundManager.PlaySE(SEDef.Tag.SE_UI_TAP);
		}

		public void OnChangeNextChara()
		{
			// Wraps past the last selectable entry. For example, with UseIconNum 10, index 9 goes
			// to 0.
			int no = select_no_ + 1;
			if (no >= UseIconNum)
			{
				no = 0;
			}
			DoSelect(no);
		}

		public void OnChangePrevChara()
		{
			// Index 0 wraps to UseIconNum - 1, the random icon.
			int no = select_no_ - 1;
			if (no < 0)
			{
				no = UseIconNum - 1;
			}
			DoSelect(no);
		}

		public void OnPlay()
		{
			CharaSelectIcon selected_icon = icons_[select_no_].GetComponent<CharaSelectIcon>();
			// Both ids are narrowed to byte for save data and then mirrored into GameParam before
			// saving and closing.
			SaveDataManager.PlayData.PlayCharaId = (byte)selected_icon.PlayerId;
			SaveDataManager.PlayData.PlayCreateCharaIdx = (byte)selected_icon.CharaCreateIndex;

			GameManager.GameParam.SetUsePlayer((PlayerID)SaveDataManager.PlayData.PlayCharaId);
			GameManager.GameParam.SetCharaCreateIndex(selected_icon.CharaCreateIndex);

			SaveDataManager.Save();

			Close();
		}

		/// <summary>
		/// Acts only for created slots. It records the slot index for the edit scene, then switches
		/// scenes and lowers the tutorial guard.
		/// </summary>
		public void OnCharaCreateEdit()
		{
			CharaSelectIcon selected_icon = icons_[select_no_].GetComponent<CharaSelectIcon>();

			if (selected_icon.IsCreateChara)
			{
				GameManager.GameParam.SetEditCharaCreateIndex(selected_icon.CharaCreateIndex);
				GameManager.ChangeScene(SceneTags.CharacterCreate);
				chara_create_guard_.SetActive(false);
			}
		}

		public void OnBuyCoin()
		{
			CharaSelectIcon selected_icon = icons_[select_no_].GetComponent<CharaSelectIcon>();

			PriceManager.PriceInfo price_info = PriceManager.GetPriceInfo(PriceLabelDef.COIN_PRICE_LABELS[selected_icon.PlayerNo]);
			// Only opens the dialog. The purchase happens later, when Update sees the dialog
			// decided and passes back the price stored in its PricedUI.
			buy_confrim_ui_ = StageSelectScene.instance_.OpenConfrimationCharaBuyCoin(price_info);
			buy_confrim_ui_.GetComponent<PricedUI>().Apply(price_info);
		}

		public void OnBuyDiamond()
		{
			CharaSelectIcon selected_icon = icons_[select_no_].GetComponent<CharaSelectIcon>();

			PriceManager.PriceInfo price_info = PriceManager.GetPriceInfo(PriceLabelDef.DIAMOND_PRICE_LABELS[selected_icon.PlayerNo]);
			// Picks the dialog variant by whether the character is already unlocked by normal
			// means.
			if (IsUnlockd(selected_icon))
			{
				buy_confrim_ui_ = StageSelectScene.instance_.OpenConfrimationCharaBuyDiamondUnlocked(price_info);
			}
			else
			{
				buy_confrim_ui_ = StageSelectScene.instance_.OpenConfrimationCharaBuyDiamondNotUnlocked(price_info);
			}
			buy_confrim_ui_.GetComponent<PricedUI>().Apply(price_info);
		}

		public void OnCharaCreateBuy()
		{
			CharaSelectIcon selected_icon = icons_[select_no_].GetComponent<CharaSelectIcon>();
			// Only slots beyond the existing data can be bought.
			if (selected_icon.CharaCreateIndex >= CharaCreateDataManager.CHARA_CREATE_DATA_NUM)
			{
				PriceManager.PriceInfo price_info = PriceManager.GetPriceInfo(PriceLabelDef.PRICE_CHARA_CREATE_UNLOCK);
				buy_confrim_ui_ = StageSelectScene.instance_.OpenConfrimationCharaCreateBuyDiamondUnlocked(price_info);
				buy_confrim_ui_.GetComponent<PricedUI>().Apply(price_info);
			}
		}

		/// <summary>
		/// Charges the price in its currency. The diamond route passes the label, while coins are
		/// subtracted by value. For a created slot it then adds one to the count, saves, grows the
		/// create data and re-runs Refresh with the current selection so the slot switches to
		/// play/edit. For a regular character it sets the usable bit and saves.
		/// </summary>
		private void OnBuy(PriceManager.PriceInfo price_info)
		{
			CharaSelectIcon selected_icon = icons_[select_no_].GetComponent<CharaSelectIcon>();

			if (selected_icon.IsCreateChara)
			{
				if (price_info.IsDiamond)
				{
					SaveDataManager.instance_.AddDiamond(price_info.GetLabel());
					Analytics.LogEvent(Analytics.Categoly.Diamond, "キャラ解放：CharaCreate", GameManager.GetSaveDataNowStageString()); // ダイヤ使用を記録
				}
				if (price_info.IsCoin)
				{
					SaveDataManager.instance_.AddCoin(-price_info.Value);
					Analytics.LogEvent(Analytics.Categoly.Coin, "キャラ解放：CharaCreate", GameManager.GetSaveDataNowStageString()); // コイン使用を記録
				}
				SaveDataManager.instance_.AddCharaCreateNum(1);
				SaveDataManager.Save(true);
				CharaCreateDataManager.ExpandCharaCreateData(CharaCreateDataManager.CHARA_CREATE_DATA_NUM);
				CharaCreateDataManager.Save();

				Refresh(-1);

				BuyDemo(selected_icon);
			}
			else
			{
				if (price_info.IsDiamond)
				{
					SaveDataManager.instance_.AddDiamond(price_info.GetLabel());
					Analytics.LogEvent(Analytics.Categoly.Diamond, "キャラ解放：" + GetPlayerNameText(selected_icon), GameManager.GetSaveDataNowStageString()); // ダイヤ使用を記録
				}
				if (price_info.IsCoin)
				{
					SaveDataManager.instance_.AddCoin(-price_info.Value);
					Analytics.LogEvent(Analytics.Categoly.Coin, "キャラ解放：" + GetPlayerNameText(selected_icon), GameManager.GetSaveDataNowStageString()); // コイン使用を記録
				}
				// For example, PlayerNo 3 sets bit 0b1000. Refresh later reads this bit back into
				// playable_flag_.
				SaveDataManager.PlayData.UsablePlayerPuck |= (1U << selected_icon.PlayerNo);
				SaveDataManager.Save(true);
				// The local flag is set directly so RefreshButton shows Play without a full
				// Refresh.
				playable_flag_[selected_icon.PlayerNo] = true;
				RefreshButton(select_no_);

				BuyDemo(selected_icon);

				// The playable counter is bumped in place rather than recounted.
				num_chara_playable_.Value++;

				if (NetworkManager.LoggedIn && !selected_icon.IsCreateChara)
				{
					StageSelectScene.instance_.SetSelectable(false);
					// Started by name, so renaming Coroutine_OnBuy would silently stop it from
					// running.
					StartCoroutine("Coroutine_OnBuy");
				}
			}
		}

		private void BuyDemo(CharaSelectIcon chara_select_icon)
		{
			chara_pic_anim_.SetTrigger("PurchasedTrigger");
			// After a purchase the character is playable, so UnlockedBool comes out false here.
			chara_pic_anim_.SetBool("UnlockedBool", !IsPlayable(chara_select_icon) && IsUnlockd(chara_select_icon));
			icons_[select_no_].GetComponent<Animator>().SetTrigger("Chara_Release");
			icons_[select_no_].GetComponent<Image>().color = Color.white;
			SoundManager.PlaySE(SEDef.Tag.SE_UI_UNLOCK);
			SoundManager.PlaySE(SEDef.Tag.SE_OIWAI1);
		}

		private IEnumerator Coroutine_OnBuy()
		{
			// Waits 1.5 seconds of unscaled time while selection is disabled, then re-enables it.
			// The share prompt opens only if the player is still logged in.
			yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(1.5f));

			StageSelectScene.instance_.SetSelectable(true);

			if (NetworkManager.LoggedIn)
			{
				StageSelectScene.instance_.OpenFacebookShareCharaPurchase(icons_[select_no_].PlayerId);
			}
		}

		private void OnCharaCreateBuy(PriceManager.PriceInfo price_info)
		{

		}

		/// <summary>
		/// Passing -1 keeps the current selection. Unlike OnStart, it clears and rebuilds every
		/// regular flag from the save bitmasks, so bits removed since the last call take effect.
		/// </summary>
		public void Refresh(int no = -1)
		{
			if (no < 0)
			{
				no = select_no_;
			}

			// プレイヤーリスト初期化
			int using_chara_num = 0;
			for (int i = 0; i < (int)PlayerID.PlayableMax; ++i)
			{
				unlockd_flag_[i] = true;
				playable_flag_[i] = false;
				if ((SaveDataManager.PlayData.OpendPlayerPuck & (1U << i)) != 0)
				{
					unlockd_flag_[i] = true;
				}
				else
				{
					unlockd_flag_[i] = false;
				}

				if ((SaveDataManager.PlayData.UsablePlayerPuck & (1U << i)) != 0)
				{
					playable_flag_[i] = true;
					++using_chara_num;
				}
				else
				{
					playable_flag_[i] = false;
				}
			}

			num_chara_playable_.Value = using_chara_num;
			num_chara_max_.Value = (int)PlayerID.PlayableMax;

			// Index PlayableMax is the random icon's slot, which is always unlocked and playable.
			unlockd_flag_[(int)PlayerID.PlayableMax] = true;
			playable_flag_[(int)PlayerID.PlayableMax] = true;

			for (int i = 0; i < PriceLabelDef.DIAMOND_PRICE_LABELS.Length; ++i)
			{
				PriceManager.PriceInfo price_info = PriceManager.GetPriceInfo(PriceLabelDef.DIAMOND_PRICE_LABELS[i]);
				if (price_info != null)
				{
					unlockd_diamond_flag_[i] = false;
					nosaled_diamond_flag_[i] = false;
					// A CharaDiamondStageNo of 0 means not on sale, and a negative value means
					// unlocked. A positive n unlocks once CurrentStageIdx reaches n. For example,
					// n = 5 stays locked at index 4 and unlocks at 5. Entries whose price info is
					// null keep their old flags.
					if (price_info.CharaDiamondStageNo == 0)
					{
						nosaled_diamond_flag_[i] = true;
					}
					else if((price_info.CharaDiamondStageNo < 0) || ((price_info.CharaDiamondStageNo - 1) < SaveDataManager.PlayData.CurrentStageIdx))
					{
						unlockd_diamond_flag_[i] = true;
					}
				}
			}

			// アイコンのボタンを再度初期化
			for (int i = 0; i < scroll_contents_.childCount; ++i)
			{
				// The child count includes the dummies and, during OnStart, old children whose
				// Destroy has not yet taken effect. RefreshButtonIcon therefore skips indices
				// beyond icons_.
				RefreshButtonIcon(i);
			}

			DoSelect(no);
		}

		/// <summary>
		/// Unlocked icons get their character sprite, white when playable and gray otherwise.
		/// Locked icons get the shared lock sprite, and their color is left unchanged.
		/// </summary>
		private void RefreshButtonIcon(int n)
		{
			if (n < icons_.Count)
			{
				CharaSelectIcon chara_select_icon = icons_[n].GetComponent<CharaSelectIcon>();
				Image image = chara_select_icon.GetComponentInChildren<Image>();
				if (IsUnlockd(chara_select_icon) || IsUnlockdDiamond(chara_select_icon))
				{
					image.sprite = GetPlayerSprite(chara_select_icon);
					if (IsPlayable(chara_select_icon))
					{
						image.color = Color.white;
					}
					else
					{
						image.color = Color.gray;
					}
				}
				else
				{
					image.sprite = StageInfo.GetLockdCharaSprite();
				}
			}
		}

		public override void Open()
		{
			base.Open();

			// The list is rebuilt on every Open before the selection guard is lowered.
			OnStart();

			chara_select_guard_.SetActive(false);
		}

		/// <summary>
		/// Sets flags only for bits that are present and never clears them. Refresh, called at the
		/// end, redoes them fully.
		/// </summary>
		private void OnStart()
		{
			// プレイヤーリスト初期化
			int using_chara_num = 0;
			for (int i = 0; i < (int)PlayerID.PlayableMax; ++i)
			{
				if ((SaveDataManager.PlayData.OpendPlayerPuck & (1U << i)) != 0)
				{
					unlockd_flag_[i] = true;
				}

				if ((SaveDataManager.PlayData.UsablePlayerPuck & (1U << i)) != 0)
				{
					playable_flag_[i] = true;
					++using_chara_num;
				}
			}

			num_chara_playable_.Value = using_chara_num;
			num_chara_max_.Value = (int)PlayerID.PlayableMax;

			unlockd_flag_[(int)PlayerID.PlayableMax] = true;
			playable_flag_[(int)PlayerID.PlayableMax] = true;

			for (int i = 0; i < PriceLabelDef.DIAMOND_PRICE_LABELS.Length; ++i)
			{
				PriceManager.PriceInfo price_info = PriceManager.GetPriceInfo(PriceLabelDef.DIAMOND_PRICE_LABELS[i]);
				if (price_info != null)
				{
					unlockd_diamond_flag_[i] = false;
					nosaled_diamond_flag_[i] = false;
					if (price_info.CharaDiamondStageNo == 0)
					{
						nosaled_diamond_flag_[i] = true;
					}
					else if ((price_info.CharaDiamondStageNo < 0) || ((price_info.CharaDiamondStageNo - 1) < SaveDataManager.PlayData.CurrentStageIdx))
					{
						unlockd_diamond_flag_[i] = true;
					}
				}
			}

			UseIconNum = 0;
			icons_.Clear();

			foreach (Transform child in scroll_contents_.transform)
			{
				// Destroy takes effect at the end of the frame, so the old children still count in
				// childCount for the rest of this call.
				GameObject.Destroy(child.gameObject);
			}
			// Created slots come first: CHARA_CREATE_DATA_MAX of them, each with a red background
			// tint when the prefab has a child image.
			if (CharaCreateUtil.CanOpenCharaCreate)
			{
				for (int i = 0; i < CharaCreateDataManager.CHARA_CREATE_DATA_MAX; ++i)
				{
					RectTransform obj = Instantiate(chara_icon_prefab_);
					CharaSelectIcon chara_select_icon = obj.GetComponent<CharaSelectIcon>();
					chara_select_icon.IconNo = UseIconNum;
					chara_select_icon.PlayerId = PlayerID.puck_create;
					chara_select_icon.CharaCreateIndex = i;
					obj.SetParent(scroll_contents_, false);
					obj.gameObject.SetActive(true);
					if(obj.transform.childCount > 0)
					{
						Image bg = obj.transform.GetChild(0).GetComponent<Image>();
						if(bg) bg.color = new Color(0.8f,0,0);
					}

					obj.GetComponent<Image>().sprite = GetPlayerSprite(chara_select_icon);
					icons_.Add(chara_select_icon);
					++UseIconNum;
				}
			}
			// Regular icons follow, so a character's icon index is its PlayerID plus the number of
			// created slots. For example, with 3 slots, PlayerID 2 sits at index 5.
			for (int i = 0; i < (int)PlayerID.PlayableMax; ++i)
			{
				RectTransform obj = Instantiate(chara_icon_prefab_);
				CharaSelectIcon chara_select_icon = obj.GetComponent<CharaSelectIcon>();
				chara_select_icon.IconNo = UseIconNum;
				chara_select_icon.PlayerId = (PlayerID)i;
				obj.SetParent(scroll_contents_, false);
				obj.gameObject.SetActive(true);
				if (IsUnlockd(chara_select_icon) || IsUnlockdDiamond(chara_select_icon))
				{
					obj.GetComponent<Image>().sprite = GetPlayerSprite(chara_select_icon);
				}
				else
				{
					obj.GetComponent<Image>().sprite = StageInfo.GetLockdCharaSprite();
				}
				icons_.Add(chara_select_icon);
				++UseIconNum;
			}

			// The scene's random icon is reused rather than instantiated. It is appended last with
			// PlayerId PlayableMax, matching the flag slot forced true above.
			CharaSelectIcon rodom_chara_select_icon = random_icon_.GetComponent<CharaSelectIcon>();
			rodom_chara_select_icon.IconNo = UseIconNum++;
			rodom_chara_select_icon.PlayerId = PlayerID.PlayableMax;
			icons_.Add(rodom_chara_select_icon);

			// The dummies pad the end of the scroll and are never in icons_ or counted in
			// UseIconNum.
			for (int i = 0; i < 2; ++i)
			{
				RectTransform obj = Instantiate(dummy_icon_prefab_);
				obj.SetParent(scroll_contents_, false);
				obj.gameObject.SetActive(true);
			}

			int select_no = 0;
			// The pending create-character tutorial takes priority and selects index 0, the first
			// created slot. A changed icon count selects the icon matching GameParam's player and
			// create index, falling back to 0 when none matches. Otherwise the previous index is
			// kept.
			if (!chara_create_guard_.activeSelf && !SaveDataManager.instance_.IsTutorialFlag(TutorialFlag.VIEW_CHARAMAKE) && CharaCreateUtil.CanOpenCharaCreate)
			{
				chara_create_guard_.SetActive(true);
				select_no_ = -1;
				Refresh(0);
			}
			else if (use_icon_num_old_ != UseIconNum)
			{
				select_no_ = -1;
				PlayerID new_player_id = GameManager.GameParam.UsePlayer;
				int new_chara_crate_index = GameManager.GameParam.UseCharaCreateIndex;
				for (int i = 0; i < icons_.Count; ++i)
				{
					CharaSelectIcon icon = icons_[i].GetComponent<CharaSelectIcon>();
					// Both the player id and the create index must match, so regular icons are
					// matched on their CharaCreateIndex too.
					if (icon.PlayerId == new_player_id && icon.CharaCreateIndex == new_chara_crate_index)
					{
						select_no = i;
						break;
					}
				}
				Refresh(select_no);
			}
			else
			{
				select_no = select_no_;
				Refresh(select_no);
			}

			started_ = true;

			// Remembered so the next Open can tell whether the list size changed.
			use_icon_num_old_ = UseIconNum;
		}

		void Update()
		{
			// Clearing the reference after Decided makes OnBuy run exactly once per dialog. A
			// canceled dialog is simply dropped.
			if (buy_confrim_ui_ != null)
			{
				if (buy_confrim_ui_.Decided)
				{
					OnBuy(buy_confrim_ui_.GetComponent<PricedUI>().PriceInfo);
					buy_confrim_ui_ = null;
				}
				else if (buy_confrim_ui_.Canceled)
				{
					buy_confrim_ui_ = null;
				}
			}
		}
	}
}
