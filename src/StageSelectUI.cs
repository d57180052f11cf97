/*
 * Drives the stage-select screen, which shows stages ten to a page and lets the player move
 * between pages. Moves arrive from flicks, arrow buttons and the slider. Page changes are split
 * into steps: SetPage updates page_ and starts the slide animation, RefreshPage rebuilds the icon
 * page, and Update polls the scroll panel to notice when it has settled. Around that, the screen
 * places the player, rescue and friend icons, and shows a locked "keep out" state or a
 * construction page past the last unlocked page. Start runs the area-complete reward and
 * stage-open coroutines in order, blocking selection until they finish.
 */
namespace app {
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using app.main;

public class StageSelectUI : UiBehaviour, ITouchInput {
	/// <summary>
	/// Stages per page; every page/stage conversion below divides by or takes the remainder of this
	/// value.
	/// </summary>
	public const int PAGE_ICON_NUM = 10;

	[SerializeField]
	RectTransform scroll_panel_;

	/// <summary>
	/// Scroll panel x from the previous frame; Update compares it with the current x to detect when
	/// the slide has come to rest.
	/// </summary>
	float scroll_panel_x_old_;
	/// <summary>
	/// Consecutive frames with an unchanged panel x; OnPageMoveIn_ fires once when this reaches 2
	/// with x at 0.
	/// </summary>
	int scroll_panel_same_count_;

	[SerializeField]
	RectTransform icon_page_prefab_;

	[SerializeField]
	Slider slider_;
	[SerializeField]
	const float SLIDER_MOVE_RATE = 0.8f;	// スライダーの移動比（移動距離の割合）
	const float SLIDER_MOVE_NEAR = 0.01f;	// 指定位置に移動したとみなす差分
	/// <summary>
	/// Frames the area-ranking badge stays hidden after a page move before Update may show it
	/// again.
	/// </summary>
	const int AREARANKING_HIDECNT = 5;
	/// <summary>
	/// Longer hidden delay used when Start finds the local user newly holds this page's ranking.
	/// </summary>
	const int AREARANKING_UPDATE_HIDECNT = 45;
	[SerializeField]
	NumberText slider_stage_no_;
	[SerializeField]
	Image slider_stage_no_frame_;

	[SerializeField]
	FacebookIcon user_icon_prefab_;
	[SerializeField]
	RescueIcon rescue_icon_prefab_;

	/// <summary>
	/// Friend icon per user id, created by RefreshFriendIcon and reparented onto stage icons by
	/// RefreshPage.
	/// </summary>
	Dictionary<string, FacebookIcon> friend_icons_ = new Dictionary<string, FacebookIcon>();
	/// <summary>
	/// Stage index to the user ids of friends whose current stage is that index.
	/// </summary>
	Dictionary<int, List<string>> friend_current_stage_list_ = new Dictionary<int, List<string>>();

	[SerializeField]
	Animator keep_out_ui_;
	/// <summary>
	/// Set while the displayed page is the locked page; RefreshPage then hides the arrows and the
	/// player and friend icons.
	/// </summary>
	bool is_keep_out_;

	FacebookIcon player_icon_;
	RescueIcon rescue_icon_;

	[SerializeField]
	Transform playerplace_right_;
	[SerializeField]
	Transform playerplace_left_;
	[SerializeField]
	Transform playerplace_right2_;
	[SerializeField]
	Transform playerplace_left2_;
	[SerializeField]
	Transform rescueplace_right_;
	[SerializeField]
	Transform rescueplace_left_;
	[SerializeField]
	Transform rescueplace_right2_;
	[SerializeField]
	Transform rescueplace_left2_;

	[SerializeField]
	Button chara_select_btn_;
	[SerializeField]
	Image chara_select_pic_;

	[SerializeField]
	GameObject login_bonus_guard_;
	[SerializeField]
	GameObject chara_select_guard_;

	/// <summary>
	/// Gates touch input through IsPause and IsTouchInputProcess; cleared by Close and by slider
	/// drags.
	/// </summary>
	bool is_selectable_;

	/// <summary>
	/// While stage_no_disp_cnt is above zero, input becomes selectable again once the count drops
	/// below this value.
	/// </summary>
	int stage_wait_ = 8;
	/// <summary>
	/// Frames left to show the slider's stage-number frame; OnChangeValueScrollBar sets it to 10.
	/// </summary>
	int stage_no_disp_cnt = 0;
	int playable_stage_idx_ = 0;
	/// <summary>
	/// Logical target page; page_disp_ is the page whose icons are actually built, and the two
	/// differ while a slide is in flight.
	/// </summary>
	int page_;
	int page_old_;
	/// <summary>
	/// Page currently built into icon_page_; -1 after Start so the first SetPage always builds the
	/// page.
	/// </summary>
	int page_disp_;
	int page_max_;
	/// <summary>
	/// Target slider value that Coroutine_ScrollBarMove eases toward.
	/// </summary>
	float slider_value_aim_;

	StageIconPage icon_page_;
	StageIcon clear_icon_;
	StageIcon open_icon_;

	Animator animator_;

	[SerializeField]
	Button button_move_right_;
	[SerializeField]
	Button button_move_left_;
	[SerializeField]
	RectTransform all_stage_cleared_ui_;
	[SerializeField]
	RectTransform construction_ui_;
	[SerializeField]
	Image construction_bg_;

	bool is_construction_;
	bool started_;
	/// <summary>
	/// When set, the next RefreshPage that shows the player instantiates a new player icon.
	/// </summary>
	bool player_vanish_;
	bool show_ad_;

	[SerializeField]
	UiBehaviour arearanking_;
	[SerializeField]
	GameObject arearanking_effect_;
	/// <summary>
	/// Frames left before the area-ranking badge may appear; Update decrements it only while logged
	/// in and not on the locked or construction page.
	/// </summary>
	int arearanking_hidecnt_;
	/// <summary>
	/// Pending ranking-win celebration; the reward and stage-open coroutines wait for Update to
	/// clear it.
	/// </summary>
	bool arearanking_update_;
	bool arearanking_disp_;
	int arearanking_page_ = -1;

	/**
	 * アクセサ
	 */
	int ScrollPageMax{
		// Last page the slider can reach, computed by RefreshPagePange from the unlock level.
		get{ return this.page_max_; }
	}

