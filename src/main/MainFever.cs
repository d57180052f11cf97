/*
 * Runs fever mode: outside fever, Update starts it once fever_gage reaches 1 with auto_fever on;
 * during fever it counts down fever_timer, spawns fruit pickups in groups around a chosen base
 * position, and ends fever when the timer runs out. Fruits are taken from inactive entries in the
 * character manager's gimmick list or instantiated as children of this object, and EndFeverMode
 * deactivates every child. A login bonus fever uses the bonus stage resource table and its own
 * timer length, and skips the Fever effect trigger, FieldBlank and the Critical speed limit.
 * Initialize must run first, since it creates fever_timer and preloads resources.
 */
using UnityEngine;

namespace app.main
{
  public class MainFever : MonoBehaviour
  {

        public delegate void FeverStartEvent();

        public delegate void FeverEndEvent();

        /// <summary>
        /// Raised at the end of StartFeverMode and EndFeverMode, after is_fever and the other state
        /// have been updated.
        /// </summary>
        public event FeverStartEvent fever_start_event;
        public event FeverEndEvent fever_end_event;
        /// <summary>
        /// フィーバー時間
        /// </summary>
        public Timer fever_timer { get; private set; }

        /// <summary>
        /// フィーバーエナジー量 (0～1)
        /// </summary>
        public float fever_gage { get; private set; }

        /// <summary>
        /// フィーバー中か
        /// </summary>
        public bool is_fever { get; private set; }/// <summary>
        /// フィーバー中に降ってくるフルーツ
        /// </summary>
        [SerializeField, Tooltip("フルーツのリソースと出現率指定")]
        RandomArray fruits_params_ = new RandomArray();
        /// <summary>
        /// When true, Update starts fever by itself once fever_gage reaches 1; ChangeAutoFever
        /// flips it.
        /// </summary>
        public bool auto_fever = true;
        /// <summary>
        /// Paces groups: a new group may start only when this timer is zero or no fruit is active.
        /// </summary>
        [SerializeField, Tooltip("フルーツの集まりが落下してくるまでの時間")]
        Timer fruits_spawn_timer_ = new Timer(60.0f, 1.0f);
        /// <summary>
        /// 落下してくるまでの時間
        /// </summary>
        Timer fruits_groupspawn_timer_ = new Timer(5.0f, 1.0f);
        /// <summary>
        /// Fruits spawned per group, one each time fruits_groupspawn_timer_ reaches zero.
        /// </summary>
        [SerializeField, Tooltip("フルーツの集まり個数")]
        int fruits_groupspawn_count_max_ = 6;
        /// <summary>
        /// Fruits spawned so far in the current group; reset when the group completes.
        /// </summary>
        int fruits_groupspawn_count_ = 0;
        /// <summary>
        /// No fruit spawns while this many or more are active.
        /// </summary>
        [Tooltip("フルーツ最大個数")]
        [SerializeField]
        int fruits_spawn_max_ = 18;
        /// <summary>
        /// Center the current group scatters around; picked again after each group.
        /// </summary>
        Vector3 fruits_groupspawn_base_pos_ = Vector3.zero;
        /// <summary>
        /// Half-width of the random scatter around a base position, also truncated to int for the
        /// GetEmptyPos arguments.
        /// </summary>
        float fruits_spawn_randomrange_ = 2.0f;
        [SerializeField, Tooltip("フィーバーのアイテム")]
        GameObject fever_start_item_res_ = null;
        public GameObject FeverStartItemRes
        {
            get
            {
                return fever_start_item_res_;
            }
        }
        /// <summary>
        /// Instance made by SpawnFeverItem and destroyed in Release.
        /// </summary>
        GimmickReference fever_start_item_ins_ = null;
        public GimmickReference FeverStartItemIns
        {
            get
            {
                return fever_start_item_ins_;
            }
        }
        [SerializeField, Tooltip("ボーナスステージ用のダイアモンドリソースとコインの出現確率")]
        RandomArray bonus_stage_fruits_params_ = new RandomArray();
        /// <summary>
        /// ログインボーナスでのフィーバー中
        /// </summary>

