/*
 * Builds and maintains a grid of selectable part icons for one character-creation region. There is
 * one icon per bought part and, for the head region's part 0, one icon per head sub-category, plus
 * placeholder "close" icons for the slots still empty. ReplaceIcons fills the child_icons_ array
 * lazily and places new icons with CalcPartsOffset, then refreshes button interactivity and the
 * scene's shared cursor image. Icon textures come from a cache or are captured and cached by a
 * coroutine that spreads the captures over frames. Clicks go through CallbackChangeParts to equip
 * or remove a part, and the shop's buy event, subscribed in Start and removed in OnDestroy,
 * triggers a rebuild.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

namespace app.create
{
	public class UICharaCreatePartsSelectPanel : MonoBehaviour
	{
		/// <summary>
		/// One grid slot: the instantiated icon's Image, the part index it selects, and the head
		/// sub-category, which is -1 for icons that are not head sub-category icons.
		/// </summary>
		public class ChildIconParam
		{
			public Image image;
			public int icon_index;
			public int parts_index;
			public int sub_categoly;
		}

		/// <summary>
		/// Layout values: icons fill columns of PARTS_ROWS entries, each column ICON_INCREMENT.x
		/// further right and each row ICON_INCREMENT.y further down from BASE_OFFSET.
		/// </summary>
		public int PARTS_ROWS = 2;
		public Vector3 BASE_OFFSET = new Vector3(64, -54, 0);
		public Vector2 ICON_INCREMENT = new Vector2(90, -82);
		[SerializeField]
		private RectTransform parts_parent_node_;

		[SerializeField]
		private CharaCreatePartsRegion region_ = CharaCreatePartsRegion.Max;
		[SerializeField]
		private CharaCreatePartsTabs tab_ = CharaCreatePartsTabs.Max;

		private Image[] close_icons_ = null;

		private IEnumerator capture_image_coroutine_ = null;

		private ChildIconParam[] child_icons_;

		/// <summary>
		/// Slot index to position, column first. Example with PARTS_ROWS 2: count 3 gives column
		/// 3/2 = 1, so x = 64 + 90 = 154, and row (2+3)%2 = 1, so y = -54 - 82 = -136. With one
		/// row, y stays at the base.
		/// </summary>
		private Vector2 CalcPartsOffset(int count)
		{
			Vector2 add_offset = BASE_OFFSET;
			add_offset.x += ICON_INCREMENT.x * (count / PARTS_ROWS);
			if (PARTS_ROWS != 1)
			{
				add_offset.y += ICON_INCREMENT.y * ((PARTS_ROWS + count)%PARTS_ROWS);
			}
			return add_offset;
		}

		/// <summary>
		/// Icons are built before the capture coroutine starts, because that coroutine exits when
		/// child_icons_ is null. The enumerator is kept in a field so OnEnable can resume the same
		/// run.
		/// </summary>
		private void Start()
		{
			if (region_ == CharaCreatePartsRegion.Max)
			{
				Util.LogError("正常なリージョンを指定して下さい：" + gameObject.name);
			}
			ReplaceIcons();
			capture_image_coroutine_ = LoadCaptureIcons();
			StartCoroutine(capture_image_coroutine_);
			AddBuyEvent();
		}

		public void AddBuyEvent()
		{
			CharaCreateScene.UIMng.PartsShop.buy_parts_event_ += BuyPartsEvent;
		}

		void OnDestroy()
		{
			if (CharaCreateScene.instance_ && CharaCreateScene.UIMng && CharaCreateScene.UIMng.PartsShop)
			{
				CharaCreateScene.UIMng.PartsShop.buy_parts_event_ -= BuyPartsEvent;
			}
		}

		/// <summary>
		/// Waits five frames before the first capture, then three frames after each icon, so
		/// texture rendering is spread out instead of all landing in one frame.
		/// </summary>
		public IEnumerator LoadCaptureIcons()
		{
			for (int i = 0; i < 5; i++)
			{
				yield return null;
			}

			if (child_icons_ == null)
			{
				yield break;
			}

			for (int i = 0; i < child_icons_.Length; i++)
			{
				CaptureIcon(i);

				for (int j = 0; j < 3; j++)
				{
					yield return null;
				}
			}
		}


		/// <summary>
		/// The cache path is keyed by region, part index and sub-category. On a miss, a 64-pixel
		/// capture with a circle background is rendered and written back to the cache. A found
		/// texture becomes a full 64x64 sprite with a centred pivot, and the tint is reset to
		/// white.
		/// </summary>
		public void CaptureIcon(int icon_index)
		{
			if (child_icons_[icon_index] == null)
			{
				return;
			}
			Texture2D tex2d = CharaCreateUtil.LoadCacheTexture2D(CharaCreateUtil.GetPartsIconCachePath(region_, child_icons_[icon_index].parts_index, child_icons_[icon_index].sub_categoly));
			if (tex2d == null)
			{
				tex2d = CharaCreateUtil.CaptureCreateParts(region_, child_icons_[icon_index].parts_index, 64, CharaCreateUtil.CameraClearType.CircleBackGround, -1, child_icons_[icon_index].sub_categoly);
				if (tex2d)
				{
					CharaCreateUtil.CacheTexture2D(CharaCreateUtil.GetPartsIconCachePath(region_, child_icons_[icon_index].parts_index, child_icons_[icon_index].sub_categoly), tex2d);
				}
			}
			if (tex2d != null)
			{
				child_icons_[icon_index].image.sprite = Sprite.Create
					(tex2d, new Rect(0.0f, 0.0f, 64, 64), new Vector2(0.5f, 0.5f));
				child_icons_[icon_index].image.color = Color.white;
			}
		}


		/// <summary>
		/// On the first enable, which runs before Start, both the enumerator and child_icons_ are
		/// still null, so only the tab change happens and Start performs the first build. Later
		/// enables resume the stored capture enumerator and rebuild once the cursor, the scene
		/// params and this tab's part entry all exist.
		/// </summary>
		public void OnEnable()
		{
			CharaCreateScene.ChangeTab(tab_);

			if (capture_image_coroutine_ != null)
			{
				StartCoroutine(capture_image_coroutine_);
			}
			if (CharaCreateScene.UIMng.UIMain.CursorImage == null)
			{
				return;
			}
			if (CharaCreateScene.Param == null)
			{
				return;
			}
			if (CharaCreateScene.Param.parts == null)
			{
				return;
			}
			if (CharaCreateScene.Param.parts[(int)tab_] == null)
			{
				return;
			}
			if (child_icons_ == null)
			{
				return;
			}
			ReplaceIcons();
		}

		/// <summary>
		/// The cursor is a single scene-wide image, so it is hidden here, while another panel's tab
		/// takes over.
		/// </summary>
		public void OnDisable()
		{
			if (child_icons_ == null)
			{
				return;
			}
			for (int i = 0; i < child_icons_.Length; i++)
			{
				if (child_icons_[i] == null)
				{
					continue;
				}
				child_icons_[i].image.color = Color.white;
			}
			CharaCreateScene.UIMng.UIMain.CursorImage.gameObject.SetActive(false);
		}

		/// <summary>
		/// The array is allocated once. Head gets HeadPartsMax extra slots because its part 0
		/// expands into one icon per sub-category; for example, a length of 10 and a HeadPartsMax
		/// of 2 gives 12 slots.
		/// </summary>
		public void ReplaceIcons()
		{
			CharaCreatePartsAdvanceParams addon_prop = CharaCreateParams.GetPartsAdvanceParam(region_);
			if (child_icons_ == null)
			{
				int length = addon_prop.length;
				if (region_ == CharaCreatePartsRegion.Head)
				{
					length += CharaCreateParams.HeadPartsMax;
				}
				child_icons_ = new ChildIconParam[length];
			}

			int child_icons_num = 0;
			// Parts not bought in any color variation are skipped. Existing icons are kept, and
			// each new one takes the first null slot, with its position derived from that slot
			// index. Slot order therefore follows build order, not part index.
			for (int i = 0; i < addon_prop.length; i++)
			{
				if (!SaveDataManager.PlayData.IsPartsBuyFlagIgnoreColorVariation(PlayDataParam.PartsSaveFlags.Buy, region_, i))
				{
					continue;
				}
				if (region_ == CharaCreatePartsRegion.Head && i == 0)
				{
					//襟足、前髪のアイコン作成
					for (int sub_categoly = 0;sub_categoly < CharaCreateParams.HeadPartsMax; sub_categoly++)
					{
						// Head part 0 icons are matched on both the part index and the
						// sub-category, so each sub-category gets its own slot.
						ChildIconParam find_param = Array.Find(child_icons_, (ChildIconParam s) => s != null && s.parts_index == i && s.sub_categoly == sub_categoly);
						if (find_param == null)
						{
							for (int j = 0; j < child_icons_.Length; j++)
							{
								if (child_icons_[j] == null)
								{
									child_icons_[j] = CreateIcon(CalcPartsOffset(j), i, sub_categoly);
									break;
								}
							}
						}
						child_icons_num++;
					}
				}
				else
				{

					ChildIconParam find_param = Array.Find(child_icons_, (ChildIconParam s) => s != null && s.parts_index == i);
					if (find_param == null)
					{
						for (int j = 0; j < child_icons_.Length; j++)
						{
							if (child_icons_[j] == null)
							{
								child_icons_[j] = CreateIcon(CalcPartsOffset(j), i);
								break;
							}
						}
					}
					child_icons_num++;
				}
			}
			// Second pass: counts the filled slots, adds a "new" badge to recently opened parts,
			// and picks the slot of the part equipped on this tab. For head part 0, head_type must
			// also match the sub-category.
			int cursor_index = -1;
			child_icons_num = 0;
			//動的生成したもののみを対象に処理を行う
			for (int j = 0; j < child_icons_.Length; j++)
			{
				if (child_icons_[j] == null)
				{
					continue;
				}
				if (CharaCreateParams.FindNewOpenParts(region_, child_icons_[j].parts_index) != null)
				{
					CharaCreateScene.AddChildNewIcon(child_icons_[j].image.transform);
				}
				if (CharaCreateScene.Param.parts[(int)tab_] != null && CharaCreateScene.Param.parts[(int)tab_].parts_index == child_icons_[j].parts_index)
				{
					if (region_ == CharaCreatePartsRegion.Head && child_icons_[j].parts_index == 0)
					{
						if (CharaCreateScene.Param.head_type == child_icons_[j].sub_categoly)
						{
							cursor_index = j;
						}
					}
					else
					{
						cursor_index = j;
					}
				}
				child_icons_num++;
			}

			// Placeholders are created only on the first build, one array entry per empty slot,
			// under the same parent after the icons. For the head region the loop starts one
			// later, so it instantiates one fewer than the array length and the last entry stays
			// null.
			if (close_icons_ == null)
			{
				close_icons_ = new Image[(child_icons_.Length - child_icons_num)];
				var close_icons_id = 0;
				if (region_ == CharaCreatePartsRegion.Head)
				{
					child_icons_num++;
				}
				for (int n = child_icons_num; n < child_icons_.Length; n++)
				{
					GameObject go = GameObject.Instantiate(CharaCreateScene.UIPrefabs.PartsSelectIconClose);
					close_icons_[close_icons_id] = go.GetComponent<Image>();
					close_icons_[close_icons_id].transform.SetParent(parts_parent_node_, false);
					close_icons_id++;
				}
			}

			UpdateInteractive();
			UpdateCursorPosition(cursor_index);
		}

		/// <summary>
		/// 選択しているベースボディによってアイコンの押下をできなくする設定をする。
		/// </summary>
		void UpdateInteractive()
		{
			if (child_icons_ == null)
			{
				return;
			}

			// Head icons are always enabled. Icons of other regions are enabled only when a base
			// body exists and the part's param lists that body type as exclusive. interactable is
			// written only when it changes.
			CharaCreatePartsAdvanceParams addon_prop = CharaCreateParams.GetPartsAdvanceParam(region_);
			for (int i = 0; i < child_icons_.Length; i++)
			{
				if (child_icons_[i] == null)
				{
					continue;
				}
				if (addon_prop != null)
				{
					Button btn = child_icons_[i].image.GetComponent<Button>();
					CharaCreatePartsAdvanceParams.Params param = addon_prop.param[child_icons_[i].parts_index];
					if (region_ == CharaCreatePartsRegion.Head)
					{
						if (btn && !btn.interactable)
						{
							btn.interactable = true;
						}
					}
					else
					{
						if (CharaCreateScene.BaseBody && param.ExistExclusiveBody(CharaCreateScene.BaseBody.BodyType))
						{
							if (btn && !btn.interactable)
							{
								btn.interactable = true;
							}
						}
						else if (btn && btn.interactable)
						{
							btn.interactable = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// worldPositionStays is false, so anchoredPosition is taken in the parent's space. The
		/// Image is fetched only when parts_index is not -1. The click listener captures this
		/// panel's tab and the icon's part index and sub-category.
		/// </summary>
		private ChildIconParam CreateIcon(Vector2 local_pos, int parts_index, int sub_categoly=-1)
		{
			GameObject go = GameObject.Instantiate(CharaCreateScene.UIPrefabs.PartsSelectIconBase);
			var rect_transform = go.GetComponent<RectTransform>();
			Image img = null;
			rect_transform.SetParent(parts_parent_node_, false);
			if (parts_index == -1)
			{
		
			}
			else
			{
				img = go.GetComponent<Image>();
			}
			rect_transform.anchoredPosition = local_pos;
			var button = go.GetComponent<Button>();
			if (button != null)
			{
				button.onClick.AddListener(() =>
				{
					CallbackChangeParts(tab_, parts_index, sub_categoly);
				});
			}

			return new ChildIconParam() { image = img, parts_index = parts_index, sub_categoly = sub_categoly };
		}

		/// <summary>
		/// Clicking the part already equipped on the selected tab removes it (part -1). The
		/// exception is a head sub-category icon whose sub-category differs from head_type, which
		/// switches the sub-category instead. Example: part 0 worn with head_type 0, and clicking
		/// the sub-category 1 icon calls ChangeParts(tab, 0, 1). In every case the part's "new"
		/// flag and badge are cleared.
		/// </summary>
		public void CallbackChangeParts(CharaCreatePartsTabs tab, int parts_index, int sub_categoly)
		{
			var find_index = IconIndexOf(parts_index, sub_categoly);

			if(CharaCreateScene.SelectedTab == tab 
				&& CharaCreateScene.Param.parts[(int)tab] != null
				&& CharaCreateScene.Param.parts[(int)tab].parts_index == parts_index)
			{
				//選択中のパーツを外す処置
				if(child_icons_[find_index].sub_categoly == -1 ||
					CharaCreateScene.Param.head_type == sub_categoly)
				{
					CharaCreateScene.ChangeParts(tab, -1, sub_categoly);
					UpdateCursorPosition(-1);
					SoundManager.PlaySE(SEDef.Tag.SE_GATTCHA, false);
				}
				else
				{
					CharaCreateScene.ChangeParts(tab, parts_index, sub_categoly);
					UpdateCursorPosition(find_index);
					SoundManager.PlaySE(SEDef.Tag.SE_EGGBIRTH, false);
				}
			}
			else
			{
				CharaCreateScene.ChangeParts(tab, parts_index, sub_categoly);
				UpdateCursorPosition(find_index);
				SoundManager.PlaySE(SEDef.Tag.SE_EGGBIRTH, false);
			}
			CharaCreateParams.RemoveNewOpenParts(CharaCreatePartsParam.GetTabsToRegion(tab), parts_index);
			CharaCreateScene.RemoveChildNewIcon(child_icons_[find_index].image.transform, null);
		}

		/// <summary>
		/// Returns the first matching slot, or -1. With sub-category -1 only the part index is
		/// compared, so for head part 0 the first sub-category icon found wins.
		/// </summary>
		public int IconIndexOf(int parts_index, int sub_categoly=-1)
		{
			for (int i = 0; i < child_icons_.Length; i++)
			{
				if (child_icons_[i] == null)
				{
					continue;
				}
				if (sub_categoly != -1)
				{
					if (child_icons_[i].parts_index == parts_index &&
						child_icons_[i].sub_categoly == sub_categoly)
					{
						return i;
					}
				}
				else
				{
					if (child_icons_[i].parts_index == parts_index)
					{
						return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// An out-of-range index, including -1, hides the cursor. Otherwise it is shown only when
		/// the base body accepts the part. It is parented to the icon with a zero local position.
		/// </summary>
		public void UpdateCursorPosition(int cursor_index)
		{
			if (child_icons_ == null)
			{
				return;
			}
			if (cursor_index < 0 || cursor_index > child_icons_.Length - 1)
			{
				CharaCreateScene.UIMng.UIMain.CursorImage.gameObject.SetActive(false);
				return;
			}
			if (CharaCreateScene.BaseBody != null && CharaCreateScene.BaseBody.IsExclusiveParts(region_, child_icons_[cursor_index].parts_index))
			{
				CharaCreateScene.UIMng.UIMain.CursorImage.localPosition = Vector3.zero;
				CharaCreateScene.UIMng.UIMain.CursorImage.transform.SetParent(child_icons_[cursor_index].image.transform, false);
				CharaCreateScene.UIMng.UIMain.CursorImage.gameObject.SetActive(true);
			}
			else
			{
				CharaCreateScene.UIMng.UIMain.CursorImage.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Purchases in other regions are ignored. A bought-variation count of exactly 1 means this
		/// part's first purchase, so the last non-null placeholder is destroyed and the array is
		/// shrunk to its index. After the rebuild, the first icon for the bought part is recaptured
		/// and moved to the sibling position of its slot.
		/// </summary>
		private void BuyPartsEvent(CharaCreateParts parts)
		{
			if (child_icons_ == null)
			{
				return;
			}
			if (parts.SharedInfo.region != region_)
			{
				return;
			}
			int flag_count = 0;
			for (int i = 0;i < parts.Property.color_variation_.Length; i++)
			{
				if (SaveDataManager.PlayData.IsPartsFlag(PlayDataParam.PartsSaveFlags.Buy, region_, parts.SharedInfo.parts_index, i))
				{
					flag_count++;
				}
			}
			if (flag_count == 1)
			{
				CaptureIcon(parts.SharedInfo.parts_index);			
				if(close_icons_ != null &&
					close_icons_.Length > 0)
				{
					for(int i = (close_icons_.Length - 1); i >= 0 ; i--)
					{
						if(close_icons_[i] != null && close_icons_[i].gameObject != null)
						{
							GameObject.Destroy(close_icons_[i].gameObject);
							Array.Resize(ref close_icons_, i);
							break;
						}
					}
				}
			}
			ReplaceIcons();
			for(int i = 0;i < child_icons_.Length; i++)
			{
				if(child_icons_[i] == null)
				{
					continue;
				}
				if(child_icons_[i].parts_index == parts.SharedInfo.parts_index)
				{
					CaptureIcon(i);
					child_icons_[i].image.transform.SetSiblingIndex(i);
					return;
				}
			}
		}
	}
}