	int PlayerPage {
		// Page holding the player's current stage, for example stage index 23 is on page 2.
		get{ return PlayerStageIdx / PAGE_ICON_NUM; }
	}

	int StageMaxPage {
		// Last page that holds any stage; with 200 stages, (200 - 1) / 10 gives 19.
		get{ return (GameManager.StageNum -1) / PAGE_ICON_NUM; }
	}

	int PlayerStageIdx{
		// Current stage index capped to the last stage, so a save past the final stage still maps
		// onto an existing icon.
		get{ return Mathf.Min(SaveDataManager.CurrentStageIdx, GameManager.StageNum -1); }
	}

	int OpenEventPage{
		// Page of the stage whose opening is being presented.
		get{ return OpenEventStageIdx / PAGE_ICON_NUM; }
	}

	int OpenEventStageIdx{
		// The stage just cleared, one before the current one, clamped into the valid range; with
		// current index 20 it is 19, on page 1.
		get{ return Mathf.Clamp(SaveDataManager.CurrentStageIdx -1, 0, GameManager.StageNum-1); }
	}

	Animator CachedAnimator{
		get{ return this.animator_ ?? (this.animator_ = this.GetComponent<Animator>()); }
	}

	public bool ReqMovePlayerPage_ForOpen{
		get; set;
	}

	public bool NextStageOpen {
		get; set;
	}
	public bool NextStageOpenBackup {
		get; private set;
	}

	public bool AreaComplate{
		get; set;
	}

	public bool IsUnlockPage(){
		// Unlock page is five pages per level, counting from level 0: level 0 gives page 5 and
		// level 1 gives page 10. It returns true only when page_ is that page and the player's
		// page has reached it.
		int unlock_page = (SaveDataManager.UnlockStageLv +1) * 5;
		Util.Log("IsUnlockPage():"+unlock_page+"/"+PlayerPage+"/"+page_);
		return (unlock_page == page_ && !(PlayerPage < page_));
	}

	/// <summary>
	/// Sums each user's rank over the page's ten stages and returns the user id with the smallest
	/// total. Only users with play data whose current stage lies past the page count. If nobody
	/// qualifies, the result is an empty string.
	/// </summary>
	string MakeAreaRanking(int page) {
		int begin = page * PAGE_ICON_NUM;
		int end = begin + PAGE_ICON_NUM;

		Dictionary<string, int> rankings = new Dictionary<string, int>();
		for (int stage_idx = begin; stage_idx < end; stage_idx++) {
			List<HiScoreFrame.RankingData> list = HiScoreFrame.MakeRankng(stage_idx);
			foreach (HiScoreFrame.RankingData d in list) {
				if (!NetworkManager.PlayDatas.ContainsKey(d.userid)) {
					continue;
				}
				if (NetworkManager.PlayDatas[d.userid].CurrentStageIdx < end) {
					continue;
				}
				if (rankings.ContainsKey(d.userid)) {
					rankings[d.userid] += d.rank;
				} else {
					rankings[d.userid] =  d.rank;
				}
			}
		}

		// On equal totals the earlier key is kept, unless the tying key is the local user, who
		// then takes the win.
		string winner = string.Empty;
		int win_rank= -1;
		foreach (string key in rankings.Keys) {
			if (win_rank < 0 || win_rank > rankings[key] ) {
				win_rank = rankings[key];
				winner = key;
			} else if (win_rank == rankings[key] && key == NetworkManager.Me.UserId) {
				win_rank = rankings[key];
				winner = key;
			}
		}
		// Records which page the result belongs to.
		arearanking_page_ = page;
		return winner;
	}

	/// <summary>
	/// Rebuilds everything for page_, in order: slider range and position, icons, locked state,
	/// then the side markers.
	/// </summary>
	public void Refresh() {
		RefreshPagePange(page_);
		RefreshPage();
		RefreshKeepOut();
		RefreshScrollBar(page_);
	}

	public void RefreshCurrentPage(){
		page_ = PlayerPage;
		this.Refresh();
	}

	/// <summary>
	/// Toggles the GameObject and also every child Image, Animator and Behaviour, so the icon is
	/// fully hidden or shown.
	/// </summary>
	public void EnablePlayerIcon(bool enable) {
		player_icon_.gameObject.SetActive(enable);
		foreach(Image img in player_icon_.GetComponentsInChildren<Image>()) img.enabled = enable;
		foreach(Animator obj in player_icon_.GetComponentsInChildren<Animator>()) obj.enabled = enable;
		foreach(Behaviour obj in player_icon_.GetComponentsInChildren<Behaviour>()) obj.enabled = enable;
	}

