/*
 * Tracks the rules of one stage run: MainRule is initialized from a MainStageParam, clears its
 * counters, totals the child waves' score and HP, fills rank thresholds left at zero and sets up
 * the UI for the rule type. It also builds missions whose completion callbacks set
 * is_rule_complete_. Each frame Update runs the end timer on timed rules and calls StageEnd, which
 * picks clear or failure. Each EndWave call stores that wave's results, ranks it, builds up fever
 * rate, may spawn fever fruit, a pig or coins, moves the wave indices on and raises
 * end_wave_event_. MainStageParam sits on the stage object: Awake gathers the child waves, and its
 * Initialize checks settings, can append a rescue wave and fills clear_count_, which
 * MainRule.Initialize then reads, so it must run first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace app.main
{
    /// <summary>
    /// Stays unusable until Initialize runs: missions_ and end_timer_frame_ are only created there,
    /// so MissionCount, GetMission and Update would hit null references before that.
    /// </summary>
    [System.Serializable]
    public class MainRule
    {
        // 同一ステージで複数ウェーブ条件があるステージタイプに入れている数字
        public int mission_count_max_ = 1;

        /// <summary>
        /// Sized by mission_count_max_ in Initialize. Time and BonusStage stages get zero missions,
        /// so CompleteMission is never raised and is_rule_complete_ stays false for them.
        /// </summary>
        MainMission[] missions_;


        /// <summary>
        /// Reads the array built in Initialize, so the count follows the mission_count_max_ chosen
        /// there for the rule type.
        /// </summary>
        public int MissionCount
        {
            get
            {
                return missions_.Length;
            }
        }
        /// <summary>
        /// No range check: an index outside 0 to MissionCount-1 throws.
        /// </summary>
        public MainMission GetMission(int i) { return missions_[i]; }

        // ステージクリアしたかどうか
        // すべてのMissionの達成フラグが立つとtrue
        public bool is_rule_complete_ { get; private set; }

        // フィバーゲージ　ミッション成功が多いほどたまる?
        public float fever_rate_ { get; private set; }


        // フィーバー中で終わった後のWaveフラグ　リザルトに行かないようにするためのフラグ？
        bool is_fever_end_wave_;
        /// <summary>
        /// Set from outside. While true, CanFeverRateAdd returns false. EndWave resets it to false
        /// after its fever checks, so it only affects the wave that just ended.
        /// </summary>
        public bool IsFeverEndWave
        {
            get
            {
                return is_fever_end_wave_;
            }
            set
            {
                is_fever_end_wave_ = value;
            }
        }

        // 最後に終わったWaveのパラメータ。ウェーブの情報　何秒で終わったか　ランク最高か
        List<EndWaveParam> end_wave_params_ = new List<EndWaveParam>();
        /// <summary>
        /// Returns the live list, not a copy. EndWave appends one entry per ended wave, so entry n
        /// belongs to the nth ended wave, loop waves included. Initialize empties it.
        /// </summary>
        public List<EndWaveParam> EndWaveParams
        {
            get
            {
                return end_wave_params_;
            }
        }

        // 現在遊んでいるウェーブの数
        public int target_wave_
        {
            // Counts ended waves, loop waves included. It only grows, in EndWave, after the wave
            // has been ranked.
            get;
            private set;
        }

        // 現在プレイ中のウェーブ番号
        public int now_wave_
        {
            // An index into child_waves_ while below last_wave_. After the child waves run out on
            // a stage with loop waves, EndWave stores a loop_waves_ index here instead.
            get;
            private set;
        }
        // 終了タイマー　ウェーブ終了から何秒でしめるか、ウェーブの終了時間とバトル終了時間が違う？
        Timer end_timer_frame_;
        /// <summary>
        /// Counts down in frames. Update enables it only after the player puck crosses the touch
        /// line.
        /// </summary>
        public Timer EndTimerFrame
        {
            get
            {
                return end_timer_frame_;
            }
        }
        // ウェーブ情報　
        // ステージ毎に子THisにWaveがついている。
        int last_wave_;
        /// <summary>
        /// Past the last child wave, Time and DestroyAndTime stages cycle through loop_waves_. With
        /// 3 child waves, 2 loop waves and target_wave_ 5, this returns loop_waves_[(5-3)%2], which
        /// is loop_waves_[0]. Otherwise it returns the child wave at now_wave_.
        /// </summary>
        public MainWave GetPlayWave()
        {
            if (target_wave_ >= last_wave_)
            {
                // タイムだけ
                if (MainGameScene.StageParam.Rule == MainStageParam.RuleType.Time ||
                    MainGameScene.StageParam.Rule == MainStageParam.RuleType.DestroyAndTime) // DestroyAndTime仕様か迷い
                {
                    // The length check prevents a modulo by zero. With no loop waves, control
                    // falls through to the now_wave_ checks.
                    if (MainGameScene.StageParam.loop_waves_.Length > 0)
                    {
                        return (MainGameScene.StageParam.loop_waves_[(target_wave_ - last_wave_) % MainGameScene.StageParam.loop_waves_.Length]);
                    }
                }
            }

            // 現在プレイ中以外はnull
            if (now_wave_ >= last_wave_)
            {
                // Null once now_wave_ has reached the number of child waves.
                return null;
            }

            // Reads the scene's stage param, not the one passed to Initialize, so both must refer
            // to the same stage.
            return MainGameScene.StageParam.child_waves_[now_wave_];
        }

        // ウェーブの　スコアと体力をあつめたもの
        int total_score_;
        /// <summary>
        /// Sum of TotalScore over the child waves at Initialize time. It drives the automatic rank
        /// thresholds.
        /// </summary>
        public int TotalScore
        {
            get
            {
                return total_score_;
            }
        }

        int total_hp_;
        /// <summary>
        /// Sum of TotalHP over the child waves. CalcClearScore uses it to pick the multiplier band.
        /// </summary>
        public int TotalHP
        {
            get
            {
                return total_hp_;
            }
        }

        // たっち、打ち、弾き、ジャンプ、連鎖％、ボーナスフラグ、クリティカルのカウンタなど？
        public int touch_counter_ { get; private set; }		// タッチ回数
        public int shot_counter_ { get; private set; }      // 打ち回数
        public int ppuck_shot_counter_ { get; private set; }    // 弾き回数
        public int jump_counter_ { get; private set; }      // ジャンプ回数
        public int flic_counter_ { get; private set; }      // 最大発動回数
        /// <summary>
        /// One bit per BoostItemID. It is reset to zero by Initialize.
        /// </summary>
        public uint boost_item_bits_ { get; private set; }
        public int critical_counter_ { get; private set; }
        public int escape_enemy_counter_ { get; private set; }
        public int destroy_enemy_counter_ { get; private set; }
        public int fever_counter_ { get; private set; }
        public void AddTouchCounter() { ++touch_counter_; }
        public void AddShotCounter() { ++shot_counter_;}
        public void AddPlayerPuckShotCounter() { ++ppuck_shot_counter_; }
        public void AddJumpCounter() { ++jump_counter_; }
        public void AddFlicCounter() {
            ++flic_counter_; 
        }
        public void AddCriticalCounter() { ++critical_counter_; }
        public void AddEscapeEnemyCounter() { ++escape_enemy_counter_; }
        public void AddDestroyEnemyCounter() { ++destroy_enemy_counter_; }
        public void AddFeverCounterCounter() { ++fever_counter_; }
        /// <summary>
        /// The id is masked to 0 to 31 so the shift stays inside the 32-bit field. For example, id
        /// 3 sets or clears 0x8, and id 35 lands on that same bit.
        /// </summary>
        public void SetBoostItemFlag(BoostItemID id, bool enable)
        {
            if(enable)
            {
                boost_item_bits_ |= (1u << ((int)id & 0x1f));
            }
            else
            {
                boost_item_bits_ &= ~(1u << ((int)id & 0x1f));
            }
        }
        /// <summary>
        /// Tests bit (int)id directly. For ids 0 to 31 this is the same bit SetBoostItemFlag
        /// writes.
        /// </summary>
        public bool IsBoostItemFlag(BoostItemID id)
        {
            return (boost_item_bits_ & (1 << (int)id)) != 0;
        }
        /// <summary>
        /// Worked out in Initialize from save data. EndWave clears it after a pig spawns, so
        /// without pig_spawn_force_ at most one pig appears between Initialize calls.
        /// coin_spawn_flag_ works the same way for coins.
        /// </summary>
        bool pig_spawn_flag_;
        bool coin_spawn_flag_;
        /// <summary>
        /// Initialize does not reset the force flags below. It only resets the three disable flags,
        /// so force settings carry over to later runs unless cleared elsewhere.
        /// </summary>
        public bool pig_spawn_force_ { get; set; }
        public bool coin_spawn_force_ { get; set; }
        public bool fruits_spawn_force_ { get; set; }
        public bool pig_spawn_disable_force_ { get; set; }
        public bool coin_spawn_disable_force_ { get; set; }
        public bool fruits_spawn_disable_force_ { get; set; }


        

        /// <summary>
        /// Resets everything per run. It must be called after MainStageParam.Initialize, because it
        /// reads child_waves_ and clear_count_ as that method left them, and the rule switch reads
        /// MainGameScene.StageParam.
        /// </summary>
        public void Initialize(MainStageParam param)
        {
            is_rule_complete_ = false;

            end_wave_params_.Clear();

            target_wave_ = 0;

            is_fever_end_wave_ = false;

            ppuck_shot_counter_ = 0;
            shot_counter_ = 0;
            now_wave_ = 0;
            touch_counter_ = 0;
            jump_counter_ = 0;
            boost_item_bits_ = 0;
            flic_counter_ = 0;
            critical_counter_ = 0;
            escape_enemy_counter_ = 0;
            destroy_enemy_counter_ = 0;
            fever_counter_ = 0;

            pig_spawn_disable_force_ = false;
            coin_spawn_disable_force_ = false;
            fruits_spawn_disable_force_ = false;

            // Pigs become possible only when the unlock stage has a rank above zero and enough
            // score-pig flags have been saved. Coins use the same test with their own settings.
            pig_spawn_flag_ = (SaveDataManager.PlayData.GetRank(MainGameSettings.Rule.gimmick_pig_spawn_unlock_stage) > 0) &&
                              SaveDataManager.PlayData.GetScorePigFlagCount() >= MainGameSettings.Rule.gimmick_pig_spawn_stage_count;

            coin_spawn_flag_ = (SaveDataManager.PlayData.GetRank(MainGameSettings.Rule.gimmick_coin_spawn_unlock_stage) > 0) &&
                               SaveDataManager.PlayData.GetScoreCoinFlagCount() >= MainGameSettings.Rule.gimmick_coin_spawn_stage_count;

            fever_rate_ = 0.0f;

            // Separates child waves from loop waves. Wave counts at or beyond this value index
            // loop_waves_.
            last_wave_ = param.child_waves_.Length;

            total_score_ = 0;
            total_hp_ = 0;
            for (int i = 0; i < param.child_waves_.Length; ++i)
            {
                total_score_ += param.child_waves_[i].TotalScore;
                total_hp_ += param.child_waves_[i].TotalHP;
            }
            // ランク値の自動計算
            if (param.score_1_ == 0)
            {
                // Thresholds are filled only when score_1_ is zero, and they are written back into
                // the stage param. With total score 1000 and total HP 45, score_1_ is 1000,
                // score_2_ is (int)(1000*2.74f) = 2740 and score_3_ is (int)(1000*3.38f) = 3380.
                param.score_1_ = CalcClearScore(total_score_, total_hp_, 1);
                param.score_2_ = CalcClearScore(total_score_, total_hp_, 2);
                param.score_3_ = CalcClearScore(total_score_, total_hp_, 3);
            }

            MainGameScene.UIMng.Score.InitializePosition();

            // The length in frames is seconds times Util.base_fps, so 30 seconds gives 30*base_fps
            // frames. It is restarted and then disabled so that it stays full until Update enables
            // it.
            end_timer_frame_ = new Timer(param.end_timer_sec_ * Util.base_fps, 1.0f);
            end_timer_frame_.Restart();
            end_timer_frame_.SetEnable(false);

            // The rule type sets both the mission count and which HUD parts are shown. For any
            // rule value not listed, mission_count_max_ keeps its value from the previous run.
            switch (MainGameScene.StageParam.Rule)
            {
                case MainStageParam.RuleType.Time:
                    mission_count_max_ = 0;
                    MainGameScene.UIMng.TimeCountObj.gameObject.SetActive(true);
                    MainGameScene.UIMng.MissionPanels.gameObject.SetActive(false);
                    MainGameScene.UIMng.MenuBar.gameObject.SetActive(true);
                    break;
                case MainStageParam.RuleType.EnemyDestroy:
                    mission_count_max_ = 1;
                    MainGameScene.UIMng.TimeCountObj.gameObject.SetActive(false);
                    MainGameScene.UIMng.MenuBar.gameObject.SetActive(true);
                    break;
                case MainStageParam.RuleType.DestroyAndTime:
                    mission_count_max_ = 1;
                    MainGameScene.UIMng.TimeCountObj.gameObject.SetActive(true);
                    MainGameScene.UIMng.MenuBar.gameObject.SetActive(true);
                    break;
                case MainStageParam.RuleType.BonusStage:
                    mission_count_max_ = 0;
                    MainGameScene.UIMng.MissionPanels.gameObject.SetActive(false);
                    MainGameScene.UIMng.TimeCountObj.gameObject.SetActive(false);
                    MainGameScene.UIMng.Score.gameObject.SetActive(false);
                    MainGameScene.UIMng.StageNo.transform.parent.gameObject.SetActive(false);
                    MainGameScene.UIMng.MenuBar.gameObject.SetActive(false);
                    break;
            }

            // Each mission gets the stage's clear_count_ as its target and reports back through
            // complete_event_. The subscription lets CompleteMission check all missions at once.
            missions_ = new MainMission[mission_count_max_];
            for(int i = 0; i < missions_.Length; ++i)
            {
                missions_[i] = new MainMission();
                missions_[i].Initialize(i, MainEntity.CalcID(MainEntity.Kind.Enemy, 0), param.clear_count_); // ダミーの名前を仕込む！
                missions_[i].complete_event_ += CompleteMission;
            }
        }

        /// <summary>
        /// Rank 1 needs the raw total score. Ranks 2 and 3 multiply it by a factor chosen from HP
        /// bands 10 wide above 30, and the factor grows with HP. The (int) cast truncates. An HP of
        /// 0 or less, or a rank other than 1 to 3, returns 0.
        /// </summary>
        public int CalcClearScore(int total_score, int total_hp, int rank)
        {
            if (rank == 1)
            {
                return total_score;
            }
            else if (rank == 2)
            {
                if (1 <= total_hp && total_hp <= 30)
                {
                    return (int)((float)total_score * 2.6f);
                }
                else if (31 <= total_hp && total_hp <= 40)
                {
                    return (int)((float)total_score * 2.67f);
                }
                else if (41 <= total_hp && total_hp <= 50)
                {
                    return (int)((float)total_score * 2.74f);
                }
                else if (51 <= total_hp && total_hp <= 60)
                {
                    return (int)((float)total_score * 2.81f);
                }
                else if (61 <= total_hp && total_hp <= 70)
                {
                    return (int)((float)total_score * 2.87f);
                }
                else if (71 <= total_hp && total_hp <= 80)
                {
                    return (int)((float)total_score * 2.93f);
                }
                else if (81 <= total_hp && total_hp <= 90)
                {
                    return (int)((float)total_score * 2.98f);
                }
                else if (91 <= total_hp && total_hp <= 100)
                {
                    return (int)((float)total_score * 3.03f);
                }
                else if (101 <= total_hp && total_hp <= 110)
                {
                    return (int)((float)total_score * 3.07f);
                }
                else if (111 <= total_hp && total_hp <= 120)
                {
                    return (int)((float)total_score * 3.11f);
                }
                else if (121 <= total_hp && total_hp <= 130)
                {
                    return (int)((float)total_score * 3.14f);
                }
                else if (131 <= total_hp && total_hp <= 140)
                {
                    return (int)((float)total_score * 3.17f);
                }
                else if (141 <= total_hp && total_hp <= 150)
                {
                    return (int)((float)total_score * 3.19f);
                }
                else if (151 <= total_hp)
                {
                    return (int)((float)total_score * 3.21f);
                }
            }
            else if (rank == 3)
            {
                // Rank 3 uses the same bands as rank 2 with larger factors. For example, total
                // score 1000 with HP 45 gives 3380 here against 2740 for rank 2.
                if (1 <= total_hp && total_hp <= 30)
                {
                    return (int)((float)total_score * 3.1f);
                }
                else if (31 <= total_hp && total_hp <= 40)
                {
                    return (int)((float)total_score * 3.24f);
                }
                else if (41 <= total_hp && total_hp <= 50)
                {
                    return (int)((float)total_score * 3.38f);
                }
                else if (51 <= total_hp && total_hp <= 60)
                {
                    return (int)((float)total_score * 3.52f);
                }
                else if (61 <= total_hp && total_hp <= 70)
                {
                    return (int)((float)total_score * 3.64f);
                }
                else if (71 <= total_hp && total_hp <= 80)
                {
                    return (int)((float)total_score * 3.76f);
                }
                else if (81 <= total_hp && total_hp <= 90)
                {
                    return (int)((float)total_score * 3.86f);
                }
                else if (91 <= total_hp && total_hp <= 100)
                {
                    return (int)((float)total_score * 3.96f);
                }
                else if (101 <= total_hp && total_hp <= 110)
                {
                    return (int)((float)total_score * 4.04f);
                }
                else if (111 <= total_hp && total_hp <= 120)
                {
                    return (int)((float)total_score * 4.12f);
                }
                else if (121 <= total_hp && total_hp <= 130)
                {
                    return (int)((float)total_score * 4.18f);
                }
                else if (131 <= total_hp && total_hp <= 140)
                {
                    return (int)((float)total_score * 4.24f);
                }
                else if (141 <= total_hp && total_hp <= 150)
                {
                    return (int)((float)total_score * 4.28f);
                }
                else if (151 <= total_hp)
                {
                    return (int)((float)total_score * 4.32f);
                }
            }

            return 0;
        }



        public void Update()
        {
            // Nothing advances while the game is stopped or paused (the end timer too), and nothing
            // in this method advances during fever, so a stage cannot end mid-fever.
            if (MainGameScene.IsStopGame() || MainGameScene.IsPause())
            {
                return;
            }

            if (!MainGameScene.Fever.is_fever)
            {
                // 終了タイマーセット
                if (MainGameScene.StageParam.Rule == MainStageParam.RuleType.Time ||
                    MainGameScene.StageParam.Rule == MainStageParam.RuleType.DestroyAndTime)
                {
                    // 打たれた玉の位置
                    if (!end_timer_frame_.is_enable && MainGameScene.CharaMng.GetPlayerPuck())
                    {
                        // The timer starts once the player puck's z passes touch_ground_line.
                        // Nothing in this class disables it again until the next Initialize.
                        if (MainGameScene.CharaMng.GetPlayerPuck().Transform_.position.z > MainGameScene.FieldMng.touch_ground_line)
                        {
                            end_timer_frame_.SetEnable(true);
                        }
                    }

                    // The countdown only runs while a player puck exists and is not returning, so
                    // a puck on its way back pauses the timer.
                    if (MainGameScene.CharaMng.GetPlayerPuck() && !MainGameScene.CharaMng.GetPlayerPuck().entity_.IsState(MainEntity.State.Return))
                    {
                        end_timer_frame_.Update(Util.update_frame);

                        // Once fewer than 60 timer units remain, the puck is stopped and shells
                        // are cleared on every frame, so play freezes before the timer hits zero.
                        if (end_timer_frame_.time_count < 60.0f)
                        {
                            MainGameScene.CharaMng.StopPlayerPuck();
                            MainGameScene.CharaMng.ClearPlayerShell();
                        }

                        // On a timed stage the timer running out ends the stage, and StageEnd then
                        // judges it by score or mission state.
                        if (end_timer_frame_.is_zero)
                        {
                            StageEnd();
                        }
                    }
                }

                // Every mission being complete ends the stage on any rule type, including timed
                // ones before their timer runs out.
                if (is_rule_complete_)
                {
                    StageEnd();
                }

                // A bonus stage reaches StageEnd on every unpaused, non-fever frame. StageEnd's
                // BonusStage case does nothing, so the bonus stage is not ended here.
                if (MainGameScene.StageParam.Rule == MainStageParam.RuleType.BonusStage)
                {
                    StageEnd();
                }
            }
        }

        /// <summary>
        /// EnemyDestroy clears only when every mission is complete. Time clears when the score
        /// reaches score_1_, so 2999 against a threshold of 3000 fails. DestroyAndTime clears only
        /// when the missions are complete and otherwise fails. BonusStage triggers nothing.
        /// </summary>
        public void StageEnd()
        {
            // ゲームオーバー
            switch (MainGameScene.StageParam.Rule)
            {
                case MainStageParam.RuleType.EnemyDestroy: if (is_rule_complete_) { MainGameScene.GameClear(); } else { MainGameScene.GameFailure(); } break;
                case MainStageParam.RuleType.Time: if (MainGameScene.Score.score >= MainGameScene.StageParam.score_1_) { MainGameScene.GameClear(); } else { MainGameScene.GameFailure(); } break;
                case MainStageParam.RuleType.DestroyAndTime: if (is_rule_complete_) { MainGameScene.GameClear(); } else if (end_timer_frame_.is_zero) { MainGameScene.GameFailure();} else { MainGameScene.GameFailure();  } break;
                case MainStageParam.RuleType.BonusStage: break;
            }
        }

        /// <summary>
        /// Raised by every mission's complete_event_. The passed mission is ignored, and the method
        /// returns at the first mission that is still open, so the flag is set only by the last one
        /// to finish.
        /// </summary>
        void CompleteMission(MainMission mission)
        {
            for (int i = 0; i < missions_.Length; ++i)
            {
                if (!missions_[i].IsComplete)
                {
                    return;
                }
            }

            is_rule_complete_ = true;
        }

        // 倒したら呼び出されるコールバック？
        public void DestroyEntity(MainEntity entity)
        {
            for(int i = 0; i < missions_.Length; ++i)
            {
                missions_[i].DestroyEntity(entity);
            }
        }

        /// <summary>
        /// TimeCount and the puck shot counter are running totals, so this wave's values are the
        /// totals minus the previous entry's totals. Ending wave 2 at time 40 after a previous
        /// total of 25 gives clear_time_ 15.
        /// </summary>
        public void EndWave()
        {
            EndWaveParam param = new EndWaveParam();
            param.clear_time_ = MainGameScene.TimeCount;
            param.flic_count_ = ppuck_shot_counter_;
            param.total_clear_time_ = param.clear_time_;
            param.total_flic_count_ = param.flic_count_;

            if (target_wave_ > 0)
            {
                // Assumes end_wave_params_ holds exactly target_wave_ entries. That holds because
                // each call adds one entry before incrementing target_wave_.
                param.clear_time_ -= end_wave_params_[target_wave_ - 1].total_clear_time_;
                param.flic_count_ -= end_wave_params_[target_wave_ - 1].total_flic_count_;
            }

            // Holds the index that CalcRank uses to find the wave being ranked.
            int play_wave = target_wave_;

            //　最終ウェーブだとループ限定分からも抜いてしまう
            if (target_wave_ >= last_wave_)
            {
                // The loop index is used by CalcRank to rank the loop wave itself.
                play_wave = (target_wave_ - last_wave_) % MainGameScene.StageParam.loop_waves_.Length;
            }

            // When the fever rate is empty, it is first seeded with a fixed amount, and CalcRank
            // then adds the amount for the wave's rank.
            if (CanFeverRateAdd() && fever_rate_ <= float.Epsilon)
            {
                fever_rate_ += MainGameSettings.Rule.rank_fix_add_fever_rate;
            }

            CalcRank(param, play_wave);
            end_wave_params_.Add(param);

            // Incremented only after CalcRank, because CalcRank compares target_wave_ with
            // last_wave_ to choose between child and loop waves.
            ++target_wave_;


            // フィーバー食材
            if (target_wave_ < last_wave_ && !fruits_spawn_disable_force_)
            {
                // Fever fruit is only considered before the last child wave has ended. A forced
                // spawn wins, then a random spawn once fever is unlocked, then a guaranteed spawn
                // after the first wave of the unlock stage itself. Every spawn resets fever_rate_
                // to 0.
                bool spawn_fever_fruits_is_unlock_stage =
                    SaveDataManager.PlayData.GetRank(MainGameSettings.Rule.gimmick_fever_fruits_spawn_unlock_stage) != 0;

                if (fruits_spawn_force_)
                {
                    MainGameScene.Fever.SpawnFeverItem();
                    fever_rate_ = 0f;
                }
                else if (spawn_fever_fruits_is_unlock_stage)
                {
                    // Random.value lies in the range 0 to 1, so a fever_rate_ of 0.3 gives about a
                    // 30% chance per wave. It also needs CanFeverRateAdd to be true.
                    if (Random.value < fever_rate_ && CanFeverRateAdd())
                    {
                        MainGameScene.Fever.SpawnFeverItem();
                        fever_rate_ = 0f;
                    }
                }
                else if (target_wave_ == 1 && GameManager.GameParam.play_stage_ == MainGameSettings.Rule.gimmick_fever_fruits_spawn_unlock_stage)
                {
                    // フィーバー解禁直後
                    MainGameScene.Fever.SpawnFeverItem();
                    fever_rate_ = 0f;
                }
            }

            // Cleared only after the fever checks above have seen it.
            is_fever_end_wave_ = false;

            // During loops this becomes the loop index: with 3 child waves, 2 loop waves and
            // target_wave_ 4, now_wave_ is 1. On a Time stage loop_waves_[1] then starts spawning.
            now_wave_ = target_wave_;

            if (target_wave_ >= last_wave_ && MainGameScene.StageParam.loop_waves_.Length > 0)
            {
                now_wave_ = (target_wave_ - last_wave_) % MainGameScene.StageParam.loop_waves_.Length;

                // タイム制中は考慮しないといけない？
                if (MainGameScene.StageParam.Rule == MainStageParam.RuleType.Time)
                {
                    MainGameScene.StageParam.loop_waves_[now_wave_].StartSpawn();
                }
            }

            

            // Gimmicks may appear after any wave except when the last wave of an EnemyDestroy
            // stage has ended.
            if (target_wave_ < last_wave_ || MainGameScene.StageParam.Rule != MainStageParam.RuleType.EnemyDestroy)
            {
                // A pig needs the unlock flag plus a random roll, or the force flag. The disable
                // flag still blocks both. A spawn clears the saved pig flags and the local flag.
                if ((pig_spawn_flag_ && Random.value < MainGameSettings.Rule.gimmick_pig_spawn_per) || pig_spawn_force_)
                {
                    if (!pig_spawn_disable_force_)
                    {
                        GameObject gimmick = GameObject.Instantiate(MainGameScene.CharaMng.PigPrefab);
                        gimmick.transform.SetParent(MainGameScene.CharaMng.GimmickRoot.transform, false);

                        SaveDataManager.PlayData.ClearScorePigFlags();
                        pig_spawn_flag_ = false;
                    }
                }

                if ((coin_spawn_flag_ && Random.value < MainGameSettings.Rule.gimmick_pig_spawn_per) || coin_spawn_force_)
                {
                    if (!coin_spawn_disable_force_)
                    {
                        // The int overload of Random.Range leaves out the upper bound, so each
                        // spawn places 3 or 4 coins.
                        int num = UnityEngine.Random.Range(3, 5);
                        for (int i = 0; i < num; ++i)
                        {
                            GameObject gimmick = GameObject.Instantiate(MainGameScene.CharaMng.CoinPrefab);
                            gimmick.transform.SetParent(MainGameScene.CharaMng.GimmickRoot.transform, false);
                            gimmick.transform.position =
                                MainGameScene.FieldMng.GetEmptyPos(0.5f, 0, 0, 5, 1);
                        }

                        // Works like the pig branch: the saved coin flags and the local flag are
                        // cleared once coins have appeared.
                        SaveDataManager.PlayData.ClearScoreCoinFlags();
                        coin_spawn_flag_ = false;
                    }
                }
            }

            // Raised last, so listeners see the new target_wave_, now_wave_ and the appended
            // EndWaveParams entry.
            if (end_wave_event_ != null)
            {
                end_wave_event_();
            }

        }

        /// <summary>
        /// The fever rate may grow only when fever is not running, the ended wave was not a
        /// fever-end wave, and the fever start item's entity is not active in the hierarchy.
        /// </summary>
        bool CanFeverRateAdd()
        {
            if (MainGameScene.Fever.is_fever || is_fever_end_wave_)
            {
                return false;
            }

            if (MainGameScene.Fever.FeverStartItemIns && MainGameScene.Fever.FeverStartItemIns.EntityIns)
            {
                if (MainGameScene.Fever.FeverStartItemIns.EntityIns.gameObject.activeInHierarchy)
                {
                    return false;
                }
            }

            return true;
        }

	    /// <summary>
	    /// Ranks a wave by its own puck shot count. With ExcellentFlicCount 10, a great offset of 7
	    /// and a good offset of 12, counts up to 10 are Excellent, 11 to 17 Great and 18 to 22
	    /// Nice, and anything above that stays None.
	    /// </summary>
	    void CalcRank(EndWaveParam param, int play_wave)
        {
            // target_wave_ still holds the ended wave's number here, so play_wave is a loop index
            // exactly when that number is at or beyond last_wave_.
            MainWave rank_wave = (target_wave_ >= last_wave_) ? MainGameScene.StageParam.loop_waves_[play_wave] : MainGameScene.StageParam.child_waves_[play_wave];
            int excellent_flic = rank_wave.ExcellentFlicCount;

            Vector3 pos = Vector3.zero;
            // World position where the rank bonus score is drawn.
            pos.Set(-5.5f, 0.0f, 32.0f);

            if (param.flic_count_ <= excellent_flic)
            {
                // 獲得コイン 
                // 10回以下(ミッション数*3+1)
                param.end_rank_ = EndWaveParam.EndRank.Excellent;
            }
            else if (param.flic_count_ <= excellent_flic + MainGameSettings.Rule.wave_end_rank_great)
            {
                // 11~17回まで(ミッション数*3+1)+2
                param.end_rank_ = EndWaveParam.EndRank.Great;
            }
            else if (param.flic_count_ <= excellent_flic + MainGameSettings.Rule.wave_end_rank_good)
            {
                // 18~22回まで(ミッション数*3+1)+2
                param.end_rank_ = EndWaveParam.EndRank.Nice;
            }

            // On a Time stage that has already stopped, the rank is stored but the escape penalty,
            // bonus, sound, fever gain and animation are all skipped.
            if(MainGameScene.IsStopGame() && MainGameScene.StageParam.Rule == MainStageParam.RuleType.Time)
            {
                return;
            }


		    // Adding one moves the rank down the enum order: Excellent to Great, Great to Nice,
		    // Nice to None. None is excluded so the value never goes past Max.
		    if ( rank_wave.is_escaped_enemy_ && param.end_rank_ != EndWaveParam.EndRank.None)
		    {
				// どれか一匹でも逃がした場合にランクを一つ下げる
                param.end_rank_ = (EndWaveParam.EndRank)((int)param.end_rank_ + 1);
            }

            // Each real rank adds its bonus score without chaining, plays its voice and adds its
            // fever amount when allowed. None only adds fever.
            switch (param.end_rank_)
            {
                case EndWaveParam.EndRank.Excellent:
				    MainGameScene.Score.AddDraw(MainGameSettings.Rule.rank_excellent_bonus_score, pos, MainScore.ScoreType.NoChain);
					SoundManager.PlaySE(SEDef.Tag.VCE_SYS_003, false);
					if (CanFeverRateAdd())
                    {
                        fever_rate_ += MainGameSettings.Rule.rank_excellent_add_fever_rate;
                    }
                    break;

                case EndWaveParam.EndRank.Great:
                    MainGameScene.Score.AddDraw(MainGameSettings.Rule.rank_great_bonus_score, pos, MainScore.ScoreType.NoChain);
                    SoundManager.PlaySE(SEDef.Tag.VCE_SYS_002, false);
                    if (CanFeverRateAdd())
                    {
                        fever_rate_ += MainGameSettings.Rule.rank_great_add_fever_rate;
                    }
                    break;

                case EndWaveParam.EndRank.Nice:
                    MainGameScene.Score.AddDraw(MainGameSettings.Rule.rank_good_bonus_score, pos, MainScore.ScoreType.NoChain);
                    SoundManager.PlaySE(SEDef.Tag.VCE_SYS_001, false);
                    if (CanFeverRateAdd())
                    {
                        fever_rate_ += MainGameSettings.Rule.rank_good_add_fever_rate;
                    }
                    break;

                case EndWaveParam.EndRank.None:
                    if (CanFeverRateAdd())
                    {
                        fever_rate_ += MainGameSettings.Rule.rank_none_add_fever_rate;
                    }
                    break;
            }

            // The commendation animation plays only for ranked waves, so it always matches the
            // bonus given above.
            if (param.end_rank_ != EndWaveParam.EndRank.None)
            {
                MainGameScene.MainEffect.PlayCommendAnim(param.end_rank_);
            }
        }

        public delegate void EndWaveEvent();
        /// <summary>
        /// Raised at the very end of each EndWave call.
        /// </summary>
        public event EndWaveEvent end_wave_event_;

        /// <summary>
        /// Holds one wave's results next to the running totals taken when it ended. The totals let
        /// the next wave work out its own values.
        /// </summary>
        public class EndWaveParam
        {
            public enum EndRank
            {
                Excellent,
                Great,
                Nice,
                None,
                /// <summary>
                /// Max aliases None, the last and lowest rank, so both have the same value.
                /// </summary>
                Max = None
            }
            public EndRank end_rank_ = EndRank.None;		

            /// <summary>
            /// In EndWave this starts as the cumulative puck shot count and, after the first wave,
            /// becomes the difference from the previous wave.
            /// </summary>
            public int flic_count_;                 // 回数カウント 十回以下
            public float clear_time_;               // クリアまでの秒数 15秒未満
            public int total_flic_count_;           // 合計回数カウント
            public float total_clear_time_;         // 合計クリアまでの秒数
        }
    }

    /// <summary>
    /// Stage settings on the stage object. Awake finds the child waves and root transforms, and
    /// Initialize checks the settings, builds the field and works out clear_count_ before
    /// MainRule.Initialize runs.
    /// </summary>
    public class MainStageParam : MonoBehaviour
    {
        public enum RuleType
        {
            EnemyDestroy,
            Time,
            DestroyAndTime,
            BonusStage,
        }

        [SerializeField, Tooltip("フィールド見た目")]
        FieldType field_type_;
        [SerializeField, Tooltip("フィールドの形状")]
        GameObject field_group_;

        /// <summary>
        /// When left at zero, MainRule.Initialize fills all three thresholds from the wave totals.
        /// Time stages use score_1_ as their clear score.
        /// </summary>
        [SerializeField, Tooltip("目標スコア１")]
        public int score_1_;
        [SerializeField, Tooltip("目標スコア２")]
        public int score_2_;
        [SerializeField, Tooltip("目標スコア３")]
        public int score_3_;


        [SerializeField]
        RuleType rule_;

        /// <summary>
        /// Hidden from the inspector and used as the end timer length in seconds.
        /// </summary>
        [HideInInspector, Tooltip("ステージ終了時間（秒）")]
        public float end_timer_sec_;
        /// <summary>
        /// Overwritten by Initialize with the sum of wave enemies on destroy rules, or 0 on other
        /// rules.
        /// </summary>
        [HideInInspector, Tooltip("クリアまでの敵数")]
        public int clear_count_;

        /// <summary>
        /// Filled in Awake with GetComponentsInChildren, which by default skips inactive objects
        /// and lists components in hierarchy order.
        /// </summary>
        [HideInInspector]
        public MainWave[] child_waves_;

        Transform gimmick_root_;
        Transform enemy_wave_root_;

        /// <summary>
        /// Defaults to 300 frames.
        /// </summary>
        [SerializeField, Tooltip("敵撤退までのフレーム数")] public int escape_frame_ = 300;

        /// <summary>
        /// Starts as an empty array, so the Length checks elsewhere work even when no loop waves
        /// are set.
        /// </summary>
        [HideInInspector, Tooltip("ループするウェーブ指定")] public MainWave[] loop_waves_ = new MainWave[0];

        public FieldType FieldType
        {
            get
            {
                return field_type_;
            }
        }

        public RuleType Rule
        {
            get
            {
                return rule_;
            }
        }

        public Transform GimmickRoot
        {
            get
            {
                return gimmick_root_;
            }
        }

        public Transform EnemyWaveRoot
        {
            get
            {
                return enemy_wave_root_;
            }
        }

        /// <summary>
        /// FindChild looks only at direct children named Block and Enemy, and returns null when
        /// there is none.
        /// </summary>
        void Awake()
        {

            child_waves_ = GetComponentsInChildren<MainWave>();
            gimmick_root_ = transform.FindChild("Block");
            enemy_wave_root_ = transform.FindChild("Enemy");
        }
        /// <summary>
        /// Setting problems are only logged. Execution goes on to instantiate the field and preload
        /// waves.
        /// </summary>
        public void Initialize()
        {
            if (field_group_ == null)
            {
                Util.LogError("フィールドの形状を設定して下さい");
            }
            else
            {
                switch (rule_)
                {
                    case RuleType.Time:
                        {
                            if (score_1_ <= 0)
                            {
                                Util.LogError("時間制限ルールの場合はスコアを設定して下さい");
                            }

                            if (end_timer_sec_ <= 0.0f)
                            {
                                Util.LogError("時間制限ルールの場合はステージ終了時間を設定して下さい");
                            }

                            // The || short-circuits, so index 0 is only read when the array is not
                            // empty.
                            if (loop_waves_.Length <= 0 || ((loop_waves_[0] == null)))
                            {
                                Util.LogError("時間制限ルールの場合はループ時に再生するウェーブを設定して下さい");
                            }
                        }
                        break;
                    case RuleType.DestroyAndTime:
                        {
                            if (end_timer_sec_ <= 0.0f)
                            {
                                Util.LogError("時間制限ルールの場合はステージ終了時間を設定して下さい");
                            }
                        }
                        break;
                    case RuleType.EnemyDestroy:
                        // For a rescue run, a rescue wave prefab is loaded, deactivated, parented
                        // under the enemy root and appended by growing the array by one. With 3
                        // waves it becomes index 3 and depends on index 2, so at least one wave
                        // must already exist.
                        if (GameManager.GameParam.RescueCharaData != null)
                        {
                            string path = "stage/parts/common/" + "WaveGroupRule_Rescue";
                            GameObject target = Resources.Load<GameObject>(path);
                            GameObject ins = GameObject.Instantiate<GameObject>(target);
                            MainWave wave = ins.GetComponent<MainWave>();
                            wave.is_active_ = false;
                            wave.transform.SetParent(EnemyWaveRoot, false);
                            MainWave[] new_waves = new MainWave[child_waves_.Length + 1];
                            child_waves_.CopyTo(new_waves, 0);
                            child_waves_ = new_waves;
                            child_waves_[child_waves_.Length - 1] = wave;
                            wave.SetDependTarget(child_waves_[child_waves_.Length - 2]);
                        }
                        break;
                }
            }


            GameObject field_group = GameObject.Instantiate(field_group_);
            // SetParent with one argument keeps the field's world position.
            field_group.transform.SetParent(transform);

            // Runs after any rescue wave has been appended, so that wave's enemies count toward
            // the clear target.
            clear_count_ = 0;
            if (rule_ == RuleType.EnemyDestroy || rule_ == RuleType.DestroyAndTime)
            {
                for (int i = 0; i < child_waves_.Length; ++i)
                {
                    clear_count_ += child_waves_[i].TotalEnemy;
                }
            }

            // Preloads resources for every wave, including an appended rescue wave.
            for (int i = 0; i < child_waves_.Length; ++i)
            {
                child_waves_[i].PreloadAllResources();
            }
        }

        /// <summary>
        /// Time text uses end_timer_sec_ and score_1_, and DestroyAndTime text uses only
        /// end_timer_sec_. A rule with no case returns an empty string.
        /// </summary>
        public string GetMissionText()
        {
            string text = string.Empty;
            switch (Rule)
            {
                case RuleType.EnemyDestroy:
                    text = TextManager.GetText("MSG_UI_MISSION_00");
                    break;
                case RuleType.Time:
                    text = string.Format(TextManager.GetText("MSG_UI_MISSION_01"), end_timer_sec_, score_1_);
                    break;
                case RuleType.DestroyAndTime:
                    text = string.Format(TextManager.GetText("MSG_UI_MISSION_02"), end_timer_sec_);
                    break;
                case RuleType.BonusStage:
                    text = TextManager.GetText("MSG_UI_MISSION_BONUS");
                    break;
            }

            return text;
        }

        /// <summary>
        /// Same text as the instance method, but the values come from GameManager by stage index.
        /// The index is cast to uint, so a negative value becomes a very large index.
        /// </summary>
        public static string GetMissionText(int stage_idx)
        {

            string text = string.Empty;
            switch (GameManager.instance_.GetStageParamRule((uint)stage_idx))
            {
                case RuleType.EnemyDestroy:
                    text = TextManager.GetText("MSG_UI_MISSION_00");
                    break;
                case RuleType.Time:
                    text = string.Format(TextManager.GetText("MSG_UI_MISSION_01"), GameManager.instance_.GetStageParamEndTimerSec((uint)stage_idx), GameManager.instance_.GetStageParamScore1((uint)stage_idx));
                    break;
                case RuleType.DestroyAndTime:
                    text = string.Format(TextManager.GetText("MSG_UI_MISSION_02"), GameManager.instance_.GetStageParamEndTimerSec((uint)stage_idx));
                    break;
                case RuleType.BonusStage:
                    text = TextManager.GetText("MSG_UI_MISSION_BONUS");
                    break;
            }

            return text;
        }

        /// <summary>
        /// Holds rule, end time and first score as plain fields. Nothing in this class reads or
        /// writes them.
        /// </summary>
        public class Params
        {
            public RuleType rule;
            public float end_timer_sec;
            public float score_1;
        }
    }
}
