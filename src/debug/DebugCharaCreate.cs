/*
 * Debug buttons that change the unlock flags of character-creation parts in save data, save, and
 * then change to the CharacterCreate scene. The all-parts buttons walk every region and part
 * through ChangeFlagAll. The single-part buttons let SearchPartsSaveFlag_Random pick one entry by
 * its current flag and change it through ChangePartsFlag. Open and Buy also register the part with
 * AddNewOpenParts; Close does not.
 */
using System;
using UnityEngine;

namespace app.debug
{
	public class DebugCharaCreate : UnityEngine.MonoBehaviour
	{
		[SerializeField] UnityEngine.UI.Dropdown drop_down_ui_;

		private void OnEnable()
		{
			Initialize();
		}

		private void OnDisable()
		{
		}

		public void OpenCharaCreatePartsAll()
		{
			ChangeFlagAll(app.PlayDataParam.PartsSaveFlags.Open);

			// Save runs before ChangeScene, so the new flags are written before the scene switch
			// is requested.
			app.SaveDataManager.Save();

			app.GameManager.ChangeScene(SceneTags.CharacterCreate);
		}

		public void BuyCharaCreatePartsAll()
		{
			ChangeFlagAll(app.PlayDataParam.PartsSaveFlags.Buy);

			app.SaveDataManager.Save();

			app.GameManager.ChangeScene(SceneTags.CharacterCreate);
		}

		public void CloseCharaCreatePartsAll()
		{
			ChangeFlagAll(app.PlayDataParam.PartsSaveFlags.Close);

			app.SaveDataManager.Save();

			app.GameManager.ChangeScene(SceneTags.CharacterCreate);

			// This clear comes after Save, so it is not part of the data that call wrote.
			app.SaveDataManager.PlayData.ClearOpenParts();
		}

		private void ChangeFlagAll(PlayDataParam.PartsSaveFlags flag)
		{
			// Without a live CharaCreateScene instance no flag changes, but callers still save and
			// change scene.
			if (app.create.CharaCreateScene.instance_ == null)
			{
				return;
			}

			for(int region_index = 0;region_index < (int)CharaCreatePartsRegion.Max; ++region_index)
			{
				CharaCreatePartsAdvanceParams param = CharaCreateParams.GetPartsAdvanceParam((CharaCreatePartsRegion)region_index);
				for (int parts_index = 0; parts_index < param.length; ++parts_index)
				{
					bool is_change = false;
					// Open sets only color 0 of each part; Buy and Close walk every color
					// variation.
					if(flag == PlayDataParam.PartsSaveFlags.Open)
					{
						is_change = SaveDataManager.PlayData.SetPartsFlag(flag, (CharaCreatePartsRegion)region_index, parts_index, 0);
					}
					else
					{
						for (int color_index = 0; color_index < param.param[parts_index].color_veriation_count; color_index++)
						{
							// Only color 0's return value decides is_change; results for other
							// colors are ignored.
							if (SaveDataManager.PlayData.SetPartsFlag(flag, (CharaCreatePartsRegion)region_index, parts_index, color_index) && (color_index == 0))
							{
								is_change = true;
							}
						}
					}

					if (is_change)
					{
						// Close never registers new parts, even when is_change is true.
						if (flag == PlayDataParam.PartsSaveFlags.Open ||
							flag == PlayDataParam.PartsSaveFlags.Buy)
						{
							app.CharaCreateParams.AddNewOpenParts((CharaCreatePartsRegion)region_index, parts_index, 0);
						}
					}
				}
			}
		}

		/// <summary>
		/// パーツを上から順番に選んで開放
		/// </summary>
		public void OpenPartsRandom()
		{
			app.CharaCreatePartsSharedInfo search_data = SaveDataManager.PlayData.SearchPartsSaveFlag_Random(PlayDataParam.PartsSaveFlags.Close, 0);

			// When no part matches, nothing is changed, saved or reloaded.
			if(search_data == null)
			{
				return;
			}

			ChangePartsFlag(search_data, PlayDataParam.PartsSaveFlags.Open);

			CharaCreateParams.AddNewOpenParts(search_data.region, search_data.parts_index, 0);

			SaveDataManager.Save();

			app.GameManager.ChangeScene(SceneTags.CharacterCreate);
		}

		/// <summary>
		/// パーツを上から順番に選んで開放し
		/// 30秒待機する
		/// </summary>
		public void OpenPartsRandomLeft30Seconds()
		{
			app.CharaCreatePartsSharedInfo search_data = SaveDataManager.PlayData.SearchPartsSaveFlag_Random(PlayDataParam.PartsSaveFlags.Close, 0);

			if (search_data == null)
			{
				return;
			}

			ChangePartsFlag(search_data, PlayDataParam.PartsSaveFlags.Open);

			CharaCreateParams.AddNewOpenParts(search_data.region, search_data.parts_index, 0);

			int open_timer_index = SaveDataManager.PlayData.FindPartsOpenTimerIndex(search_data, false);
			// A value of -1 means no timer entry for this part; otherwise the entry is set to 30
			// seconds in ticks, 30 × 10,000,000 = 300,000,000.
			if (open_timer_index != -1)
			{
				SaveDataManager.PlayData.PartsOpenTimer[open_timer_index] = new TimeSpan(0, 0, 30).Ticks;
			}

			SaveDataManager.Save();

			app.GameManager.ChangeScene(SceneTags.CharacterCreate);
		}

		/// <summary>
		/// パーツを上から順番に選んで購入
		/// </summary>
		public void BuyPartsRandom()
		{
			app.CharaCreatePartsSharedInfo search_data = SaveDataManager.PlayData.SearchPartsSaveFlag_Random(PlayDataParam.PartsSaveFlags.Close, 0);

			if (search_data == null)
			{
				return;
			}

			ChangePartsFlag(search_data, PlayDataParam.PartsSaveFlags.Buy);

			CharaCreateParams.AddNewOpenParts(search_data.region, search_data.parts_index, 0);

			SaveDataManager.Save();

			app.GameManager.ChangeScene(SceneTags.CharacterCreate);
		}

		/// <summary>
		/// パーツを下から順番に選んで閉じる
		/// </summary>
		public void ClosePartsRandom()
		{
			app.CharaCreatePartsSharedInfo search_data = SaveDataManager.PlayData.SearchPartsSaveFlag_Random(PlayDataParam.PartsSaveFlags.Buy, -1);

			if (search_data == null)
			{
				return;
			}

			ChangePartsFlag(search_data, PlayDataParam.PartsSaveFlags.Close);

			// 閉じた際の新規出現、周りに影響が出てしまうのでフラグ追加しない

			SaveDataManager.Save();

			app.GameManager.ChangeScene(SceneTags.CharacterCreate);
		}

		/// <summary>
		/// Writes a single flag for the exact region, part and color in info; null info or a part
		/// index of -1 leaves save data untouched.
		/// </summary>
		void ChangePartsFlag(app.CharaCreatePartsSharedInfo info, PlayDataParam.PartsSaveFlags flag)
		{
			if (info == null)
			{
				return;
			}

			// パーツ要素が無いデータ
			if (info.parts_index == -1)
			{
				return;
			}

			SaveDataManager.PlayData.SetPartsFlag(flag, info.region, info.parts_index, info.color_index);
		}

		public void SavePresetData()
		{
		}

		public void LoadPresetData()
		{
		}

		public void Initialize()
		{
		}

		public void ToggleMenu()
		{
		}
	}
}