	/// <summary>
	/// Builds the icons for page_ and places the player, rescue and friend icons on it. It also
	/// sets which arrow buttons show. On the construction page it hides all of these and plays a
	/// popup sound instead.
	/// </summary>
	void RefreshPage() {
		// Construction page: only the left arrow stays, so the player can go back.
		if (is_construction_) {
			if (arearanking_disp_) {
				arearanking_.GetComponent<Animator>().SetTrigger("DeathTrigger");
				arearanking_disp_ = false;
			}
			construction_ui_.gameObject.SetActive(true);
			icon_page_.gameObject.SetActive(false);
			button_move_left_.gameObject.SetActive(true);
			button_move_right_.gameObject.SetActive(false);
			EnablePlayerIcon(false);
			rescue_icon_.gameObject.SetActive(false);
			foreach (string userid in friend_icons_.Keys) {
				friend_icons_[userid].gameObject.SetActive(false);
			}
			SoundManager.PlaySE(SEDef.Tag.SE_UI_WINPOP);
			return;
		}
		construction_ui_.gameObject.SetActive(false);
		icon_page_.gameObject.SetActive(true);
		icon_page_.ResetIcon(page_, is_keep_out_, NextStageOpen);
		page_disp_ = page_;
		// Slot of the player's stage on its page; reused below for the rescue stage's slot.
		int page_stage_idx = PlayerStageIdx % PAGE_ICON_NUM;
		int open_slot;
		int open_stage_no;
		// During the opening event, the player icon sits on the cleared stage's slot and the next
		// slot is set up as the opening stage.
		if (NextStageOpen) {
			// 解放演出
			page_stage_idx = OpenEventStageIdx % PAGE_ICON_NUM;
			clear_icon_ = icon_page_.StageIcons[page_stage_idx];
			open_slot = page_stage_idx + 1;
			// When the cleared stage is the last slot on the page, the newly opened stage wraps to
			// slot 0. For example, on page 2 with open_slot 0, the 1-based open_stage_no is 21.
			if (open_slot >= PAGE_ICON_NUM) open_slot -= PAGE_ICON_NUM;
			open_icon_ = icon_page_.StageIcons[open_slot];
			open_stage_no = (page_disp_ * PAGE_ICON_NUM) + open_slot + 1;
			
			open_icon_.Setup(open_stage_no, true, false);
		}
		
		// The player icon shows on its own page, or on the event page during an opening even if
		// that page differs.
		if ((PlayerPage == page_disp_) || NextStageOpen) {
			if (player_vanish_) {
				player_icon_  = Instantiate(user_icon_prefab_) as FacebookIcon;
				player_icon_.UserInfo = NetworkManager.Me;
				player_vanish_ = false;
			}
			// Shifts the player 40 left when a friend or the rescue marker shares that stage, so
			// the icons don't overlap.
			player_icon_.transform.localPosition = new Vector3((friend_current_stage_list_.ContainsKey(PlayerStageIdx) || RescueManager.IsRescueStageIdx(PlayerStageIdx))?-40:0, -80, 0);
			player_icon_.transform.SetParent(icon_page_.StageIcons[page_stage_idx].transform, false);
			player_icon_.transform.SetAsLastSibling();
			EnablePlayerIcon(true);
		} else {
			EnablePlayerIcon(false);
		}

		rescue_icon_.gameObject.SetActive(false);
		// Only a rescue index above zero is placed; the marker shifts 40 right when it shares the
		// player's stage.
		if (RescueManager.RescueStageIdx > 0) {
			int p = RescueManager.RescueStageIdx / PAGE_ICON_NUM;
			if (p == page_disp_) {
				page_stage_idx = RescueManager.RescueStageIdx % PAGE_ICON_NUM;
				rescue_icon_.transform.localPosition = new Vector3((PlayerStageIdx==RescueManager.RescueStageIdx)?40:0, -80, 0);
				rescue_icon_.transform.SetParent(icon_page_.StageIcons[page_stage_idx].transform, false);
				rescue_icon_.transform.SetAsLastSibling();
				rescue_icon_.gameObject.SetActive(true);
			}
		}

		// Hides every friend icon first, then shows only those whose stage is on this page. Rescue
		// stages are skipped.
		if (NetworkManager.LoggedIn) {
			foreach (string userid in friend_icons_.Keys) {
				friend_icons_[userid].gameObject.SetActive(false);
			}
			for (int i =0; i < PAGE_ICON_NUM; i++) {
				int s_idx = (page_ * PAGE_ICON_NUM) + i;
				if (!RescueManager.IsRescueStageIdx(s_idx) && friend_current_stage_list_.ContainsKey(s_idx)) {
					foreach (string userid in friend_current_stage_list_[s_idx]) {
						// A friend on the player's stage shifts 40 right, mirroring the player's
						// shift to the left.
						friend_icons_[userid].transform.localPosition = new Vector3((PlayerStageIdx==s_idx)?40:0, -80, 0);
						friend_icons_[userid].transform.SetParent(icon_page_.StageIcons[i].transform, false);
						friend_icons_[userid].transform.SetAsLastSibling();
						friend_icons_[userid].gameObject.SetActive(true);
					}
				}
			}
		}

		// Arrows hide at the ends of the range, but on the last page the right arrow returns once
		// all stages are cleared, which leads to the construction page.
		if (!is_keep_out_) {
			if (page_ <= 0) {
				button_move_left_.gameObject.SetActive(false);
			} else {
				button_move_left_.gameObject.SetActive(true);
			}
			if (page_ >= this.ScrollPageMax) {
				button_move_right_.gameObject.SetActive(false);
			} else {
				button_move_right_.gameObject.SetActive(true);
			}
			if (SaveDataManager.IsAllStageCleared && page_ == this.ScrollPageMax) {
				button_move_right_.gameObject.SetActive(true);
			}
		} else {
			// Locked page: hides the player, friends, arrows and the ranking badge.
			EnablePlayerIcon(false);
			foreach (string userid in friend_icons_.Keys) {
				friend_icons_[userid].gameObject.SetActive(false);
			}
			button_move_left_.gameObject.SetActive(false);
			button_move_right_.gameObject.SetActive(false);
			if (arearanking_disp_) {
				arearanking_.GetComponent<Animator>().SetTrigger("DeathTrigger");
				arearanking_disp_ = false;
			}
		}
	}
	
	/// <summary>
	/// The page counts as locked when it is at or past the last reachable page while more stage
	/// pages exist. With the limit at 5 and 20 stage pages, page 5 is locked. Triggers fire only on
	/// a change of state, so the animator isn't retriggered every call.
	/// </summary>
	void RefreshKeepOut() {
		if (this.ScrollPageMax <= page_ && this.ScrollPageMax < this.StageMaxPage) {
			// プレイ可能ではない
			if (!is_keep_out_) {
				keep_out_ui_.SetTrigger("StandTrigger");
				is_keep_out_ = true;
				button_move_left_.gameObject.SetActive(false);
				button_move_right_.gameObject.SetActive(false);
			}
		} else {
			if (is_keep_out_) {
				keep_out_ui_.SetTrigger("DeathTrigger");
				is_keep_out_ = false;
			}
		}
	}
	
	/// <summary>
	/// Instantiates one icon per app friend under this object and files the friend under their
	/// current stage index. Start calls it before the first SetPage so RefreshPage can place the
	/// icons.
	/// </summary>
	public void RefreshFriendIcon() {
		if (NetworkManager.LoggedIn) {
			foreach (string userid in NetworkManager.AppFriends.Keys) {
				FacebookIcon _f_icon = Instantiate(user_icon_prefab_) as FacebookIcon;
				_f_icon.UserInfo = NetworkManager.AppFriends[userid];
				_f_icon.IsPlayer = false;
				_f_icon.transform.SetParent(transform, false);
				friend_icons_[userid] = _f_icon;
				if (NetworkManager.PlayDatas.ContainsKey(userid)) {
					// Creates the stage's list on first use, so several friends on one stage share
					// it.
					if (!friend_current_stage_list_.ContainsKey((int)NetworkManager.PlayDatas[userid].CurrentStageIdx)) {
						friend_current_stage_list_[(int)NetworkManager.PlayDatas[userid].CurrentStageIdx] = new List<string>();
					}
					friend_current_stage_list_[(int)NetworkManager.PlayDatas[userid].CurrentStageIdx].Add(userid);
				}
			}
		}
	}
	
