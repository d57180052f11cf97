/*
 * Keeps the running integer score of a game. Each gain is scaled by chain count, score type and a
 * ratio, then sent to add_score_event_ listeners and shown as floating text from a pool of four
 * HitScore objects. Initialize must run first: it allocates the static history, clears the score
 * and fills the pool that AddDraw and Release use. AddDraw goes through Add and then DrawScore.
 * RegistScore merges the final score into a static table of the ten best scores, shared by all
 * instances.
 */
using UnityEngine;
using System;

namespace app.main {
    public class MainScore {
        public enum ScoreType {
            Enemy,
            EnemyEscapeBomb,
            NoChain,
            None
        }

        public delegate void AddScoreEvent(MainScore score, float add_point);

        public event AddScoreEvent add_score_event_;
        public const int OLD_SCORE_COUNT = 10;
        
        public void SetScoreRatio(float ratio)
        {
            score_ratio_ = ratio;
        }

        public float ScoreRatio { get { return score_ratio_; } }
        
        public int score { get; private set; }
        private HitScore[] score_cache = new HitScore[4];
        /// <summary>
        /// Shared by every instance and kept in ascending order, so index 0 holds the lowest of the
        /// ten kept scores.
        /// </summary>
        public static float[] old_score = null;
        private GameObject hit_score_resource;
        private float score_ratio_ = 1.0f;

        
        
        // 初期化
        public void Initialize() {
            // Allocated only on the first Initialize, so the history survives later Initialize
            // calls.
            if(old_score == null) {
                old_score = new float[OLD_SCORE_COUNT];
                
                for(int k = 0; k < old_score.Length; k++) {
                    old_score[k] = 0;
                }
            }
            Clear();
            hit_score_resource = ResourceManager.Load<GameObject>("UI/MainGame/HitScore");
            for(int i = 0; i < score_cache.Length; i++) {
                GameObject instance = (GameObject)MonoBehaviour.Instantiate(hit_score_resource, Vector3.zero, Quaternion.identity);
                score_cache[i] = instance.GetComponent<HitScore>();
                instance.transform.SetParent(MainGameScene.NoRayCastMoveCanvas.transform, false);
            }
        }

        // 開放
        public void Release() {
            for(int i = 0; i < score_cache.Length; i++) {
                if(score_cache[i] != null && score_cache[i].gameObject != null) {
                    GameObject.Destroy(score_cache[i].gameObject); 
                }
            }
        }

        // スコアをクリア
        private void Clear()
        {
            score = 0;
            Array.Clear(score_cache, 0, score_cache.Length);
        }

        // スコアの加算のみ
        public float Add(float point, ScoreType type = ScoreType.None) {
            if(MainGameScene.NowState == MainGameScene.GameState.Failed) {
                return 0;
            }
            if(MainGameScene.StageParam.Rule == MainStageParam.RuleType.BonusStage) {
                return 0;
            }

            // スコア修正
            if(type != ScoreType.NoChain) {
                // Enemy gains grow with the chain as mag = 1 + chain_count × chain_score_mag,
                // capped at chain_score_mag_cap. For example, chain 4 with a setting of 0.1 gives
                // 1.4, which a cap of 1.3 cuts to 1.3. Escape-bomb gains always take the full cap.
                if(type == ScoreType.Enemy && MainGameScene.Chain.chain_count > 0) {
                    float mag = (1.0f + MainGameScene.Chain.chain_count * MainGameSettings.Rule.chain_score_mag);
                    if(mag > MainGameSettings.Rule.chain_score_mag_cap) {
                        mag = MainGameSettings.Rule.chain_score_mag_cap;
                    }
                    point = point * mag;
                } else if(type == ScoreType.EnemyEscapeBomb) {
                    point = point * MainGameSettings.Rule.chain_score_mag_cap;
                }
                point = point * score_ratio_;
            }
            // 加算
            this.score += (int)point;
            
            if(add_score_event_ != null) {
                add_score_event_(this, point);
            }
            
            return point;
        }

        // スコア描画
        public void AddDraw(float point, Vector3 world_pos, ScoreType type = ScoreType.None) {
            point = Add(point, type);

            // No popup is shown when the gain truncates to zero, which includes the blocked cases
            // where Add returns 0.
            if((int)point <= 0) {
                return ;
            }
            
            Vector3 pos = Camera.main.WorldToScreenPoint(world_pos);
            
            // ヒットスコア描画
            HitScore hit_score = Array.Find(score_cache, s => {
                return s.gameObject.activeSelf == false;
            });
            if(hit_score) {
                // 非アクティブのインスペクタが見つけた場合、そいつを使用
                DrawScore(hit_score, point, type, pos);
            } else {
                // 見つからないなら時間が一番古いやつを使用
                float min = float.MaxValue;
                foreach(var s in score_cache) {
                    if(s.Timer < min) {
                        min = s.Timer;
                        hit_score = s;
                    }
                }
                DrawScore(hit_score, point, type, pos);
            }
        }

        // スコア描画
        private void DrawScore(HitScore score, float point, ScoreType type, Vector3 pos) {
            // The display size uses a fixed 0.05 per chain step, not the rule setting. Escape-bomb
            // gains jump to 2.0, and both are capped at 1.5. Blue falls as the size grows: chain 0
            // gives size 1.0 and blue 0.5, while chain 10 or a bomb gives 1.5 and blue 0, a pure
            // yellow.
            float mag = (1.0f + MainGameScene.Chain.chain_count * 0.05f);
            if (type == ScoreType.EnemyEscapeBomb) {
                mag = 2.0f;
            }
            Color color = Color.black;
            float chain_mag_border = 1.5f;
            if (mag > chain_mag_border) {
                mag = chain_mag_border;
            }
            color.r = 1.0f;
            color.g = 1.0f;
            color.b = Mathf.Clamp(chain_mag_border - mag, 0.0f, 1.0f);
            score.Show( (int)point , mag, color, pos);

        }

        // スコア履歴セーブ
        public void RegistScore() {
            if(score <= 0) {
                return;
            }

            // Replacing the lowest entry and re-sorting keeps the ten highest scores. With the
            // table at nine zeros and 500, a score of 300 replaces a zero and sorts in below 500.
            if(score > old_score[0]) {
                old_score[0] = score;
            }

            // ソートしておく
            Array.Sort(old_score);
        }

    }
}
