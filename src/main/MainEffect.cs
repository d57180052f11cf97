/*
 * Drives the main scene's presentation effects: it fires Animator triggers on its own Animator,
 * the commend and time-up animators and the result star animator, shows result stars and
 * spotlights by score, recolors the border's shared material, and moves or strips the player puck
 * for victory and result sequences. Trigger hashes are built once from the Triggers enum names
 * plus the "Trigger" suffix, so Play needs only the enum value. Awake must run before Play or
 * PlayCommendAnim, because it caches the Animator and swaps the commend prefab references for
 * parented instances. StartMotion and EndMotion only relay a trigger to subscribers of the two
 * events.
 */
using UnityEngine;

namespace app.main
{
  public class MainEffect : MonoBehaviour
  {

        /// <summary>
        /// Each name before Max maps to an Animator trigger named as the enum name plus "Trigger",
        /// e.g. Fever becomes "FeverTrigger". Max only sizes the hash table, so new values go
        /// before it and need a matching trigger parameter in the controller.
        /// </summary>
        public enum Triggers
        {
            SceneStartLoop = 0,
            SceneStart,
            SceneEnd,
            Fever,
            FeverEnd,
            SceneFailed,
            SceneResult,
            LoginShot,
            LoginShotEnd,
            SceneEndRescue,
            RescueEnd,
            Max
        }
        private const string TRIGGER_NAME = "Trigger";
        /// <summary>
        /// Indexed by (int)Triggers and filled during static initialization, so the table exists
        /// before any instance calls Play.
        /// </summary>
        private static readonly int[] TRIGGERS = TriggerInitialize();


        private static readonly int COMMEND_TRIGGER = Animator.StringToHash("Unique1Trigger");
        private static readonly int TIMEUP_PLAY_TRIGGER = Animator.StringToHash("PlayTrigger");
        private static readonly int TIMEUP_STOP_TRIGGER = Animator.StringToHash("StopTrigger");

        public delegate void MotionStartEvent(Triggers trigger);
        public delegate void MotionEndEvent(Triggers trigger);


        public event MotionEndEvent motion_end_event_;
        public event MotionStartEvent motion_start_event_;

        /// <summary>
        /// Hashes every value below Max, using the enum member name from ToString; SceneStart
        /// yields the hash of "SceneStartTrigger".
        /// </summary>
        static int[] TriggerInitialize()
        {
            var result = new int[(int)Triggers.Max];
            for (int i = 0; i < (int)Triggers.Max; ++i)
            {
                result[i] = Animator.StringToHash(((Triggers)i).ToString() + TRIGGER_NAME);
            }
            return result;
        }

        public void ShowMissionComp()
        {
            mission_a_complished_.gameObject.SetActive(true);
        }
        public void HideMissionComp()
        {
            mission_a_complished_.gameObject.SetActive(false);
        }

        Animator anim_;

        [SerializeField]
        ParticleSystem highscore_effect_;

        /// <summary>
        /// The color changes below go through sharedMaterial, so every renderer using that material
        /// is recolored, not only this one.
        /// </summary>
        [SerializeField]
        public MeshRenderer border_renderer_;
        Material border_material_;

        [SerializeField]
        Animator result_star_anim_;

        /// <summary>
        /// Trigger on result_star_anim_, fired by PlayResultStarMotion.
        /// </summary>
        int rescue_end_star_mot_trigger = Animator.StringToHash("RescueEndStarTrigger");

        /// <summary>
        /// Hashed with its layer prefix as a full state path, the form Animator.Play accepts, and
        /// played on the player puck's Animator.
        /// </summary>
        int victory_end_mot_state_hash = Animator.StringToHash("Base Layer.anim_sp01");

        [SerializeField]
        GameObject mission_a_complished_;

        [SerializeField]
        MainRescue rescue_;
        public MainRescue Rescue
        {
            get
            {
                return rescue_;
            }
        }

        /// <summary>
        /// Inspector prefab references; Awake overwrites each slot with its instance. Awake also
        /// writes commend_anims_[i] for each entry, so this array may hold no more than the three
        /// animator slots.
        /// </summary>
        [SerializeField]
        GameObject[] commend_prefabs_ = new GameObject[3];
        Animator[] commend_anims_ = new Animator[3];