	/// <summary>
	/// A higher page plays the backward slide and a lower page the forward one. Either way the
	/// ranking badge is dismissed and its delay restarts, unless a delay is already counting.
	/// </summary>
	void SetPage(int page_new) {
		if (page_new > page_) {
			CachedAnimator.SetTrigger("MoveBackwardTrigger");
			if (arearanking_hidecnt_ == 0) {
				if (arearanking_disp_) {
					arearanking_.GetComponent<Animator>().SetTrigger("DeathTrigger");
					arearanking_disp_ = false;
				}
				arearanking_hidecnt_ = AREARANKING_HIDECNT;
			}
		} else if (page_new < page_) {
			CachedAnimator.SetTrigger("MoveForwardTrigger");
			if (arearanking_hidecnt_ == 0) {
				if (arearanking_disp_) {
					arearanking_.GetComponent<Animator>().SetTrigger("DeathTrigger");
					arearanking_disp_ = false;
				}
				arearanking_hidecnt_ = AREARANKING_HIDECNT;
			}
		}
		// Rebuilds only if the previous target was never built, as on the first call from Start.
		// Otherwise the new page is built later through OnPageMoveOut.
		if (page_ != page_disp_) {
			RefreshPage();
		}
		page_old_ = page_;
		page_ = page_new;
		RefreshKeepOut();
		// Shows the first stage number of the page, 1-based: page 3 shows 31.
		slider_stage_no_.Value = page_new * PAGE_ICON_NUM +1;
		RefreshScrollBar(page_new);
	}

	/// <summary>
	/// Shows markers toward the player's page and the rescue page. A marker points left when that
	/// page is below the viewed page. When both markers are on one side, the "2" variants are used
	/// instead of the single ones.
	/// </summary>
	void RefreshScrollBar(int page_new) {
		bool left_move = (page_new > PlayerPage);
		bool right_move = (page_new < PlayerPage);
		bool left_rescue = false;
		bool right_rescue = false;
		if (RescueManager.HasRescue) {
			int r_page = RescueManager.RescueStageIdx / PAGE_ICON_NUM;
			left_rescue = (page_new > r_page);
			right_rescue = (page_new < r_page);
		}

		// For example, viewing page 5 with the player on page 2 and rescue on page 3 gives
		// left_count 2, so playerplace_left2_ and rescueplace_left2_ show.
		int left_count = 0;
		int right_count = 0;
		if (left_move) left_count++;
		if (right_move) right_count++;
		if (left_rescue) left_count++;
		if (right_rescue) right_count++;

		playerplace_left_.gameObject.SetActive(left_move && (left_count == 1));
		playerplace_left2_.gameObject.SetActive(left_move && (left_count == 2));
		playerplace_right_.gameObject.SetActive(right_move && (right_count == 1));
		playerplace_right2_.gameObject.SetActive(right_move && (right_count == 2));
		rescueplace_left_.gameObject.SetActive(left_rescue && (left_count == 1));
		rescueplace_left2_.gameObject.SetActive(left_rescue && (left_count == 2));
		rescueplace_right_.gameObject.SetActive(right_rescue && (right_count == 1));
		rescueplace_right2_.gameObject.SetActive(right_rescue && (right_count == 2));
	}

	/// <summary>
	/// Enters the construction page shown past the last reachable page. The ranking badge is
	/// dismissed the same way as in SetPage.
	/// </summary>
	void OpenConstructPage() {
		is_construction_ = true;
		CachedAnimator.SetTrigger("MoveBackwardTrigger");

		if (arearanking_hidecnt_ == 0) {
			if (arearanking_disp_) {
				arearanking_.GetComponent<Animator>().SetTrigger("DeathTrigger");
				arearanking_disp_ = false;
			}
			arearanking_hidecnt_ = AREARANKING_HIDECNT;
		}
	}

	/// <summary>
	/// Leaves the construction page with the forward slide.
	/// </summary>
	void CloseConstructPage() {
		is_construction_ = false;
		CachedAnimator.SetTrigger("MoveForwardTrigger");

		if (arearanking_hidecnt_ == 0) {
			if (arearanking_disp_) {
				arearanking_.GetComponent<Animator>().SetTrigger("DeathTrigger");
				arearanking_disp_ = false;
			}
			arearanking_hidecnt_ = AREARANKING_HIDECNT;
		}
	}

	/// <summary>
	/// Builds the new page_ once the old page has slid out.
	/// </summary>
	public void OnPageMoveOut(){
		RefreshPage();
	}

	public void OnPageMoveStart(){
		SoundManager.PlaySE(SEDef.Tag.SE_FLICK1);
	}

	public void OnPageMoveIn(){
	}

	/// <summary>
	/// Runs when Update sees the panel at rest at x 0; opens the unlock prompt on the unlock page.
	/// </summary>
	void OnPageMoveIn_(){
		if (IsUnlockPage()) {
			StageSelectScene.instance_.OpenStageUnlock();
		}
	}

	/// <summary>
	/// Eases the slider toward slider_value_aim_, then keeps the stage-number frame up for half a
	/// second.
	/// </summary>
	IEnumerator Coroutine_ScrollBarMove() {
		slider_stage_no_frame_.gameObject.SetActive(true);
		float diff = slider_value_aim_ - slider_.value;
		while (Mathf.Abs(diff) > SLIDER_MOVE_NEAR) {
			// Each frame covers 80% of the remaining gap. From 0 to 0.4 the gap shrinks 0.08,
			// 0.016, 0.0032 and stops after three frames.
			slider_.value += diff * SLIDER_MOVE_RATE;
			diff = slider_value_aim_ - slider_.value;
			yield return null;
		}
		slider_.value = slider_value_aim_;
		// The wait ignores time scale, so it still runs while the game is time-scaled.
		yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(0.5f));
		slider_stage_no_frame_.gameObject.SetActive(false);
	}

