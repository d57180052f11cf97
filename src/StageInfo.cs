using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using app.main;

namespace app
{
	/// <summary>
	/// The stage info panel (stage select, and the main game's retry): Setup shows the stage, its
	/// mission, stars and high scores, the boost items and the puck in use, and arms the play
	/// button. Play starts on the release of a press (the button's and the high score frame's
	/// pointer events): stage select goes to the main game, the main game restarts the stage.
	/// It also hands out the boost item, puck and locked-puck pictures (static).
	/// </summary>
	public class StageInfo : UiBehaviour
	{
		private const string PUCK_ICON_REFERENCE_PATH = "char/puck/PuckIconReference";
		// 押下中のボタンの大きさ
		private static readonly Vector3 PRESSED_SCALE = new Vector3(0.9f, 0.9f, 1.0f);

		[SerializeField]
		private NumberText stage_no_text_ = null;
		[SerializeField]
		private Text mission_text_ = null;
		/// <summary>
		/// The lit stars, one for each rank reached (rank 2 lights the first two).
		/// </summary>
		[SerializeField]
		private Image[] rank_on_ = new Image[0];
		[SerializeField]
		private HiScoreFrame hi_score_frame_ = null;
		[SerializeField]
		private Image chara_pic_ = null;
		[SerializeField]
		private BoostItem boost_item_ = null;
		[SerializeField]
		private Button play_button_ = null;

		/// <summary>
		/// Boost item pictures, indexed by BoostItemID: off (not chosen) and on (chosen).
		/// </summary>
		[SerializeField]
		private Sprite[] boost_item_off_sprites_ = new Sprite[(int)BoostItemID.NUM];
		[SerializeField]
		private Sprite[] boost_item_on_sprites_ = new Sprite[(int)BoostItemID.NUM];
		[SerializeField]
		private Sprite locked_chara_sprite_ = null;

		/// <summary>
		/// The panel whose pictures the static getters hand out: the last one awoken.
		/// </summary>
		private static StageInfo sprite_source_ = null;
		private static SpriteReference puck_icons_ = null;
		/// <summary>
		/// Pictures of the created characters, by slot, with the parameters they were taken from;
		/// an edited slot is taken again.
		/// </summary>
		private static Dictionary<int, KeyValuePair<CharaCreatePartsParam, Sprite>> chara_create_sprites_ = new Dictionary<int, KeyValuePair<CharaCreatePartsParam, Sprite>>();

		// ボタン連打対策
		private bool is_selectable_ = false;
		private bool is_pressed_ = false;

		public BoostItem BoostItem_
		{
			get { return boost_item_; }
		}

		private void Awake()
		{
			sprite_source_ = this;
		}

		public override void Open()
		{
			base.Open();
			// Coming back from the life shop (or any panel stacked over this one) may play again.
			is_selectable_ = true;
			is_pressed_ = false;
		}

		/// <summary>
		/// Shows stage stage_no (1-based) and makes it the stage to play.
		/// </summary>
		public void Setup(int stage_no)
		{
			int stage_idx = stage_no - 1;
			GameManager.GameParam.SetPlayStage(stage_idx);

			if (stage_no_text_)
			{
				stage_no_text_.Value = stage_no;
			}
			if (mission_text_)
			{
				mission_text_.text = MainStageParam.GetMissionText(stage_idx);
			}
			uint rank = SaveDataManager.PlayData.GetRank(stage_idx);
			for (int i = 0; i < rank_on_.Length; ++i)
			{
				if (rank_on_[i])
				{
					rank_on_[i].gameObject.SetActive(rank > i);
				}
			}
			if (hi_score_frame_)
			{
				hi_score_frame_.Setup(stage_idx);
			}
			if (chara_pic_)
			{
				chara_pic_.sprite = GetCharaSprite((int)GameManager.GameParam.UsePlayer, GameManager.GameParam.UseCharaCreateIndex);
			}
			// 選択を戻して、使えるものを決め直す
			if (boost_item_)
			{
				boost_item_.ReStart();
			}
			if (play_button_)
			{
				play_button_.interactable = true;
				play_button_.transform.localScale = Vector3.one;
			}
			is_selectable_ = true;
			is_pressed_ = false;
		}