        /// <summary>
        /// Indexed by the time value passed to PlayTimeup and StopTimeup.
        /// </summary>
        [SerializeField]
        Animator[] scene_timeup_ = new Animator[10];

        [SerializeField]
        public SpriteRenderer[] result_stars_ = new SpriteRenderer[3];

        /// <summary>
        /// 結果用スポットライト
        /// </summary>
        [SerializeField]
        private MeshRenderer[] spot_lights_ = new MeshRenderer[3];

        /// <summary>
        /// 初期化
        /// </summary>
        void Awake()
        {
            // Animtorのみ初期化
            anim_ = GetComponent<Animator>();

            // Clones each prefab and parents the clone here with worldPositionStays false, so it
            // keeps the prefab's local transform; the clone's Animator is cached for
            // PlayCommendAnim.
            for (int i = 0; i < commend_prefabs_.Length; ++i)
            {
                commend_prefabs_[i] = Instantiate(commend_prefabs_[i]) as GameObject;
                commend_prefabs_[i].transform.SetParent(this.transform, false);
                commend_anims_[i] = commend_prefabs_[i].GetComponent<Animator>();
            }
        }

        /// <summary>
        /// Hides every result star; SetResultStar makes them visible again.
        /// </summary>
        public void Initialize()
        {
            for (int i = 0; i < result_stars_.Length; ++i)
            {
                result_stars_[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shows every star, whitening the first rank stars and graying the rest; with three stars
        /// and rank 2, stars 0 and 1 are white and star 2 gray. A rank of 0 or less grays all, a
        /// rank of 3 or more whitens all.
        /// </summary>
        public void SetResultStar(int rank)
        {
            for (int i = 0; i < result_stars_.Length; ++i)
            {
                result_stars_[i].gameObject.SetActive(true);
                if (i < rank)
                {
                    result_stars_[i].color = Color.white;
                }
                else
                {
                    result_stars_[i].color = Color.gray;
                }
            }
        }

        public void ApplyStageStartColor(MainFieldParam param)
        {
            border_renderer_.sharedMaterial.color = param.StartPlateColor;
        }

        /// <summary>
        /// A win restores the current field's start plate color through ApplyStageStartColor; a
        /// loss sets a fixed color instead.
        /// </summary>
        public void ApplyStageResultColor(bool is_win)
        {
            if (is_win)
            {
                ApplyStageStartColor(MainGameScene.FieldMng.FieldParam);
            }
            else
            {
                border_renderer_.sharedMaterial.color = new Color(0.18f, 0.23f, 0.37f);
            }
        }

        /// <summary>
        /// Triggers.Max or any value outside the enum throws, because TRIGGERS holds exactly Max
        /// hashes.
        /// </summary>
        public void Play(Triggers trigger)
        {
            anim_.SetTrigger(TRIGGERS[(int)trigger]);
        }

        /// <summary>
        /// Only forwards trigger to motion_start_event_ listeners; it does not touch the Animator,
        /// so callers announce a motion that Play has already started.
        /// </summary>
        public void StartMotion(Triggers trigger)
        {
            if(motion_start_event_ != null)
            {
                motion_start_event_(trigger);
            }
        }
        public void EndMotion(Triggers trigger)
        {
            if (motion_end_event_ != null)
            {
                motion_end_event_(trigger);
            }
        }

        /// <summary>
        /// Runs PlayPuckVictoryMotionStart first, then moves the puck to the origin and puts its
        /// entity into BonusResult; with no player puck only the first step's check runs.
        /// </summary>
        public void PlayPuckBonusStageResultMotion()
        {
            PlayPuckVictoryMotionStart();
            PlayerPuck player_puck = MainGameScene.CharaMng.GetPlayerPuck();
            if (player_puck)
            {
                player_puck.transform.position = Vector3.zero;
                player_puck.entity_.SetState(MainEntity.State.BonusResult, true);
            }
        }
        /// <summary>
        /// Disables the puck's sphere collider so it no longer collides, and turns off its Critical
        /// speed limit entry for the victory motion.
        /// </summary>
        public void PlayPuckVictoryMotionStart()
        {
            PlayerPuck player_puck = MainGameScene.CharaMng.GetPlayerPuck();
            if (player_puck)
            {
                player_puck.sphere_col.enabled = false;
                player_puck.speed_limit_.SetActive(MainEntitySpeedLimit.AcceleType.Critical, false);
            }
        }
        /// <summary>
        /// The puck move needs a player puck, but the clearing, shader reset and spotlight steps
        /// below run even when none exists.
        /// </summary>
        public void PlayPuckPositionZero()
        {
            PlayerPuck player_puck = MainGameScene.CharaMng.GetPlayerPuck();
            if (player_puck)
            {
                player_puck.transform.position = Vector3.zero;
            }
            MainGameScene.CharaMng.ClearPlayerShell(); // プレイヤーの子供である全シェルを削除

            MainGameScene.CharaMng.ClearEnemyAll();
            MainGameScene.CharaMng.HideGimmickList();

            // 色もリセット
            Color tmp_white = new Color(1.0f, 1.0f, 1.0f);
            Color tmp_green = new Color(1.0f, 1.0f, 1.0f);
            Color rim_color = new Color(0.52f, 0.3f, 1.0f);
            GameManager.InitCharaShaderValue(tmp_white, tmp_green, rim_color);
            // Turns on spotlights and result stars from the current score.
            UpdateSpotLight(true);

            // 救出成功の場合、ステージ開始した際に元の位置に戻しておく
            if (!MainGameScene.IsFailure() && MainGameScene.RescueSuccess && !MainGameScene.EndRescueScene)
            {
                // Calls GetPlayerPuck without the check above, so this branch needs a puck to
                // exist. It runs only for a non-failed, successful rescue whose rescue scene has
                // not ended yet, parking the puck at Util.INVALID_VEC3.
                MainGameScene.CharaMng.GetPlayerPuck().transform.position = Util.INVALID_VEC3;
            }
        }


        /// <summary>
        /// With enable true, compares the score against the stage thresholds from score_3_ down and
        /// picks lights and star rank; e.g. thresholds 100, 200, 300 and a score of 250 take the
        /// score_2_ branch, enabling lights 1 and 2 and two stars. Scores under score_1_ get the
        /// same result as reaching it. Indexes 0 to 2 are used directly, so spot_lights_ needs
        /// three entries.
        /// </summary>
        public void UpdateSpotLight(bool enable)
        {
            if (enable)
            {
                if (MainGameScene.StageParam.score_3_ <= MainGameScene.Score.score) // スコア3以上は全部表示
                {
                    spot_lights_[0].enabled = true;
                    spot_lights_[1].enabled = true;
                    spot_lights_[2].enabled = true;
                    SetResultStar(3);
                }
                else if (MainGameScene.StageParam.score_2_ <= MainGameScene.Score.score) // スコア2以上(3以下)は2番目と3番目を表示
                {
                    spot_lights_[0].enabled = false;
                    spot_lights_[1].enabled = true;
                    spot_lights_[2].enabled = true;
                    SetResultStar(2);
                }
                else if (MainGameScene.StageParam.score_1_ <= MainGameScene.Score.score)//スコア1以上(2以下)は1番目だけ 
                {
                    spot_lights_[0].enabled = true;
                    spot_lights_[1].enabled = false;
                    spot_lights_[2].enabled = false;
                    SetResultStar(1);
                }
                else // それ以下でも1番目だけ出す
                {
                    spot_lights_[0].enabled = true;
                    spot_lights_[1].enabled = false;
                    spot_lights_[2].enabled = false;
                    SetResultStar(1);
                }
            }
            else
            {
                spot_lights_[0].enabled = false;
                spot_lights_[1].enabled = false;
                spot_lights_[2].enabled = false;
            }

            // パーティクルのオンオフもする
            for (int i = 0; i < spot_lights_.Length; i++)
            {
                // Each light's first child, when it has a MeshRenderer, follows enable rather than
                // the per-light choice above, so every child particle renderer turns on or off
                // together.
                if (spot_lights_[i].transform.childCount > 0)
                {
                    MeshRenderer particle_render = spot_lights_[i].transform.GetChild(0).GetComponent<MeshRenderer>();
                    if (particle_render != null)
                    {
                        particle_render.enabled = enable;
                    }
                }
            }
        }

        /// <summary>
        /// Setting EndRescueScene makes later PlayPuckPositionZero calls skip parking the puck, and
        /// ApplyStageResultColor(true) restores the field's start border color.
        /// </summary>
        public void EndRescue()
        {
            // SpotLightの位置ずらす関連をオフる
            UpdateSpotLight(false);
            MainGameScene.CharaMng.PlayerRoot.SetActive(true);
            Play(Triggers.RescueEnd);
            rescue_.gameObject.SetActive(false);
            MainGameScene.EndRescueScene = true;
            ApplyStageResultColor(true);
            SoundManager.FadeBGM(60, 1.0f);
        }

        /// <summary>
        /// プレイヤー　枠外演出開始　枠外演出の終了モーションへ移動
        /// </summary>
        void PlayPuckVictoryEndMotion()
        {
            // Jumps the puck's Animator straight into the victory end state with Animator.Play,
            // bypassing trigger transitions; a player puck must exist.
            MainGameScene.CharaMng.GetPlayerPuck().transform.position = Vector3.zero;
            Animator anim = MainGameScene.CharaMng.GetPlayerPuck().GetComponent<Animator>();
            if (anim != null)
            {
                anim.Play(victory_end_mot_state_hash);
            }
            UpdateSpotLight(true);
        }
        /// <summary>
        /// PuckVictoryEndMotionの位置変更なし
        /// </summary>
        private void PlayPuckVictoryEndMotionIgnorePosition()
        {
            // Same as PlayPuckVictoryEndMotion but leaves the puck where it is.
            Animator anim = MainGameScene.CharaMng.GetPlayerPuck().GetComponent<Animator>();
            if (anim != null)
            {
                anim.Play(victory_end_mot_state_hash);
            }
            UpdateSpotLight(true);
        }

        void SetPlayerPositionZeroForce()
        {
            PlayerPuck player_puck = MainGameScene.CharaMng.GetPlayerPuck();
            if (player_puck)
            {
                player_puck.transform.position = Vector3.zero;
            }
        }

        // miniresult演出
        void PlayResultStarMotion()
        {
            // Fires RescueEndStarTrigger on the result star animator.
            result_star_anim_.SetTrigger(rescue_end_star_mot_trigger);
        }

        public void PlayHighScoreEffect()
        {
            // Plays only when highscore_effect_ is assigned and the score reaches the saved high
            // score for the stage in play; a tie also counts.
            if (MainGameScene.Score.score >= SaveDataManager.PlayData.GetHiScore(GameManager.GameParam.play_stage_) && highscore_effect_)
            {
                highscore_effect_.Play();
            }
        }
        /// <summary>
        /// The first call for a rank enables that Animator so it starts playing; later calls fire
        /// Unique1Trigger instead. The rank value indexes commend_anims_ directly, so EndRank
        /// values must stay below its length.
        /// </summary>
        public void PlayCommendAnim(MainRule.EndWaveParam.EndRank rank)
        {
            if (!commend_anims_[(int)rank].enabled)
            {
                commend_anims_[(int)rank].enabled = true;
            }
            else
            {
                commend_anims_[(int)rank].SetTrigger(COMMEND_TRIGGER);
            }
        }

        /// <summary>
        /// Times at or above scene_timeup_.Length are ignored; callers must pass a non-negative
        /// index. The Animator is enabled after the trigger is set.
        /// </summary>
        public void PlayTimeup(int time)
        {
            if (time >= scene_timeup_.Length)
            {
                return;
            }
            scene_timeup_[time].gameObject.SetActive(true);
            scene_timeup_[time].SetTrigger(TIMEUP_PLAY_TRIGGER);
            scene_timeup_[time].enabled = true;
        }
        /// <summary>
        /// Reactivates the object but leaves Animator.enabled as it is, so it depends on PlayTimeup
        /// having enabled that Animator.
        /// </summary>
        public void StopTimeup(int time)
        {
            if (time >= scene_timeup_.Length)
            {
                return;
            }
            scene_timeup_[time].gameObject.SetActive(true);
            scene_timeup_[time].SetTrigger(TIMEUP_STOP_TRIGGER);
        }
    }

} // namespace app.main