	/// <summary>
	/// Sets the reachable range from the unlock level and jumps the slider to the page without
	/// easing.
	/// </summary>
	void RefreshPagePange(int page) {
		// Fifty stages per level, capped at the last stage: level 0 with 200 stages gives index
		// 50.
		playable_stage_idx_ = Mathf.Min((SaveDataManager.UnlockStageLv +1) * 50, GameManager.StageNum -1);
		// Integer division runs before CeilToInt, so index 50 gives page 5, and 59 would also give
		// 5.
		page_max_ = Mathf.CeilToInt(playable_stage_idx_ / PAGE_ICON_NUM);
		// Adds 0.00001 so that ScrollPageMax times the value, truncated in OnChangeValueScrollBar,
		// lands on the page and not one below through float rounding. Page 2 of 5 gives 0.40001.
		slider_.value = slider_value_aim_ = Mathf.Clamp01(((float)page / (float)this.ScrollPageMax) + 0.00001f);
		slider_.minValue = 0f;
		slider_.maxValue = 1f;
	}

	/**
	 * UiBehaviour
	 */
	public override void Open() {
		// Re-enables input and the character picture each time the screen opens. It refreshes only
		// after Start has built the icon page and icons.
		base.Open();
		this.Enable = true;
		// ボタン連打対策
		is_selectable_ = true;
		chara_select_pic_.sprite = StageInfo.GetCharaSprite((int)GameManager.GameParam.UsePlayer, GameManager.GameParam.UseCharaCreateIndex);
		ChartboostManager.CacheRewardedVideo(AdsDefine.Location.MainMenu);
		// Before Start has run, icon_page_ and the icons don't exist yet.
		if(this.started_){
			this.Refresh();
		}
	}
	
	public override void Close() {
		base.Close();
	
		this.Enable = false;
		is_selectable_ = false;
	}

	/// <summary>
	/// Builds the screen: icon page, start page, player and rescue icons, friends, and the first
	/// page. It then starts the area-complete reward or the stage-open presentation, blocking scene
	/// selection until they end.
	/// </summary>
	void Start () {
		TouchInputManager.instance_.RegisterTouchInput(this);

		RectTransform prefab = Instantiate(icon_page_prefab_) as RectTransform;
		prefab.SetParent(scroll_panel_.transform, false);

		// Start page priority: the opening-event page, else the last played stage's page, else the
		// player's page.
		int start_page = PlayerPage;
		NextStageOpenBackup = NextStageOpen;
		if (SaveDataManager.IsAllStageCleared) {
			NextStageOpen = false;
		}
		// With all stages cleared, the opening event is dropped, but NextStageOpenBackup still
		// triggers the stage-open coroutine.
		if (NextStageOpen) {
			clear_icon_ = null;
			open_icon_ = null;
			start_page = OpenEventPage;
		} else if (0 <= StageSelectScene.LastPlayStage) {
			start_page = StageSelectScene.LastPlayStage / PAGE_ICON_NUM;
		}
		page_ = start_page;
		page_old_ = start_page;
		// -1 forces SetPage to build the start page straight away.
		page_disp_ = -1;
		icon_page_ = prefab.GetComponent<StageIconPage>();
		icon_page_.Setup(page_, NextStageOpen);

		player_icon_  = Instantiate(user_icon_prefab_) as FacebookIcon;
		player_icon_.UserInfo = NetworkManager.Me;
		player_icon_.transform.SetParent(transform, false);
		rescue_icon_ = Instantiate(rescue_icon_prefab_) as RescueIcon;
		rescue_icon_.transform.SetParent(transform, false);

		arearanking_disp_ = false;
		arearanking_.gameObject.SetActive(false);


		arearanking_update_ = false;
		if (NetworkManager.LoggedIn) {
			// The celebration is queued when the local user is first in the new ranking but wasn't
			// in the old one; the longer delay holds the badge back.
			if (NetworkManager.AreaRankings.Count > start_page && NetworkManager.AreaRankingsOld.Count > page_ &&
			    NetworkManager.AreaRankings[page_] == NetworkManager.Me.UserId && NetworkManager.AreaRankingsOld[page_] != NetworkManager.Me.UserId) {
				arearanking_update_  = true;
				arearanking_hidecnt_ = AREARANKING_UPDATE_HIDECNT;
			}
		}

		// Friend icons must exist before SetPage builds the page.
		RefreshFriendIcon();
		RefreshPagePange(start_page);
		// page_ already equals start_page here, so no slide trigger fires.
		SetPage(start_page);
		GeneralAds.ShowAdGamePlay(AdsDefine.Location.MainMenu);

		AreaComplate = false;
		// A page is complete when it hasn't been rewarded before and all ten stages carry the
		// rank-3 bonus flag; one missing flag stops the scan.
		if (!SaveDataManager.PlayData.AreaCompletedPages.Contains((ushort)page_)) {
			AreaComplate = true;
			for (int i = 0; i < PAGE_ICON_NUM; i++) {
				int stage_idx = page_ * PAGE_ICON_NUM + i;
				if (!SaveDataManager.PlayData.IsRank3BonusFlag(stage_idx)) {
					AreaComplate = false;
					break;
				}
			}
		}

		// The reward coroutine chains into the stage-open one itself, so only one is started here.
		if (AreaComplate) {
			StageSelectScene.instance_.SetSelectable(false);
			AreaComplateReward();
		} else if (NextStageOpenBackup) {
			StageSelectScene.instance_.SetSelectable(false);
			StaegOpen();
		}

		started_ = true;
	}