        public bool is_login_bonus_fever_;
        /// <summary>
        /// アイテムを取った際の追加演出用変数
        /// </summary>
        Timer get_time_extend_fruits_groupspawn_timer_ = new Timer(3.0f, 1.0f);
        /// <summary>
        /// Follow-up spawn state set by AddFeverTime: fruits scatter around the position where time
        /// was added, and the timer restarts after each of the first three spawns.
        /// </summary>
        int get_time_extend_fruits_groupspawn_count_ = 0;
        Vector3 get_time_extend_fruits_groupspawn_base_pos_ = Vector3.zero;

            // 初期化
        public void Initialize()
        {
            // フィーバータイムは、ゲームエンドまで
            fever_timer = new Timer(1.0f, 1.0f);
            // Fever length is the rule's fever_gage_max, lengthened by fever_plus_time_frame when
            // the FeverPlus boost item is active.
            float fever_gage_max = MainGameSettings.Rule.fever_gage_max;
            if (MainGameScene.Rule.IsBoostItemFlag(BoostItemID.FeverPlus))
            {
                fever_gage_max += MainGameSettings.Rule.fever_plus_time_frame;
            }
            fever_timer.Restart(fever_gage_max);
            fever_gage = 0;
            fruits_groupspawn_count_ = 0;

            fruits_spawn_timer_.End();
            fruits_groupspawn_timer_.Restart();
            fever_start_item_ins_ = null;
            // Picks the first group's center for this stage.
            RecalcFruitsGroupSpawnPos(ref fruits_groupspawn_base_pos_);

            get_time_extend_fruits_groupspawn_timer_.End();
            is_login_bonus_fever_ = false;
            // リソースを先読みしておく (ここでしかリソースを保持してないので)
            PreloadResource();
        }

        // リソースを先読み
        void PreloadResource()
        {
            // Instantiates and immediately destroys the fever item and each fruit resource so they
            // are loaded before fever starts; fever_start_item_res_ must be assigned.
            GameObject g = Instantiate(fever_start_item_res_) as GameObject;
            Destroy(g);
            for (int i = 0; i != fruits_params_.Length; i++)
            {
                g = fruits_params_.GetResource(i) as GameObject;
                g = Instantiate(g) as GameObject;
                Destroy(g);
            }
        }

        // 解放
        public void Release()
        {
            // Destroys the fever item, ends fever if it is on, then destroys every child,
            // including fruits parented here.
            if (fever_start_item_ins_)
            {
                Destroy(fever_start_item_ins_.gameObject);
            }
            EndFeverMode();
            // Destroy takes effect at the end of the frame, so childCount stays the same while
            // this loop runs.
            for (int i = 0; i != transform.childCount; i++)
            {
                var t = transform.GetChild(i);
                Destroy(t.gameObject);
            }
        }