		/// <summary>
		/// Play pressed: shows the button pressed until the release.
		/// </summary>
		public void OnButtonDownGameStart()
		{
			if (!Enable || !is_selectable_ || !GameManager.IsSelectable())
			{
				return;
			}
			is_pressed_ = true;
			if (play_button_)
			{
				play_button_.transform.localScale = PRESSED_SCALE;
			}
		}

		/// <summary>
		/// Play released after a press: starts the stage once.
		/// </summary>
		public void OnButtonUpGameStart()
		{
			if (!is_pressed_)
			{
				return;
			}
			is_pressed_ = false;
			if (play_button_)
			{
				play_button_.transform.localScale = Vector3.one;
			}
			if (!Enable || !is_selectable_ || !GameManager.IsSelectable())
			{
				return;
			}
			is_selectable_ = false;
			SoundManager.PlaySE(SEDef.Tag.SE_UI_TAP, false);

			// Both scenes may be loaded at once, so the running scene decides.
			if (GameManager.NowScene == SceneTags.MainGame && MainGameScene.instance)
			{
				// Spends the boost items and restarts, or opens the life shop
				MainGameScene.instance.RestartStageInfo();
			}
			else if (StageSelectScene.instance_)
			{
				// Spends the boost items and goes to the main game, or opens the life shop
				StageSelectScene.instance_.ChangeSceneBattle();
			}
		}

		/// <summary>
		/// A boost item's picture, chosen (on) or not; null without a panel or picture.
		/// </summary>
		public static Sprite BoostItemSprite(BoostItemID id, bool on)
		{
			if (!sprite_source_)
			{
				return null;
			}
			Sprite[] sprites = on ? sprite_source_.boost_item_on_sprites_ : sprite_source_.boost_item_off_sprites_;
			return (sprites != null && (int)id < sprites.Length) ? sprites[(int)id] : null;
		}

		/// <summary>
		/// The picture of a puck (player_no a PlayerID), or of created character slot
		/// chara_create_index when player_no is puck_create; null when there is none.
		/// </summary>
		public static Sprite GetCharaSprite(int player_no, int chara_create_index)
		{
			if (player_no == (int)PlayerID.puck_create)
			{
				return GetCharaCreateSprite(chara_create_index);
			}
			if (!puck_icons_)
			{
				puck_icons_ = ResourceManager.Load<SpriteReference>(PUCK_ICON_REFERENCE_PATH, ResourceType.puck, ResourceManager.ResExt.asset);
			}
			if (!puck_icons_ || player_no < 0 || player_no >= puck_icons_.sprites.Length)
			{
				return null;
			}
			return puck_icons_.sprites[player_no];
		}

		/// <summary>
		/// The picture of a puck not yet unlocked.
		/// </summary>
		public static Sprite GetLockdCharaSprite()
		{
			return sprite_source_ ? sprite_source_.locked_chara_sprite_ : null;
		}

		/// <summary>
		/// Takes the created character's picture (256 px, as the rescue character's) and keeps it
		/// until the slot is edited; an empty slot has none.
		/// </summary>
		private static Sprite GetCharaCreateSprite(int chara_create_index)
		{
			CharaCreateDataParam data = CharaCreateDataManager.GetMyData(chara_create_index);
			if (data == null || data.Param == null || data.Param.IsNull())
			{
				return null;
			}
			KeyValuePair<CharaCreatePartsParam, Sprite> cached;
			if (chara_create_sprites_.TryGetValue(chara_create_index, out cached) && cached.Key.Equal(data.Param) && cached.Value)
			{
				return cached.Value;
			}
			const int CAPTURE_SIZE = 256;
			Texture2D texture = CharaCreateUtil.CaptureCreateChara(data.Param, CAPTURE_SIZE, CharaCreateUtil.CameraClearType.SolidColorAlpha);
			if (!texture)
			{
				return null;
			}
			Sprite sprite = Sprite.Create(texture, new Rect(0, 0, CAPTURE_SIZE, CAPTURE_SIZE), new Vector2(0.5f, 0.5f));
			chara_create_sprites_[chara_create_index] = new KeyValuePair<CharaCreatePartsParam, Sprite>(data.Param.Clone(), sprite);
			return sprite;
		}
	}
}