	/// <summary>
	/// Runs each frame: the one-time ad, the slider label timer, construction backdrop fading, the
	/// ranking badge, panel-rest detection and tutorial prompts.
	/// </summary>
	void Update () {
		// Shows the ad once, when no reward or opening presentation is pending.
		if (!AreaComplate && !NextStageOpen && !show_ad_) {
			show_ad_ = true;
			GeneralAds.ShowAdGamePlay(AdsDefine.Location.MainMenu);
		}

		// From 10, input returns on the fourth frame, when the count is 7, and the frame hides
		// after ten frames.
		if (stage_no_disp_cnt > 0) {
			if (stage_no_disp_cnt < stage_wait_) {
				is_selectable_ = true;
			}
			if (--stage_no_disp_cnt <= 0) {
				slider_stage_no_frame_.gameObject.SetActive(false);
			}
		}

		// Eases the backdrop alpha 25% per frame toward 0.75 while the construction page shows, or
		// toward 0. It snaps within 0.001 and deactivates at zero.
		float construc_bg_a = 0f;
		if (construction_ui_.gameObject.activeSelf) {
			construc_bg_a = 0.75f;
		}
		if (construction_bg_.color.a != construc_bg_a) {
			Color color = construction_bg_.color;
			color.a += (construc_bg_a - color.a) * 0.25f;
			if (Mathf.Abs(color.a - construc_bg_a) < 0.001f) color.a = construc_bg_a;
			construction_bg_.gameObject.SetActive(color.a > 0f);
			construction_bg_.color = color;
		}

		// After the delay, the badge appears for page_ once the previous one is inactive or shrunk
		// below 0.01 scale. It uses the precomputed AreaRankings list, not MakeAreaRanking.
		if (NetworkManager.LoggedIn && !is_construction_ && !is_keep_out_ && arearanking_hidecnt_ >= 0) {
			if (arearanking_hidecnt_ > 0) {
				arearanking_hidecnt_--;
			} else if (!arearanking_.gameObject.activeSelf || arearanking_.transform.localScale.x < SLIDER_MOVE_NEAR) {
				if (!arearanking_disp_) {
					string ranking = string.Empty;
					if (NetworkManager.AreaRankings.Count > page_) {
						ranking = NetworkManager.AreaRankings[page_];
					}
					if (!Extensions.IsNullOrEmpty(ranking)) {
						arearanking_.gameObject.SetActive(true);
						arearanking_disp_ = true;
						arearanking_.GetComponent<Animator>().SetTrigger("StandTrigger");
						arearanking_.GetComponent<FacebookIcon>().IsPlayer = false;
						arearanking_.GetComponent<FacebookIcon>().UserInfo = NetworkManager.AllUsers[ranking];
						arearanking_.GetComponent<FacebookIcon>().RefreshIcon();
						// Clearing the flag releases the coroutines waiting on it; the ranking
						// lists are then flipped.
						if (arearanking_update_) {
							SoundManager.PlaySE(SEDef.Tag.SE_OIWAI1);
							SoundManager.PlaySE(SEDef.Tag.SE_CRITICALSMASH1);
							arearanking_effect_.SetActive(true);
							arearanking_update_ = false;
							NetworkManager.AreaRanking_Flip();
						}
					}
				}
			}
		}

		// The panel counts as at rest on the third frame in a row with the same x. Because the
		// count keeps rising past 2, OnPageMoveIn_ fires once per rest.
		if (scroll_panel_x_old_ == scroll_panel_.transform.position.x) {
			if (scroll_panel_same_count_ == 2) {
				if (scroll_panel_.transform.position.x == 0f) {
					OnPageMoveIn_();
				}
			}
			scroll_panel_same_count_++;
		} else {
			scroll_panel_same_count_ = 0;
		}
		scroll_panel_x_old_ = scroll_panel_.transform.position.x;

		StageSelectScene.instance_.PollingRescue();

		// Tutorial prompts only while selection is allowed and no guard is up: character creation
		// first, else the rescue tutorial.
		if (started_ && GameManager.IsSelectable() && !StageSelectScene.instance_.IsGuarding()) {
			if (!SaveDataManager.instance_.IsTutorialFlag(TutorialFlag.VIEW_CHARAMAKE) && CharaCreateUtil.CanOpenCharaCreate && !RescueManager.HasRescueRequest) {
				ConfrimationUI confrim_ui = StageSelectScene.instance_.OpenConfrimation("MSG_TXT_CHARA_CREATE_TUTORIAL");
				confrim_ui.decided_event_ += CallbackCharaCreateTutorial;
			} else if (!RescueManager.IsActiveRescue && RescueManager.CanActiveRescue && SaveDataManager.instance_.IsTutorialFlag(TutorialFlag.VIEW_CHARAMAKE) && !StageSelectScene.instance_.tutorial_ui_.gameObject.activeSelf) {
				StageSelectScene.instance_.OpenTutorial((int)Tutorials.Rescue);
				RescueManager.RequestAppearRescue();
			}
		}
	}

	/** キャラ作成チュートリアル説明のコールバック */
	void CallbackCharaCreateTutorial(ConfrimationUI confrim_ui) {
		// Raises the guard that blocks touch input here and unsubscribes, so the callback runs
		// once.
		chara_select_guard_.SetActive(true);
		confrim_ui.decided_event_ -= CallbackCharaCreateTutorial;
	}
	
	void OnDestroy() {
		// Skipped when the touch manager instance is already gone.
		if (TouchInputManager.instance_ != null) {
			TouchInputManager.instance_.UnregisterTouchInput(this);
		}
	}

	/// <summary>
	/// Maps the slider value onto a page, clears the construction state and shows the stage-number
	/// frame. Input is blocked until Update's timer runs down.
	/// </summary>
	public void OnChangeValueScrollBar() {
		is_construction_ = false;
		slider_stage_no_frame_.gameObject.SetActive(true);
		// Truncates: with a limit of 5, a value of 0.40001 gives page 2.
		int newpage = (int)(this.ScrollPageMax * slider_.value);
		if (page_ != newpage) {
			SetPage(newpage);
		}
		stage_no_disp_cnt = PAGE_ICON_NUM;
		is_selectable_ = false;
	}

	/// <summary>
	/// Only sets a new aim and restarts the easing; this method calls no SetPage itself.
	/// </summary>
	public void SetSliderPos(int page) {
		slider_value_aim_ = Mathf.Clamp01(((float)page / (float)this.ScrollPageMax) + 0.00001f);
		// Stopping by name cancels a glide still in progress; that works because the coroutine is
		// started by name.
		StopCoroutine("Coroutine_ScrollBarMove");
		StartCoroutine("Coroutine_ScrollBarMove");
	}

	/// <summary>
	/// Jumps straight to a page with no slide, rebuilding its icons. It uses the same locked-page
	/// rule as RefreshKeepOut, computed before page_ changes.
	/// </summary>
	public void ApplyPage(int page) {
		bool is_keep_out = (this.ScrollPageMax <= page && this.ScrollPageMax < this.StageMaxPage);
		icon_page_.ResetIcon(page, is_keep_out, false);
		page_ = page_old_ = page_disp_ = page;
		slider_.value = slider_value_aim_ = Mathf.Clamp01(((float)page / (float)this.ScrollPageMax) + 0.00001f);
		RefreshKeepOut();
	}

