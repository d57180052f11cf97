/*
 * Builds and maintains one tab of the character-creation parts shop. It reads part IDs from save
 * data, using PartsOpenTimerID when rescue_text_ is assigned and DairyPartsShopID otherwise, and
 * creates up to PARTS_SHOP_ITEMS_MAX clickable icons. Each icon's picture is rendered by a
 * coroutine that takes turns through the parts shop's CAPTURING_ICON flag. A once-per-second
 * coroutine hides parts whose save entry is gone, and buying a part hides its icon and starts the
 * buy event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace app
{
	namespace create
	{
		public class UICharaCreatePartsShopTab : MonoBehaviour
		{
			#region SERIALIZE
			/// <summary>
			/// Upper bound on icons; valid IDs beyond it are ignored.
			/// </summary>
			[SerializeField]
			public int PARTS_SHOP_ITEMS_MAX = 4;
			/// <summary>
			/// Icons per column: the layout moves right by ICON_INCREMENT.x every PARTS_ROWS icons
			/// and steps down by ICON_INCREMENT.y within a column.
			/// </summary>
			[SerializeField]
			public int PARTS_ROWS = 1;
			[SerializeField]
			public Vector3 BASE_OFFSET = new Vector3(64.0f, -54.0f, 0.0f);
			[SerializeField]
			public Vector2 ICON_INCREMENT = new Vector2(90.0f, -82.0f);
			[SerializeField]
			private RectTransform items_parent_;
			[SerializeField]
			private RectTransform item_soldout_;
			[SerializeField]
			private RectTransform rescue_text_;
			
			#endregion
			
			#region PRIVATE_MEMBER
			private UnityEngine.UI.Image[] child_icons_;
			private int selected_index_ = -1;
			private CharaCreatePartsSharedInfo[] shop_parts_;
			/// <summary>
			/// Set when the daily shop could not be built because server time was unknown, so that
			/// OnEnable retries the build.
			/// </summary>
			private bool initialize_cancel_ = false;
			private IEnumerator left_time_update_;
			private IEnumerator capture_icons_;
			/// <summary>
			/// True while this tab holds PartsShop.CAPTURING_ICON, so OnDisable can release it if
			/// capturing is cut off.
			/// </summary>
			private bool holding_capture_ = false;
			#endregion
			
			#region PROPERTY
			#endregion
			
			#region UNITY_CALLBACKS
			/// <summary>
			/// OnEnable runs before Start, while left_time_update_ is still null, so the timer
			/// coroutine first starts here; the icons are built before the cursor is placed because
			/// placing it needs child_icons_.
			/// </summary>
			void Start()
			{
				UpdateNodeParam();
				UpdateCursorPosition();
				CharaCreateScene.UIMng.PartsShop.buy_parts_event_ += BuyPartsEvent;
				left_time_update_ = LeftTimeUpdate();
				StartCoroutine(left_time_update_);
				return;
			}
			void OnDestroy()
			{
				if(CharaCreateScene.instance_ && CharaCreateScene.UIMng && CharaCreateScene.UIMng.PartsShop)
				{
					CharaCreateScene.UIMng.PartsShop.buy_parts_event_ -= BuyPartsEvent;
				}
				return;
			}
			
			public void OnEnable()
			{
				CharaCreateScene.ChangeTab(CharaCreatePartsTabs.Max);
				SaveDataManager.UpdateDairyPartsShop();
				// Rebuilds only if an earlier attempt stopped early for lack of server time.
				if(initialize_cancel_)
				{
					UpdateNodeParam();
					initialize_cancel_ = false;
				}
				// Cursor placement and coroutine resumption are skipped when the cursor image or
				// the scene params are missing.
				if(CharaCreateScene.UIMng.UIMain.CursorImage == null)
				{
					return;
				}
				if(CharaCreateScene.Param == null)
				{
					return;
				}
				UpdateCursorPosition();
				// Coroutines stop when the object is disabled, so the saved enumerators are
				// started again here.
				if(left_time_update_ != null)
				{
					StartCoroutine(left_time_update_);
				}
				if(capture_icons_ != null)
				{
					// This is either the interrupted enumerator or the fresh one OnDisable made,
					// so after an interruption the icons are captured again from the first.
					StartCoroutine(capture_icons_);
				}
				return;
			}
			public void OnDisable()
			{
				CharaCreateScene.UIMng.UIMain.CursorImage.gameObject.SetActive(false);
				// A capture cut off in mid-loop would never clear the shared flag, so it is
				// released here and a new enumerator is prepared for the next OnEnable.
				if(holding_capture_)
				{
					CharaCreateScene.UIMng.PartsShop.CAPTURING_ICON = false;
					holding_capture_ = false;
					capture_icons_ = CaptureIcons();
				}
				return;
			}
			#endregion
			#region COROUTINE
			private IEnumerator LeftTimeUpdate()
			{
				while(true)
				{
					if(shop_parts_ == null)
					{
						yield return null;
						continue;
					}
					uint[] ids = SaveDataManager.PlayData.PartsOpenTimerID;
					if(rescue_text_ == null)
					{
						ids = SaveDataManager.PlayData.DairyPartsShopID;
					}
					for(int i = 0; i < shop_parts_.Length; ++i)
					{
						if(child_icons_[i] == null || child_icons_[i].gameObject.activeSelf == false)
						{
							continue;
						}
						// An index of -1 means the part has no save entry any more, so its icon is
						// hidden and, if it is the part being previewed, the preview selection is
						// cleared.
						int idx = SaveDataManager.PlayData.FindPartsOpenTimerIndex(shop_parts_[i], rescue_text_ == null);
						if(idx == -1)
						{
							DeleteParts(i);
							if(CharaCreateScene.ShopParts != null && CharaCreateScene.ShopParts.SharedInfo.Equal(shop_parts_[i]))
							{
								CharaCreateScene.instance_.SelectPartsShopParts(null);
							}
							continue;
						}
						if(ids[idx] < 0)
						{
							DeleteParts(i);
							if(CharaCreateScene.ShopParts != null && CharaCreateScene.ShopParts.SharedInfo.Equal(shop_parts_[i]))
							{
								CharaCreateScene.instance_.SelectPartsShopParts(null);
							}
						}
					}
					yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(1.0f));
				}
			}
			#endregion
			#region PUBLIC_METHOD
			private void UpdateNodeParam()
			{
				Vector2 icon_position = BASE_OFFSET;
				int valid_perts_num = 0;
				uint[] shop_pattern_ids = null;
				if(rescue_text_ != null)
				{
					shop_pattern_ids = SaveDataManager.PlayData.PartsOpenTimerID;
				}
				else
				{
					shop_pattern_ids = SaveDataManager.PlayData.DairyPartsShopID;
				}
				// Counts the entries that differ from PlayDataParam.PartsNewOpenInvalid(); those
				// become the shop's parts.
				for(int i = 0; i < shop_pattern_ids.Length; ++i)
				{
					if(shop_pattern_ids[i] != PlayDataParam.PartsNewOpenInvalid())
					{
						++valid_perts_num;
					}
				}
				if(rescue_text_ == null)
				{
					// Without a server start time the daily shop shows the closed message and
					// returns before creating icons, flagging OnEnable to retry. If item_soldout_
					// has no Text, the build goes on with zero icons.
					if(NetworkManager.StartupServerTime.HasValue == false)
					{
						valid_perts_num = 0;
						UnityEngine.UI.Text soldout_act_text = item_soldout_.GetComponent<UnityEngine.UI.Text>();
						if(soldout_act_text)
						{
							soldout_act_text.text = TextManager.GetText("MSG_TXT_CHARA_CREATE_SHOP_RANDOM_CLOSED");
							initialize_cancel_ = true;
							return;
						}
					}
				}
				UnityEngine.UI.Text soldout_text = item_soldout_.GetComponent<UnityEngine.UI.Text>();
				if(soldout_text)
				{
					soldout_text.text = TextManager.GetText("MSG_TXT_CHARA_CREATE_SHOP_RANDOM_SOLDOUT");
				}
				if(valid_perts_num > 0)
				{
					if(valid_perts_num > PARTS_SHOP_ITEMS_MAX)
					{
						valid_perts_num = PARTS_SHOP_ITEMS_MAX;
					}
					// Entries are copied in ID order, so the first PARTS_SHOP_ITEMS_MAX valid IDs
					// win; i is the save slot index and wi the icon index.
					shop_parts_ = new CharaCreatePartsSharedInfo[valid_perts_num];
					int wi = 0;
					for(int i = 0; i < shop_pattern_ids.Length; ++i)
					{
						if(shop_pattern_ids[i] == PlayDataParam.PartsNewOpenInvalid())
						{
							continue;
						}
						if(wi >= shop_parts_.Length)
						{
							break;
						}
						SaveDataManager.PlayData.GetPartsOpenQueueInfo(i, out shop_parts_[wi], rescue_text_ == null);
						++wi;
					}
					if(rescue_text_ != null)
					{
						rescue_text_.gameObject.SetActive(false);
					}
					item_soldout_.gameObject.SetActive(false);
				}
				else
				{
					if(rescue_text_ != null)
					{
						// With no parts left, the tab shows rescue_text_ when any part carries the
						// Close save flag, and the sold-out label otherwise.
						if(SaveDataManager.PlayData.GetPartsSaveFlagCount(PlayDataParam.PartsSaveFlags.Close, -1) > 0)
						{
							rescue_text_.gameObject.SetActive(true);
							item_soldout_.gameObject.SetActive(false);
						}
						else
						{
							rescue_text_.gameObject.SetActive(false);
							item_soldout_.gameObject.SetActive(true);
						}
					}
					else
					{
						item_soldout_.gameObject.SetActive(true);
					}
				}
				// child_icons_ and shop_parts_ share indexes, and each click listener captures its
				// own copy of i, so it reports the right icon.
				child_icons_ = new UnityEngine.UI.Image[valid_perts_num];
				for(int i = 0; i < valid_perts_num; ++i)
				{
					GameObject child = (GameObject)Instantiate(CharaCreateScene.UIPrefabs.PartsSelectIconBase);
					child_icons_[i] = child.GetComponent<UnityEngine.UI.Image>();
					RectTransform rtrans = child_icons_[i].GetComponent<RectTransform>();
					rtrans.SetParent(items_parent_, false);
					// Worked layout with PARTS_ROWS = 2 and the default offsets: icon 0 at (64,
					// -54), 1 at (64, -136), 2 at (154, -54), 3 at (154, -136). With PARTS_ROWS =
					// 1, x steps 64, 154, 244, 334 and y stays at -54.
					if(i != 0)
					{
						if(i % PARTS_ROWS == 0)
						{
							icon_position.x += ICON_INCREMENT.x;
						}
						if(PARTS_ROWS != 1)
						{
							icon_position.y = BASE_OFFSET.y + (i % PARTS_ROWS) * ICON_INCREMENT.y;
						}
						Debug.Log(i % PARTS_ROWS);
					}
					rtrans.anchoredPosition = icon_position;
					if(CharaCreateParams.FindNewOpenParts(shop_parts_[i]) != null)
					{
						CharaCreateScene.AddChildNewIcon(child_icons_[i].transform);
					}
					UnityEngine.UI.Button mybt = child_icons_[i].GetComponent<UnityEngine.UI.Button>();
					if(mybt != null)
					{
						int idx = i;
						mybt.onClick.AddListener(() => CallbackSelectedParts(idx));
					}
				}
				capture_icons_ = CaptureIcons();
				StartCoroutine(capture_icons_);
				return;
			}
			private IEnumerator CaptureIcons()
			{
				// Only one capture runs at a time among the holders of PartsShop.CAPTURING_ICON,
				// so this waits for the flag to clear before taking it.
				while(CharaCreateScene.UIMng.PartsShop.CAPTURING_ICON)
				{
					yield return null;
				}
				CharaCreateScene.UIMng.PartsShop.CAPTURING_ICON = true;
				holding_capture_ = true;
				for(int i = 0; i < child_icons_.Length; ++i)
				{
					UnityEngine.UI.Image child = child_icons_[i].GetComponent<UnityEngine.UI.Image>();
					if(child)
					{
						// Each part is rendered to a 64-pixel texture on a circular background and
						// wrapped in a sprite that covers the whole texture.
						Texture2D tex2d = CharaCreateUtil.CaptureCreateParts(
							shop_parts_[i].region, shop_parts_[i].parts_index, 64,
							CharaCreateUtil.CameraClearType.CircleBackGround,
							shop_parts_[i].color_index, -1);
						if(tex2d != null)
						{
							child.sprite = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, 64.0f, 64.0f), new UnityEngine.Vector2(0.5f, 0.5f));
						}
					}
					for(int wi = 0; wi < 3; ++wi)
					{
						yield return null;
					}
				}
				CharaCreateScene.UIMng.PartsShop.CAPTURING_ICON = false;
				holding_capture_ = false;
			}
			#endregion
			#region PRIVATE_METHOD
			private void UpdateCursorPosition()
			{
				if(child_icons_ == null)
				{
					return;
				}
				// Accepts only indexes from 0 to Length - 1; the cursor is then reparented under
				// the selected icon at zero local position.
				if(selected_index_ < 0 || selected_index_ > child_icons_.Length - 1)
				{
					return;
				}
				CharaCreateScene.UIMng.UIMain.CursorImage.transform.localPosition = Vector3.zero;
				CharaCreateScene.UIMng.UIMain.CursorImage.transform.SetParent(child_icons_[selected_index_].transform, false);
				CharaCreateScene.UIMng.UIMain.CursorImage.gameObject.SetActive(true);
			}
			private void CallbackSelectedParts(int index)
			{
				selected_index_ = index;
				UpdateCursorPosition();
				CharaCreateScene.instance_.SelectPartsShopParts(shop_parts_[index]);
				// Selecting a part also clears its new-part marker, both on the icon and in
				// CharaCreateParams.
				CharaCreateScene.RemoveChildNewIcon(child_icons_[index].transform, null);
				CharaCreateParams.RemoveNewOpenParts(shop_parts_[index]);
				return;
			}
			private void BuyPartsEvent(CharaCreateParts parts)
			{
				// The matching icon's sprite is handed to the buy-event UI before the icon is
				// hidden below, and the bought part is recorded as new.
				if(shop_parts_ != null)
				{
					for(int i = 0; i < shop_parts_.Length; ++i)
					{
						if(shop_parts_[i].Equal(parts.SharedInfo))
						{
							CharaCreateScene.UIMng.BuyEventUI.BaseImage.sprite = child_icons_[i].sprite;
							CharaCreateScene.instance_.ChangePartsShopPage(false);
							CharaCreateScene.StateMachine.ChangeState(EnumCharacterCreateStateMachine.BuyEvent, UIStateMachine.RequestType.Stack);
						}
					}
					CharaCreateParams.AddNewOpenParts(parts.SharedInfo);
				}
				selected_index_ = -1;
				if(shop_parts_ == null)
				{
					return;
				}
				for(int i = 0; i < shop_parts_.Length; ++i)
				{
					if(shop_parts_[i].Equal(parts.SharedInfo))
					{
						DeleteParts(i);
					}
				}
			}
			private void DeleteParts(int index)
			{
				child_icons_[index].gameObject.SetActive(false);
				// When the last visible icon is hidden, the sold-out label appears.
				bool is_all_deleted = true;
				for(int i = 0; i < child_icons_.Length; ++i)
				{
					if(child_icons_[i] != null && child_icons_[i].gameObject.activeSelf)
					{
						is_all_deleted = false;
						break;
					}
				}
				if(is_all_deleted)
				{
					item_soldout_.gameObject.SetActive(true);
				}
			}
			#endregion
		}
	}
}