        // 更新
        public void Update()
        {
            // リザルトシーンの場合、FEVER堪らない
            if (MainGameScene.NowState == MainGameScene.GameState.Result)
            {
                return;
            }

            if (MainGameScene.NowState == MainGameScene.GameState.Failed)
            {
                return;
            }

            // Each fever frame runs group spawning, follow-up spawning and the countdown, in that
            // order.
            if (is_fever)
            {
                // 画面上にあるフルーツがなくなったら生成開始
                fruits_spawn_timer_.Update(Util.update_frame);
                // Counts active gimmicks whose local ID has the base bit for the current fever
                // kind; a login bonus fever counts only LoginBonusFruitsBase IDs, so ordinary
                // fruits left on screen do not hold back spawning.
                int alive_fruits_num = 0;
                for (int i = 0; i != MainGameScene.CharaMng.GimmickList.Count; i++)
                {
                    var g = MainGameScene.CharaMng.GimmickList[i];
                    // ログインボーナスフィーバー中
                    if (is_login_bonus_fever_)
                    {
                        // ゲームオブジェクトが生成されて、かつ、ログインボスフルーツの場合
                        if (g.gameObject.activeInHierarchy && (g.entity_.GetLocalID() & (uint)MainGimmick.LocalID.LoginBonusFruitsBase) != 0)
                        {
                            ++alive_fruits_num;
                        }
                    }
                    else
                    {
                        if (g.gameObject.activeInHierarchy && (g.entity_.GetLocalID() & (uint)MainGimmick.LocalID.FruitsBase) != 0)
                        {
                            ++alive_fruits_num;
                        }
                    }
                }
                // A group may run when the interval timer is zero or no fruit is active, so
                // collecting every fruit resumes spawning without waiting for the timer.
                if (fruits_spawn_timer_.is_zero || alive_fruits_num == 0)
                {
                    // 生成条件満たす場合上限より低い数なら生成開始
                    if (alive_fruits_num < fruits_spawn_max_)
                    {
                        // フルーツ集まりタイマー
                        if (fruits_groupspawn_count_ < fruits_groupspawn_count_max_)
                        {
                            // One fruit spawns each time this timer reaches zero until the group
                            // holds fruits_groupspawn_count_max_ fruits (6 by default).
                            fruits_groupspawn_timer_.Update(Util.update_frame);
                            if (fruits_groupspawn_timer_.is_zero)
                            {
                                // The returned object may be a reused inactive one, so its
                                // position is set before it is activated.
                                var g = InstantiateFruitsObject();
                                g.transform.position = GetEmptyGroupSpawnPos(fruits_groupspawn_base_pos_);
                                g.gameObject.SetActive(true);
                                fruits_groupspawn_timer_.Restart();
                                fruits_groupspawn_count_++;
                            }
                        }
                        else
                        {
                            // 初期化
                            fruits_groupspawn_count_ = 0;
                            // Group finished: counters and both timers restart and a new center is
                            // picked for the next group.
                            fruits_spawn_timer_.Restart();
                            fruits_groupspawn_timer_.Restart();
                            RecalcFruitsGroupSpawnPos(ref fruits_groupspawn_base_pos_);
                        }
                    }
                }
                //  取得時アイテムスポーン処理
                if (get_time_extend_fruits_groupspawn_timer_.is_active)
                {
                    // Runs only while a burst started by AddFeverTime is active.
                    get_time_extend_fruits_groupspawn_timer_.Update(Util.update_frame);
                    if (get_time_extend_fruits_groupspawn_timer_.is_zero)
                    {
                        var g = InstantiateFruitsObject();
                        g.transform.position = GetEmptyGroupSpawnPos(get_time_extend_fruits_groupspawn_base_pos_);
                        g.gameObject.SetActive(true);
                        get_time_extend_fruits_groupspawn_count_++;
                        if (get_time_extend_fruits_groupspawn_count_ < 4)
                        {
                            get_time_extend_fruits_groupspawn_timer_.Restart();
                        }
                    }
                }

                // 一定時間経過で消える
                fever_timer.Update(Util.update_frame);
                if (fever_timer.is_zero)
                {
                    EndFeverMode();
                }

                // フィーバーエネルギーゲージを減らす
                fever_gage = fever_timer.GetCountRatio();
            }
            else
            {
                //  エナジー使用 
                if (auto_fever && fever_gage >= 1.0f)
                {
                    StartFeverMode();
                }
            }
        }

        /// <summary>
        /// Asks the field for an empty position with 0.5 as the first argument and the scatter
        /// range truncated to int, plus 2 on the fourth argument; the default range of 2 gives 2,
        /// 2, 4, 2.
        /// </summary>
        void RecalcFruitsGroupSpawnPos(ref Vector3 pos)
        {
            pos = MainGameScene.FieldMng.GetEmptyPos(0.5f, (int)fruits_spawn_randomrange_, (int)fruits_spawn_randomrange_, (int)fruits_spawn_randomrange_ + 2, (int)fruits_spawn_randomrange_);
        }
        /// <summary>
        /// Tries up to ten random offsets within the scatter range on x and z and returns the first
        /// that CheckEmptyPos accepts; if none passes, base_pos is returned unchanged even if
        /// occupied.
        /// </summary>
        Vector3 GetEmptyGroupSpawnPos(Vector3 base_pos)
        {
            for (int i = 0; i < 10/*まで調べる*/; i++)
            {
                Vector3 center_wk = base_pos;
                center_wk.x += Random.Range(-fruits_spawn_randomrange_, fruits_spawn_randomrange_);
                center_wk.z += Random.Range(-fruits_spawn_randomrange_, fruits_spawn_randomrange_);
                //半径分狭める
                float tmp_wk = 0.5f;
                if (center_wk.x < MainGameScene.FieldMng.FieldWidthMax - tmp_wk)
                    center_wk.x -= tmp_wk;
                if (center_wk.x > MainGameScene.FieldMng.FieldWidthMin + tmp_wk)
                    center_wk.x += tmp_wk;
                if (center_wk.z < MainGameScene.FieldMng.FieldHeightMax - tmp_wk)
                    center_wk.z -= tmp_wk;
                if (center_wk.z > MainGameScene.FieldMng.FieldHeightMin + tmp_wk)
                    center_wk.z += tmp_wk;

                if (MainGameScene.FieldMng.CheckEmptyPos(center_wk.x, center_wk.z))
                {
                    return center_wk;
                }
            }
            return base_pos;
        }