	/// <summary>
	/// Past the last reachable page comes the construction page; while it is open, further next
	/// moves are ignored.
	/// </summary>
	public void MoveNextPage() {
		if (is_construction_) {
			return;
		}
		if (page_ == this.ScrollPageMax) {
			OpenConstructPage();
		} else {
			SetSliderPos(page_ + 1);
		}
	}
	
	/// <summary>
	/// On the construction page, going back closes it instead of changing the slider.
	/// </summary>
	public void MovePrevPage() {
		if (is_construction_) {
			CloseConstructPage();
		} else {
			SetSliderPos(page_ - 1);
		}
	}

	public void MovePlayerPage() {
		SetSliderPos(PlayerPage);
	}

	/// <summary>
	/// A negative rescue index means there is no rescue, so the slider stays put.
	/// </summary>
	public void MoveRescuePage() {
		if (0 > RescueManager.RescueStageIdx) {
			return;
		}
		int p = RescueManager.RescueStageIdx / PAGE_ICON_NUM;
		SetSliderPos(p);
	}

	void AreaComplateReward () {
		StartCoroutine("Coroutine_AreaComplateReward");
	}

	/// <summary>
	/// Waits, shows an ad unless a ranking celebration is queued, and waits for that celebration.
	/// It then shows the reward dialog and continues into the stage opening if one was pending.
	/// </summary>
	IEnumerator Coroutine_AreaComplateReward () {

		yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(0.15f));

		if (!arearanking_update_) {
			GeneralAds.ShowAdGamePlay(AdsDefine.Location.MainMenu);
			while (ChartboostManager.ActiveInterstitial) {
				yield return null;
			}
		}

		// Blocks until Update plays the celebration and clears the flag.
		while (arearanking_update_) {
			yield return null;
		}

		yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(0.15f));

		PriceManager.PriceInfo area_complete_reward = PriceManager.GetPriceInfo(PriceLabelDef.PRICE_AREA_RANK3_COMPLETE_REWARD);
		ConfrimationUI confrim_ui = StageSelectScene.instance_.OpenConfrimationAreaRank3Complated(area_complete_reward, "MSG_UI_CONFRIM_BTN_CNFRIM");
		if (confrim_ui) {
			while(confrim_ui.Enable){
				yield return null;
			}

			yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(0.15f));

			// Coins are granted and the page is recorded as rewarded only for a coin reward.
			if (area_complete_reward.IsCoin) {
				SaveDataManager.instance_.AddCoin(area_complete_reward.Value);
				SaveDataManager.PlayData.AreaCompletedPages.Add((ushort)page_);
			}
		}
		// With no opening to follow, selection returns and the save is written here; otherwise the
		// stage-open coroutine does both.
		if (NextStageOpenBackup) {
			StaegOpen();
		} else {
			StageSelectScene.instance_.SetSelectable(true);
			SaveDataManager.Save();
		}
		AreaComplate = false;
	}

	void StaegOpen () {
		StartCoroutine("Coroutine_StaegOpen");
	}

	/** キャラの解禁演出 */
	public IEnumerator Coroutine_CharaUnlock () {
		// Uses the stage just cleared. If clearing it makes a character buyable that the player
		// can't use yet, it shows the purchase dialog and waits until the dialog closes.
		int cleared_stage_idx = SaveDataManager.PlayData.CurrentStageIdx -1;
		PriceManager.PriceInfo stage_reward = PriceManager.GetStageReward(cleared_stage_idx);

		PlayerID buy_player_id;
		PriceManager.PriceInfo chara_buy_diamond = PriceManager.GetCharaBuyDiamond(cleared_stage_idx, out buy_player_id);
		if (buy_player_id!=PlayerID.None && !SaveDataManager.instance_.IsUsablePlayerPuck(buy_player_id)) {
			yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(0.15f));
			ConfrimationUI confrim_ui = StageSelectScene.instance_.OpenConfrimationCharaBuyDiamondOpen();
			if (confrim_ui) {
				while(confrim_ui.Enable){
					yield return null;
				}
				
				yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(0.15f));
			}
		}
	}

	/** ステージの解禁演出 */
	IEnumerator Coroutine_StaegOpen () {
		// Presents the stage just cleared: waits, handles a queued ranking celebration, and grants
		// the clear reward. It then animates the player onto the newly opened stage and may open
		// tutorials or stage info.
		yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(0.5f));

		// Here the ad is tied to a queued celebration, the reverse of the reward coroutine's
		// condition.
		if (arearanking_update_) {
			GeneralAds.ShowAdGamePlay(AdsDefine.Location.MainMenu);
			while (ChartboostManager.ActiveInterstitial) {
				yield return null;
			}
		}

		while (arearanking_update_) {
			yield return null;
		}

		yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(0.5f));

		int cleared_stage_idx = SaveDataManager.PlayData.CurrentStageIdx -1;

		PriceManager.PriceInfo stage_reward = PriceManager.GetStageReward(cleared_stage_idx);

		// After the final stage, the all-clear panel shows and the coroutine waits until that
		// panel is deactivated before granting the reward.
		if (SaveDataManager.IsAllStageCleared) {
			all_stage_cleared_ui_.gameObject.SetActive(true);
			while (all_stage_cleared_ui_.gameObject.activeSelf) {
				yield return null;
			}
			if (null != stage_reward) {
				ConfrimationUI confrim_ui = StageSelectScene.instance_.OpenConfrimationStageReward(stage_reward, "MSG_UI_CONFRIM_BTN_CNFRIM");
				if (confrim_ui) {
					while(confrim_ui.Enable){
						yield return null;
					}

					yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(0.15f));
				}
				// Diamond rewards are added by label and coin rewards by value.
				if (stage_reward.IsDiamond) {
					SaveDataManager.instance_.AddDiamond(stage_reward.GetLabel());
				} else if (stage_reward.IsCoin) {
					SaveDataManager.instance_.AddCoin(stage_reward.Value);
				}
			}
			yield return StartCoroutine(Coroutine_CharaUnlock());
		} else {
			if (null != stage_reward) {
				ConfrimationUI confrim_ui = StageSelectScene.instance_.OpenConfrimationStageReward(stage_reward, "MSG_UI_CONFRIM_BTN_CNFRIM");
				if (confrim_ui) {
					while(confrim_ui.Enable){
						yield return null;
					}
					
					yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(0.15f));
				}
				if (stage_reward.IsDiamond) {
					SaveDataManager.instance_.AddDiamond(stage_reward.GetLabel());
				} else if (stage_reward.IsCoin) {
					SaveDataManager.instance_.AddCoin(stage_reward.Value);
				}
			}

			yield return StartCoroutine(Coroutine_CharaUnlock());

			// The player icon vanishes from the cleared stage before moving.
			player_icon_.GetComponent<Animator>().SetTrigger("Icon_Vanish");
			yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(0.5f));
			// If the opened stage is on the next page (cleared slot 9), it slides there first and
			// waits out the slide.
			if (PlayerPage != this.page_disp_) {
				MoveNextPage();
				yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(0.65f));
			}

			// If the new page is locked, the open animation is skipped and the player icon is
			// recreated on the next RefreshPage.
			if (is_keep_out_) {
				player_vanish_ = true;
			} else {
				open_icon_.GetComponent<Button>().interactable = true;
				open_icon_.GetComponent<Animator>().SetBool("OpenBool", true);

				// stage_no_ is 1-based, so one is subtracted to look up the stage's rule; each
				// rule type picks its icon animation state.
				switch(GameManager.instance_.GetStageParamRule((uint)(open_icon_.stage_no_ -1))) {
				case MainStageParam.RuleType.EnemyDestroy:
					open_icon_.GetComponent<Animator>().SetTrigger("state_Anihilation");
					break;
				case MainStageParam.RuleType.Time:
					open_icon_.GetComponent<Animator>().SetTrigger("state_TimeScoreAttack");
					break;
				case MainStageParam.RuleType.DestroyAndTime:
					open_icon_.GetComponent<Animator>().SetTrigger("state_TimeAnihilation");
					break;
				default:
					open_icon_.GetComponent<Animator>().SetTrigger("state_Anihilation");
					break;
				}

				player_icon_.GetComponent<Animator>().SetTrigger("Icon_Arrival");
				player_icon_.transform.SetParent(open_icon_.transform, false);
				yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(0.75f));

				// At most one follow-up runs: a login-bonus or character-change tutorial, or
				// leaving room for the rescue or character-creation prompt. Each clears
				// NextStageOpen, and the tutorials also suppress the stage info dialog.
				if (!SaveDataManager.instance_.IsTutorialFlag((int)Tutorials.BonusStage) && StageSelectScene.IsDispLoginShot) {
					NextStageOpen = false;
					StageSelectScene.instance_.OpenTutorial((int)Tutorials.BonusStage);

					while (StageSelectScene.instance_.tutorial_ui_.gameObject.activeSelf) {
						yield return null;
					}

					login_bonus_guard_.SetActive(true);
					StageSelectScene.IsTutorialLoginShot = true;
					GameManager.NextStageInfoOpen = false;
				} else if (!SaveDataManager.instance_.IsTutorialFlag((int)Tutorials.ChangeCharacter) && SaveDataManager.instance_.IsUnlockPlayerPuck(PlayerID.puck_001)) {
					NextStageOpen = false;
					StageSelectScene.instance_.OpenTutorial((int)Tutorials.ChangeCharacter);
					while (StageSelectScene.instance_.tutorial_ui_.gameObject.activeSelf) {
						yield return null;
					}
					chara_select_guard_.SetActive(true);
					GameManager.NextStageInfoOpen = false;
				} else if (!RescueManager.IsActiveRescue && RescueManager.CanActiveRescue) {
					NextStageOpen = false;
				} else if (!SaveDataManager.instance_.IsTutorialFlag(TutorialFlag.VIEW_CHARAMAKE) && CharaCreateUtil.CanOpenCharaCreate) {
					NextStageOpen = false;
				}

				// Opens the new stage's info unless a tutorial turned it off.
				if (GameManager.NextStageInfoOpen) {
					StageSelectScene.instance_.OpenStageInfo(open_icon_.stage_no_);
				}
			}

		}
		// Clears the opening state on every path so it isn't replayed.
		NextStageOpen = false;
		GameManager.NextStageInfoOpen = false;

		// Removes the save's next-stage flag and saves before selection is allowed again.
		SaveDataManager.PlayData.DelFlag(PlayDataParam.Flags.NEXT_STAGE);
		SaveDataManager.Save();

		StageSelectScene.instance_.SetSelectable(true);
	}

	public void OnSliderSelect () {
		SoundManager.PlaySE(SEDef.Tag.SE_GATTCHA);
	}


	/**
	 * ITouchInput
	 */
	// タッチ優先度
	public int prio_ {
		// Fixed touch priority of 128 for this screen.
		get { return 128; }
	}

	// このインターフェースがポーズ中かどうか
	public bool IsPause {
		// Reports a pause whenever selection is blocked.
		get { return !is_selectable_; }
	}
	
	public bool IsTouchInputProcess(TouchInfo info) {
		// Touches are handled only while active, selectable, allowed by the game manager and not
		// behind either guard.
		return gameObject.activeInHierarchy && is_selectable_ && GameManager.IsSelectable() && !login_bonus_guard_.activeSelf && !chara_select_guard_.activeSelf;
	}
	
	DateTime down_start_time_;
	
	public void OnDown(TouchInfo info) {
		down_start_time_ = DateTime.Now;
	}
	
	public void OnUp(TouchInfo info) {
	}
	
	public void OnDrag(TouchInfo info) {
	}
	
	public void OnFlick(TouchInfo info) {
		// Flicks from a press held longer than one second are ignored.
		if ((DateTime.Now - down_start_time_).TotalSeconds > 1) {
			return;
		}
		float length = info.drag_vec_.magnitude;
		Util.Log(length);
		Vector3 axis_x = new Vector3(1.0f, 0.0f, 0.0f);
		float dot_x = Vector3.Dot(info.drag_vec_.normalized, axis_x);
		// Counts only flicks within about 45 degrees of horizontal (|cos| above 0.7) and longer
		// than 20.
		if (Mathf.Abs(dot_x) > 0.7f && length > 20f) {
			// A leftward flick shows the next page and a rightward one the previous page.
			if (dot_x < 0) {
				MoveNextPage();
			} else {
				MovePrevPage();
			}
		}
	}
}
}
