/*
 * Runs the character creation screen, keeping the character being edited in param_ and its built
 * model in base_body_. Static accessors and static methods reach these fields through instance_,
 * which Awake sets and OnDestroy clears. Start sets param_ to a clone of the edited save slot or
 * to a cleared new one, initializes the state machine, hooks KeepParamOnComplete to write the
 * result back, and builds the body model. UI callbacks then change param_.parts for SelectedTab
 * and reapply that slot to the selected part, while ChangeParts swaps single parts or rebuilds the
 * whole body. The back key is routed by the active state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.create
{
	/// <summary>
	/// キャラクタークリエイトシーン
	/// </summary>
	[RequireComponent(typeof(Scene))]
	public class CharaCreateScene : MonoBehaviour
	{
		/// <summary>
		/// NEWアイコンゲームオブジェクト名
		/// </summary>
		public const string NEW_ICON_NAME = "CharaCreate_NEW";

		/// <summary>
		///  動くモーション識別値
		/// </summary>
		private static readonly int move_trigger = Animator.StringToHash("MoveTrigger");
		/// <summary>
		/// 立ちモーション識別値
		/// </summary>
		private static readonly int stand_trigger = Animator.StringToHash("Stand1Trigger");
		/// <summary>
		/// リザルトモーション識別値
		/// </summary>
		private static readonly int result_trigger = Animator.StringToHash("BonusResultTrigger");



		// ---------------------------


		/// <summary>
		/// シングルトンインスタンス
		/// </summary>
		static public CharaCreateScene instance_
		{
			get;
			set;
		}


		// ---------------------------

		// シーンの内容をまとめているスクリプト
		// 見た目、入力以外の処理
		[SerializeField]
		private CharacterCreateStateMachineBase state_machine_ = null;
		/// <summary>
		/// Like every static accessor here, this reads through instance_, so it throws
		/// NullReferenceException before Awake or after OnDestroy. CheckInstance only logs that
		/// case.
		/// </summary>
		static public CharacterCreateStateMachineBase StateMachine
		{
			get{ return instance_.state_machine_; }
		}


		// ---------------------------


		/// <summary>
		/// キャラの外観を見せるビュー
		/// </summary>
		[SerializeField]
		private CharaCreateModelView model_view_ = null;
		static public CharaCreateModelView ModelView
		{
			get{ return instance_.model_view_; }
		}

		/// <summary>
		/// キャラクタークリエイトのパラメーターデータ
		/// </summary>
		private CharaCreatePartsParam param_ = null;
		static public CharaCreatePartsParam Param
		{
			get{ return instance_.param_; }
		}

		/// <summary>
		/// 表示している体
		/// </summary>
		private CharaCreatePartsBody base_body_ = null;
		static public CharaCreatePartsBody BaseBody
		{
			get{ return instance_.base_body_; }
		}

		/// <summary>
		/// ショップで選択して表示しているパーツ
		/// </summary>
		private CharaCreateParts shop_parts_ = null;
		static public CharaCreateParts ShopParts
		{
			get{ return instance_.shop_parts_; }
		}

		/// <summary>
		/// ベースの親
		/// </summary>
		private GameObject base_parent_ = null;


		/// <summary>
		/// 選択しているパーツ
		/// </summary>
		private CharaCreateParts selected_parts_ = null;
		static public CharaCreateParts SelectedParts
		{
			get{ return instance_.selected_parts_; }
			private set{ instance_.selected_parts_ = value; }
		}

		/// <summary>
		/// 選択したタブ
		/// </summary>
		private CharaCreatePartsTabs selected_tab_ = CharaCreatePartsTabs.Body;
		static public CharaCreatePartsTabs SelectedTab
		{
			get{ return instance_.selected_tab_; }
			private set{ instance_.selected_tab_ = value; }
		}


		// ---------------------------

		[SerializeField]
		private CharaCreateUIPrefabs ui_prefabs_ = null;
		static public CharaCreateUIPrefabs UIPrefabs
		{
			get{ return instance_.ui_prefabs_; }
		}

		[SerializeField]
		private UIManager ui_mng_ = null;
		static public UIManager UIMng
		{
			get{ return instance_.ui_mng_; }
		}

		/// <summary>
		/// Initialized in Awake, earlier than state_machine_, which is initialized in Start.
		/// </summary>
		[SerializeField]
		private CharacterCreateStateMachineBase main_state_machine_ = null;

		[SerializeField]
		private LerpCameraBackgroundColor main_camera_ = null;
		static public LerpCameraBackgroundColor MainCamera
		{
			get{ return instance_.main_camera_; }
		}

		/// <summary>
		/// Starts on the standing trigger; PartsChangeMotion toggles between this and the move
		/// trigger.
		/// </summary>
		private int now_motion_ = stand_trigger;
		// ---------------------------


		static public void CheckInstance()
		{
			if(instance_ == null)
			{
				Util.LogError("CharacterCreateSceneインスタンスは未生成です。");
			}
		}

		private void Awake()
		{
			// Set first so that the static accessors work for Start and for calls from other
			// objects.
			instance_ = this;
			main_state_machine_.Initialize();
			GameManager.InitCharaShaderValue(Color.white, Color.white, new Color(0.5215f, 0.3196f, 1f));
		}

		// Use this for initialization
		void Start()
		{
			// An index of -1, or a slot with no saved data, starts from a cleared param.
			if(GameManager.GameParam.EditCharaCreateIndex != -1)
			{
				if(CharaCreateDataManager.GetMyData(GameManager.GameParam.EditCharaCreateIndex) != null)
				{
					// Cloning keeps edits out of the saved data until KeepParamOnComplete copies
					// them back.
					param_ = CharaCreateDataManager.GetMyData(GameManager.GameParam.EditCharaCreateIndex).Param.Clone();
				}
				else
				{
					param_ = new CharaCreatePartsParam();
					param_.Clear();
				}
			}
			else
			{
				param_ = new CharaCreatePartsParam();
				param_.Clear();
			}

			state_machine_.Initialize();
			// KeepParamOnComplete ignores every key except Complete.
			state_machine_.StateMachine.open_event_ += KeepParamOnComplete;
			// Builds the model after param_ is chosen; BaseBody stays null until this runs.
			LoadBody(param_);

			// チュートリアル表示
			if(!TutorialManager.IsEndSaveData(Tutorials.CharaCreate))
			{
				UIMng.TutorialRoot.gameObject.SetActive(true);
				// TutorialEnd hides the root and unsubscribes itself, so it runs once for the
				// tutorial shown here.
				TutorialManager.AddEndEvent(TutorialEnd);
				TutorialManager.Show(Tutorials.CharaCreate, UIMng.TutorialRoot, false, TutorialManager.ShowType.Menu);
			}
			
			SoundManager.PlayBGM(BGMDef.Tag.M01_TITLE);
		}

		/// <summary>
		/// 作成完了のステートで、編集したキャラを編集中のスロットへ書き戻して保存する
		/// </summary>
		void KeepParamOnComplete(GameObject target, int key)
		{
			int index = GameManager.GameParam.EditCharaCreateIndex;
			// Writes back only to an existing slot, so a new character (index -1) is not saved
			// here. A fresh clone keeps later edits out of the stored copy.
			if(key == (int)EnumCharacterCreateStateMachine.Complete && index != -1 && CharaCreateDataManager.GetMyData(index) != null)
			{
				CharaCreateDataManager.GetMyData(index).Param = param_.Clone();
				CharaCreateDataManager.Save();
			}
		}

		void TutorialEnd(TutorialManager.TutorialParam target_tutorial)
		{
			UIMng.TutorialRoot.gameObject.SetActive(false);
			TutorialManager.RemoveEndEvent(TutorialEnd);
		}

		private void LoadBody(CharaCreatePartsParam param)
		{
			// ボディの読み込み
			base_parent_ = CharaCreateUtil.LoadCharaCreateModel(param, CharaCreateUtil.UseScene.CharaCreate);
			base_body_ = base_parent_.GetComponentInChildren<CharaCreatePartsBody>();
			// worldPositionStays false keeps the model's local placement under ModelView.
			base_parent_.transform.SetParent(ModelView.transform, false);
		}

		void OnDestroy()
		{
			instance_ = null;
		}

		void Update()
		{
			// In Unity, the Android back button also arrives as KeyCode.Escape.
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				this.PressBackButton();
			}
		}

		private void PressBackButton()
		{
			// Nothing happens while selection is blocked, or when the game canvas handles the back
			// press itself.
			if(!GameManager.IsSelectable()) return;
			if(GameManager.GameCanvas_.PressBackButton()) return;

			// The top-level state asks to exit, the parts shop closes its preview before popping,
			// the color purchase confirm ignores the key, and any other state pops one level.
			if(this.state_machine_.StateMachine.ActiveTargetKey == (int)EnumCharacterCreateStateMachine.CharaCreate)
			{
				this.ExitCharacterCreate();
			}
			else if(this.state_machine_.StateMachine.ActiveTargetKey == (int)EnumCharacterCreateStateMachine.PartsShop)
			{
				// ショップ表示しっぱなしにしない
				this.ChangePartsShopPage(false);
				this.state_machine_.ChangeStatePop();
			}
			else if(this.state_machine_.StateMachine.ActiveTargetKey == (int)EnumCharacterCreateStateMachine.BuyColorConfirm)
			{
				// バックボタン押しても色選択画面は戻らない
			}
			else
			{
				// そのままの戻り
				this.state_machine_.ChangeStatePop();
			}
		}

		/// <summary>
		/// パーツを変更する
		/// </summary>
		static public void ChangeParts(CharaCreatePartsTabs tab, int parts_index, int sub_categoly)
		{
			SelectedTab = tab;
			// SelectedTab is set even for Max, which is then rejected before Param.parts is
			// touched.
			if(tab == CharaCreatePartsTabs.Max) return;
			var body_param = Param.GetPartsParam(CharaCreatePartsTabs.Body);
			// A non-body part cannot be chosen until a body param exists.
			if(body_param == null && tab != CharaCreatePartsTabs.Body)
			{
				Util.LogWarning("CharaCreate:ボディが指定されていない状態で他のパーツは選択できません");
				return;
			}

			// Work happens only if the slot is empty, the index differs, or a body is picked with
			// a head sub-category. Picking the same part again only refreshes the selection below.
			if(Param.parts[(int)tab] == null || Param.parts[(int)tab].parts_index != parts_index || (tab == CharaCreatePartsTabs.Body && sub_categoly != -1))
			{
				if(tab == CharaCreatePartsTabs.Body)
				{
					// ボディの場合は一から読み込む
					Param.parts[(int)tab] = new CharaCreatePartsParam.PartsParam();
					Param.parts[(int)tab].parts_index = (short)parts_index;
					// The whole body model is destroyed and rebuilt from Param, and the current
					// motion trigger is fired again on the new animator.
					Destroy(instance_.base_parent_);
					if(sub_categoly != -1)
					{
						Param.head_type = (ushort)sub_categoly;
					}
					instance_.LoadBody(Param);
					instance_.UpdateMotion();
				}
				else if(BaseBody != null)
				{
					// その他のパーツは今の体に着脱する
					if(Param.parts[(int)tab] == null)
						Param.parts[(int)tab] = new CharaCreatePartsParam.PartsParam();
					Param.parts[(int)tab].parts_index = (short)parts_index;
					// A newly chosen part starts unmirrored.
					Param.parts[(int)tab].SetFlag(CharaCreatePartsParam.PartsParam.UniqueFlags.REVERSE_SCALE, false);

					// カラーの変更がなければそのままにしておく、一応所持及び限定を確かめる
					// 変更したカラーがあれば限定なのでチェック
					if(parts_index != -1)
					{
						bool buy_flag = SaveDataManager.PlayData.IsPartsFlag(PlayDataParam.PartsSaveFlags.Buy, CharaCreatePartsParam.GetTabsToRegion(tab), Param.parts[(int)tab].parts_index, Param.parts[(int)tab].color_index);
						CharaCreatePartsAdvanceParams advance_param = CharaCreateParams.GetPartsAdvanceParam(CharaCreatePartsParam.GetTabsToRegion(tab));
						// If the current color is not owned or is past this part's variation
						// count, the first owned color is chosen instead. Example: color_index 3
						// with a count of 3 is out of range; if colors 0 and 1 are owned, the loop
						// stops at 0. If no color is owned, the index is left unchanged.
						if(buy_flag == false || (Param.parts[(int)tab].color_index >= advance_param.param[parts_index].color_veriation_count))
						{
							//　とった覚えがないので初期値もしくは何らかの問題が発生した時、何かしら所持している色で書き換える
							for(int j = 0; j < advance_param.param[Param.parts[(int)tab].parts_index].color_veriation_count; ++j)
							{
								if(SaveDataManager.PlayData.IsPartsFlag(PlayDataParam.PartsSaveFlags.Buy, CharaCreatePartsParam.GetTabsToRegion(tab), Param.parts[(int)tab].parts_index, j))
								{
									Param.parts[(int)tab].color_index = (sbyte)j;
									break;
								}
							}
						}

					}
					BaseBody.ChangeParts(Param.parts[(int)tab], tab);
				}
			}

			if(BaseBody != null)
			{
				// Runs for every accepted tab, so SelectedParts follows the tab even when nothing
				// changed. A missing part sets SelectedParts to null and leaves the UI as it is.
				CharaCreateParts target = BaseBody.FindParts(tab);
				if(target)
				{
					UIMng.UIMain.ChangeParts(target);
				}
				SelectedParts = target;
			}
		}

		/// <summary>
		/// タブを変更する
		/// </summary>
		static public void ChangeTab(CharaCreatePartsTabs tab)
		{
			if(tab == CharaCreatePartsTabs.Max) return;

			SelectedTab = tab;
			if(BaseBody)
			{
				// Unlike ChangeParts, the UI is told about the selection even when FindParts
				// returns null.
				SelectedParts = BaseBody.FindParts(tab);
				UIMng.UIMain.ChangeParts(SelectedParts);
			}
		}

		/// <summary>
		/// パーツを検索する
		/// </summary>
		static public CharaCreateParts FindParts(CharaCreatePartsTabs region)
		{
			if(BaseBody == null)
			{
				return null;
			}

			if(region == CharaCreatePartsTabs.Body)
			{
				// The body tab maps to the body's SiblingParts instead of a FindParts lookup.
				return BaseBody.SiblingParts;
			}
			else
			{
				return BaseBody.FindParts(region);
			}
		}


		public void ChangePartsShopPage(bool enable)
		{
			if(BaseBody != null)
				BaseBody.gameObject.SetActive(enable == false);
			if(ShopParts != null && enable == false)
				Destroy(shop_parts_.gameObject);

			// ModelView goes back to its local origin in both cases.
			ModelView.transform.localPosition = new Vector3(0, 0, 0);
		}

		public void SelectPartsShopParts(CharaCreatePartsSharedInfo info)
		{
			// Only one preview part is kept; the old one is destroyed before a new one is loaded.
			if(ShopParts)
			{
				Destroy(shop_parts_.gameObject);
			}

			if(info != null)
			{
				shop_parts_ = CharaCreateUtil.LoadParts(info.region, info.parts_index);
				if(shop_parts_ != null)
				{
					// ショップ内で使いもんにならないのでデフォルト値で生成
					shop_parts_.Property.symmetry_ = false;
					shop_parts_.ChangeColor(info.color_index);
					
					shop_parts_.transform.SetParent(ModelView.transform, false);
					if(shop_parts_.SharedInfo.region == CharaCreatePartsRegion.Body)
					{
						// Body previews are raised 0.25 units inside ModelView and every other
						// region 0.75 units.
						shop_parts_.transform.Translate(new Vector3(0, 0.25f, 0));
					}
					else
					{
						shop_parts_.transform.Translate(new Vector3(0, 0.75f, 0));
						
						if(shop_parts_.SharedInfo.region == CharaCreatePartsRegion.Hair)
						{
							// Hair regions get a dummy head parented to the preview, so destroying
							// the preview removes the head too.
							GameObject dummy_head = GameObject.Instantiate(CharaCreateParams.DummyHeadRes) as GameObject;
							dummy_head.transform.SetParent(shop_parts_.transform, false);
						}
						else if(shop_parts_.SharedInfo.region == CharaCreatePartsRegion.Hair_Front || shop_parts_.SharedInfo.region == CharaCreatePartsRegion.Hair_Parts)
						{
							GameObject dummy_head = GameObject.Instantiate(CharaCreateParams.DummyHeadHairPartsRes) as GameObject;
							dummy_head.transform.SetParent(shop_parts_.transform, false);
						}
					}
				}

				// The shop UI is updated even if LoadParts returned null; a null info clears it.
				UIMng.PartsShop.ChangeParts(info);
			}
			else
			{
				UIMng.PartsShop.ChangeParts(null);
			}
		}


		/// <summary>
		/// パーツを拡大する
		/// </summary>
		public void PartsUpScaleIndex()
		{
			if(SelectedParts == null || BaseBody == null) return;

			// Scale, rotation and move indices are signed around 0 and must stay strictly inside
			// plus or minus the rank count. Example: with 5 scale ranks the index runs from -4 to
			// 4; at 4, 4+1>=5 stops the increase.
			if(param_.parts[(int)SelectedTab].scale_index + 1 >= CharaCreatePartsProperty.ScaleRanks().Length)
			{
				// 終点
				return;
			}

			param_.parts[(int)SelectedTab].scale_index++;
			// Reapplies the whole slot to the selected part, measured against BaseBody.
			SelectedParts.UpdatePartsParam(param_.parts[(int)SelectedTab], BaseBody);
		}

		/// <summary>
		/// パーツを縮小する
		/// </summary>
		public void PartsDownScaleIndex()
		{
			if(SelectedParts == null || BaseBody == null) return;

			if(param_.parts[(int)SelectedTab].scale_index - 1 <= -CharaCreatePartsProperty.ScaleRanks().Length)
			{
				// 終点
				return;
			}

			param_.parts[(int)SelectedTab].scale_index--;
			SelectedParts.UpdatePartsParam(param_.parts[(int)SelectedTab], BaseBody);
		}

		/// <summary>
		/// パーツを左回転させる
		/// </summary>
		public void PartsLeftRotationIndex()
		{
			if(SelectedParts == null || BaseBody == null) return;

			// Left rotation raises rotate_index and right rotation lowers it, within the
			// RotationRanks bounds.
			if(param_.parts[(int)SelectedTab].rotate_index + 1 >= CharaCreatePartsProperty.RotationRanks().Length)
			{
				// 終点
				return;
			}

			param_.parts[(int)SelectedTab].rotate_index++;
			SelectedParts.UpdatePartsParam(param_.parts[(int)SelectedTab], BaseBody);
		}

		/// <summary>
		/// パーツを右回転させる
		/// </summary>
		public void PartsRightRotationIndex()
		{
			if(SelectedParts == null || BaseBody == null) return;

			if(param_.parts[(int)SelectedTab].rotate_index - 1 <= -CharaCreatePartsProperty.RotationRanks().Length)
			{
				// 終点
				return;
			}

			param_.parts[(int)SelectedTab].rotate_index--;
			SelectedParts.UpdatePartsParam(param_.parts[(int)SelectedTab], BaseBody);
		}
		public void PartsLeftMoveIndex()
		{
			if(SelectedParts == null || BaseBody == null) return;
			
			// Left lowers x_index and right raises it, with the MoveXRanks length as the bound on
			// each side, the same way as scale.
			if(param_.parts[(int)SelectedTab].x_index - 1 <= -CharaCreatePartsProperty.MoveXRanks().Length)
			{
				// 終点
				return;
			}
			
			param_.parts[(int)SelectedTab].x_index--;
			SelectedParts.UpdatePartsParam(param_.parts[(int)SelectedTab], BaseBody);
		}
		public void PartsRightMoveIndex()
		{
			if(SelectedParts == null || BaseBody == null) return;
			
			if(param_.parts[(int)SelectedTab].x_index + 1 >= CharaCreatePartsProperty.MoveXRanks().Length)
			{
				// 終点
				return;
			}
			
			param_.parts[(int)SelectedTab].x_index++;
			SelectedParts.UpdatePartsParam(param_.parts[(int)SelectedTab], BaseBody);
		}
		public void PartsUpMoveIndex()
		{
			if(SelectedParts == null || BaseBody == null) return;
			
			// Up raises y_index and down lowers it, within the MoveYRanks bounds.
			if(param_.parts[(int)SelectedTab].y_index + 1 >= CharaCreatePartsProperty.MoveYRanks().Length)
			{
				// 終点
				return;
			}
			
			param_.parts[(int)SelectedTab].y_index++;
			SelectedParts.UpdatePartsParam(param_.parts[(int)SelectedTab], BaseBody);

		}
		public void PartsDownMoveIndex()
		{
			if(SelectedParts == null || BaseBody == null) return;
			
			if(param_.parts[(int)SelectedTab].y_index - 1 <= -CharaCreatePartsProperty.MoveYRanks().Length)
			{
				// 終点
				return;
			}
			
			param_.parts[(int)SelectedTab].y_index--;
			SelectedParts.UpdatePartsParam(param_.parts[(int)SelectedTab], BaseBody);
		}

		public void PartsResetIndex()
		{
			if(SelectedParts == null || BaseBody == null) return;

			// Resets all four offsets to 0 and clears mirroring, leaving the chosen part and color
			// unchanged.
			param_.parts[(int)SelectedTab].x_index = 0;
			param_.parts[(int)SelectedTab].y_index = 0;
			param_.parts[(int)SelectedTab].rotate_index = 0;
			param_.parts[(int)SelectedTab].scale_index = 0;
			param_.parts[(int)SelectedTab].SetFlag(CharaCreatePartsParam.PartsParam.UniqueFlags.REVERSE_SCALE, false);
			SelectedParts.UpdatePartsParam(param_.parts[(int)SelectedTab], BaseBody);
		}

		public void PartsReverse()
		{
			if(SelectedParts == null || BaseBody == null) return;

			// Flips the mirror flag from its current value.
			param_.parts[(int)SelectedTab].SetFlag(CharaCreatePartsParam.PartsParam.UniqueFlags.REVERSE_SCALE, param_.parts[(int)SelectedTab].IsEnableFlag(CharaCreatePartsParam.PartsParam.UniqueFlags.REVERSE_SCALE) == false);
			SelectedParts.UpdatePartsParam(param_.parts[(int)SelectedTab], BaseBody);
		}


		/// <summary>
		/// モーションスピードを変更する
		/// </summary>
		public void ChangeMotSpeed()
		{
			if(BaseBody != null)
			{
				// Any speed other than 1 resumes at 1, and speed 1 pauses at 0; the button sprite
				// is switched to match.
				if(BaseBody.parent_animator_.speed != 1f)
				{
					BaseBody.parent_animator_.speed = 1f;
					UIMng.ChangeMotion.sprite = UIPrefabs.ModelMotionStop;
				}
				else
				{
					BaseBody.parent_animator_.speed = 0f;
					UIMng.ChangeMotion.sprite = UIPrefabs.ModelMotionPlay;
				}
			}
		}

		/// <summary>
		/// モーションを変更する
		/// </summary>
		public void PartsChangeMotion()
		{
			if(SelectedParts == null || BaseBody == null) return;
			if(BaseBody.parent_animator_ == null) return;

			// Stand and move alternate, and from the result motion the next press goes back to
			// stand.
			if(now_motion_ == stand_trigger)
			{
				now_motion_ = move_trigger;
			}
			else if(now_motion_ == move_trigger)
			{
				now_motion_ = stand_trigger;
			}
			else
			{
				now_motion_ = stand_trigger;
			}

			UpdateMotion();
		}

		/// <summary>
		/// リザルトモーション
		/// </summary>
		public void PartsChangeMotionResult()
		{
			if(SelectedParts == null || BaseBody == null) return;
			if(BaseBody.parent_animator_ == null) return;

			// The result motion makes the animator run even if it was paused.
			BaseBody.parent_animator_.speed = 1;
			now_motion_ = result_trigger;

			UpdateMotion();
		}

		private void UpdateMotion()
		{
			if(BaseBody != null)
			{
				// Also called after ChangeParts rebuilds the body, so the new model plays the
				// current motion.
				BaseBody.parent_animator_.SetTrigger(now_motion_);
			}
		}

		/// <summary>
		/// パーツのカラーを変更する
		/// </summary>
		public void PartsChangeColor(int tab, int index)
		{
			if(BaseBody == null) return;

			// tab is a raw index into param_.parts, and the color is stored in param_ even when no
			// matching part model is found.
			param_.parts[tab].color_index = (sbyte)index;
			CharaCreateParts cr = BaseBody.FindParts((CharaCreatePartsTabs)tab);
			if(cr != null)
			{
				cr.UpdatePartsParam(param_.parts[tab], BaseBody);
			}
		}

		/// <summary>
		/// キャラクタークリエイト終了確認ダイアログ表示
		/// </summary>
		public void ExitCharacterCreate()
		{
			// Only a yes answer has a callback; it goes to StageSelect without writing param_
			// back.
			GameManager.GameCanvas_.ConfirmCommonUI.Open(ExitDecideEvent, null, "MSG_TXT_CHARA_CREATE_EXIT_CONFIRM", "MSG_UI_COM_YES", "MSG_UI_COM_NO", true);
		}
		public void ExitDecideEvent(ConfrimationUI ui)
		{
			GameManager.ChangeScene(SceneTags.StageSelect);
		}

		/// <summary>
		/// 名前入力用のステートに変更する
		/// </summary>
		public void ChangeInputNameState()
		{
			// Name input opens only once a body model exists.
			if(base_body_ == null)
				return;

			state_machine_.ChangeStateNameInputOverWrite();
		}


		/// <summary>
		/// 子にある使えなくなるだろうNEWアイコンを消す
		/// </summary>
		static public void RemoveChildNewIcon(Transform parent, CharaCreatePartsSharedInfo info = null)
		{
			// info無しtabの開け閉めにもチェック入る様になった
			if(info != null)
			{
				// The new-open record is cleared first, even when parent is null.
				CharaCreateParams.RemoveNewOpenParts(info);
			}

			if(parent == null) return;

			for(int i = 0; i < parent.childCount; ++i)
			{
				// Icons are found by the name that AddChildNewIcon gives them, and only the first
				// match is destroyed.
				if(Util.StringEqual(parent.GetChild(i).name, NEW_ICON_NAME))
				{
					Destroy(parent.GetChild(i).gameObject);
					return;
				}
			}
		}

		/// <summary>
		/// 子にNEWアイコンが無ければ作成する
		/// </summary>
		static public void AddChildNewIcon(Transform parent)
		{
			if(parent == null) return;
			
			// The name check means repeated calls add at most one icon to the same parent.
			for(int i = 0; i < parent.childCount; ++i)
			{
				if(Util.StringEqual(parent.GetChild(i).name, NEW_ICON_NAME))
				{
					return;
				}
			}

			// 無ければ生成
			GameObject obj = GameObject.Instantiate(UIPrefabs.NewIcon) as GameObject;
			obj.name = NEW_ICON_NAME;
			obj.transform.SetParent(parent, false);
		}
	}
}