        /// <summary>
        /// Instantiates FeverStartItemRes, parents it here keeping local transform, then places it
        /// at an empty field position; Release destroys it.
        /// </summary>
        public void SpawnFeverItem()
        {
            GameObject g = Instantiate(FeverStartItemRes.gameObject);
            fever_start_item_ins_ = g.GetComponent<GimmickReference>();
            fever_start_item_ins_.transform.SetParent(transform, false);
            fever_start_item_ins_.transform.position = MainGameScene.FieldMng.GetEmptyPos(0.5f, 0, 0, 5, 1);
        }
        /// <summary>
        /// Adds time straight onto the fever countdown and starts a follow-up burst of fruits
        /// around add_pos, resetting any burst already running.
        /// </summary>
        public void AddFeverTime(float time, Vector3 add_pos)
        {
            fever_timer.time_count += time;

            get_time_extend_fruits_groupspawn_base_pos_ = add_pos;
            get_time_extend_fruits_groupspawn_timer_.Restart();
            get_time_extend_fruits_groupspawn_count_ = 0;
        }
        // オブジェクトを取得あるいは生成
        GimmickReference InstantiateFruitsObject()
        {
            // Picks a weighted random index, turns it into a local ID as base plus index, and
            // reuses an inactive gimmick with that ID before instantiating a new one under this
            // object.
            if (is_login_bonus_fever_)
            {
                // ↓のスクリプトと同じ
                int index = bonus_stage_fruits_params_.GetRandIndex();
                // A coin is swapped for index 0 while another coin is active, so this path adds no
                // second coin.
                if (index == (int)MainGimmick.LocalID.LoginBonusCoin - (int)MainGimmick.LocalID.LoginBonusFruitsBase)
                {
                    if (MainGameScene.CharaMng.GimmickList.Find(s => s.gameObject.activeInHierarchy && s.LocalID == (uint)MainGimmick.LocalID.LoginBonusCoin))
                    {
                        index = 0;
                    }
                }
                // A diamond falls back to index 0 when scene, saved and active diamonds together
                // reach GameManager.DiamondMax, or when scene plus active diamonds exceed 7.
                if (index == (int)MainGimmick.LocalID.LoginBonusDiamond - (int)MainGimmick.LocalID.LoginBonusFruitsBase)
                {
                    int diamond = (int)MainGameScene.Diamond + (int)SaveDataManager.PlayData.Diamond + MainGameScene.CharaMng.GetActiveDiamondCount();
                    if (diamond >= GameManager.DiamondMax)
                    {
                        index = 0;
                    }
                    if ((int)MainGameScene.Diamond + MainGameScene.CharaMng.GetActiveDiamondCount() > 7)
                    {
                        index = 0;
                    }
                }

                uint local_id = (uint)MainGimmick.LocalID.LoginBonusFruitsBase + (uint)index;
                var used = MainGameScene.CharaMng.GimmickList.Find(s => s.gameObject.activeInHierarchy == false && s.entity_.GetLocalID() == local_id);
                // あれば確保してゲームオブジェクトを取得
                if (used)
                {
                    // The GimmickReference sits on the parent of the matched entity, one level
                    // above it.
                    return used.transform.parent.GetComponent<GimmickReference>();
                }
                // 確保できてなければ新しいオブジェクトを生成
                GameObject g = Instantiate(bonus_stage_fruits_params_.GetResource(index) as GameObject) as GameObject;
                g.transform.SetParent(transform, false);
                return g.GetComponent<GimmickReference>();
            }
            else
            {
                // ↓のスクリプトと同じ
                int index = fruits_params_.GetRandIndex();
                // Any active Diamond gimmick replaces the random pick with index 1.
                if (MainGameScene.CharaMng.GimmickList.Find(s => s.gameObject.activeInHierarchy && s.LocalID == (uint)MainGimmick.LocalID.Diamond))
                {
                    index = 1;
                }

                // Reuse matches only if entry i of fruits_params_ corresponds to local ID
                // FruitsBase plus i.
                uint local_id = (uint)MainGimmick.LocalID.FruitsBase + (uint)index;
                var used = MainGameScene.CharaMng.GimmickList.Find(s => s.gameObject.activeInHierarchy == false && s.entity_.GetLocalID() == local_id);
                // あれば確保してゲームオブジェクトを取得
                if (used)
                {
                    return used.transform.parent.GetComponent<GimmickReference>();
                }
                // 確保できてなければ新しいオブジェクトを生成
                GameObject g = Instantiate(fruits_params_.GetResource(index) as GameObject) as GameObject;
                g.transform.SetParent(transform, false);
                return g.GetComponent<GimmickReference>();
            }
        }

        // 自動フィーバー変更
        public void ChangeAutoFever(bool enable)
        {
            auto_fever = !auto_fever;
        }
        /// <summary>
        /// Does nothing while fever is on. Starts fever music and the field's fever state; a login
        /// bonus fever then sets the timer from login_stage_gage_max, while other fevers play the
        /// Fever trigger, show FieldBlank and, unless the puck is in GiantGrowth, turn on its
        /// Critical speed limit.
        /// </summary>
        public void StartFeverMode(bool is_login_bonus = false)
        {
            if (is_fever)
            {
                return;
            }
            fever_gage = 1.0f;

            is_login_bonus_fever_ = is_login_bonus;
            if (fever_gage <= 0.1f)
            {
                return;
            }
            MainGameScene.UIMng.FeverGage.transform.parent.gameObject.SetActive(true);

            // フィーバータイマースタート
            fever_timer.Restart();
            // With the gauge at 1, the count starts at the timer's full time_max; the gauge is
            // then emptied.
            fever_timer.time_count = fever_timer.time_max * fever_gage;
            fever_gage = 0.0f;

            // フィーバー音を流す
            SoundManager.RequestBGM(BGMDef.Tag.M05_FEVER, 15);

            // 壁を変更する
            MainGameScene.FieldMng.StartFever();

            // For login bonus fevers this Restart replaces the count set above.
            if (is_login_bonus_fever_)
            {
                // ログインボーナスなら、フィーバー時間可変
                fever_timer.Restart(MainGameSettings.Rule.login_stage_gage_max);
            }
            else
            {
                MainGameScene.MainEffect.Play(MainEffect.Triggers.Fever);
                MainGameScene.FieldMng.FieldBlank.SetActive(true);

                // オオナリ中は影響なし
                if (!MainGameScene.CharaMng.GetPlayerPuck().entity_.IsState(MainEntity.State.GiantGrowth))
                {
                    MainGameScene.CharaMng.GetPlayerPuck().speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.Critical, true);
                }
            }


            // is_fever is set after all setup, so fever_start_event listeners already see fever as
            // on.
            is_fever = true;
            MainGameScene.CharaMng.GetPlayerPuck().speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.Fever, true);
            MainGameScene.Rule.AddFeverCounterCounter();

            if (fever_start_event != null)
            {
                fever_start_event();
            }
        }
        /// <summary>
        /// Returns at once outside fever, so a second call does nothing.
        /// </summary>
        public void EndFeverMode()
        {
            if (!is_fever)
            {
                return;
            }
            if (!is_login_bonus_fever_)
            {
                SoundManager.RequestBGM(BGMDef.Tag.M02_PLAYGAME1, 60);
                // 壁を変更する
                MainGameScene.FieldMng.FieldBlank.SetActive(false);
            }
            MainGameScene.FieldMng.EndFever();

            MainGameScene.UIMng.FeverGage.transform.parent.gameObject.SetActive(false);
            is_fever = false;
            MainGameScene.MainEffect.Play(MainEffect.Triggers.FeverEnd);

            fever_gage = 0.0f;

            // Each child here must carry MainEntityReference; deactivating them hides every fruit
            // and item parented to this object.
            for (int i = 0; i != transform.childCount; i++)
            {
                var g = transform.GetChild(i).GetComponent<MainEntityReference>();
                g.gameObject.SetActive(false);
            }

            MainGameScene.CharaMng.GetPlayerPuck().speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.Fever, false);
            // Flags the fever-end wave on the rule after fever state is cleared, then notifies
            // fever_end_event listeners.
            MainGameScene.Rule.IsFeverEndWave = true;

            if (fever_end_event != null)
            {
                fever_end_event();
            }
        }
    }

} // namespace app.main
