/*
 * Spawn-side reference for gimmicks, built on MainEntityReference. It records how the gimmick was
 * spawned and decides in CheckSpawn whether a new instance may appear. In Initialize it caches the
 * Gimmick components of Entity and EntityIns and applies the states for the spawn type.
 * GimmickItemBlock and GimmickPigA set the spawn type on their drops, and GimmickCoin reads it to
 * decide whether to scatter.
 */
using UnityEngine;

namespace app.main
{
    //=======================================================
    // ギミック参照スクリプト
    //=======================================================
    public class GimmickReference : MainEntityReference
    {
        /// <summary>
        /// スポーンタイプ
        /// </summary>
        public enum SpawnType
        {
            Default,
            ItemBlock,
            /// <summary>
            /// Hostage spawns get the Unique2 and Hostage states. Hostage makes Gimmick ignore
            /// collisions and pause its lifetime timer.
            /// </summary>
            Hostage,
        }

        private Gimmick gimmick_;

        public Gimmick Gimmick_
        {
            get
            {
                return gimmick_;
            }
        }

        private Gimmick gimmick_ins_;

        public Gimmick GimmickIns_
        {
            get
            {
                return gimmick_ins_;
            }
        }

        SpawnType spawn_type_;

        public SpawnType GetSpawnType()
        {
            return spawn_type_;
        }

        public void SetSpawnType( SpawnType type )
        {
            spawn_type_ = type;
        }

        public override bool CheckSpawn()
        {
            // With no Gimmick component on Entity, no checks apply and spawning is allowed.
            Gimmick gimmick = this.Entity.GetComponent<Gimmick>();
            if (gimmick)
            {
                if (gimmick.LocalID == (uint)MainGimmick.LocalID.Diamond)
                {
                    // ダイヤ最大を超えていたら
                    // ダイヤ総数は７個以上超えない
                    int diamond_sum = (int)(MainGameScene.Diamond + SaveDataManager.PlayData.Diamond) + MainGameScene.CharaMng.GetActiveDiamondCount();
                    if ( diamond_sum >= GameManager.DiamondMax ) return false;

                    if ((int)MainGameScene.Diamond + MainGameScene.CharaMng.GetActiveDiamondCount() >= 7)
                    {
                        return false;
                    }
                }

                // 量産されたギミックと位置が近いと生成しません
                foreach (Gimmick other in MainGameScene.CharaMng.GimmickList)
                {
                    // ItemBlock spawns skip every proximity comparison, so drops can appear close
                    // to other gimmicks.
                    if (spawn_type_ == SpawnType.ItemBlock) continue;
                    // Dead gimmicks parented to this reference are ignored, so a previous instance
                    // in its death state does not block a respawn.
                    if (other.transform.parent && other.transform.parent.gameObject == this.gameObject && other.entity_.IsState(MainEntity.State.Death)) continue;

                    if (other.gameObject.activeInHierarchy)
                    {
                        // A sqrMagnitude below 0.1 means closer than about 0.316 units. Gimmicks
                        // 0.3 apart give 0.09 and block the spawn.
                        if ((other.transform.position - this.transform.position).sqrMagnitude < 0.1f)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        // 初期化
        public override void Initialize()
        {
            // gimmick_ comes from Entity and gimmick_ins_ from EntityIns. Only the first is
            // checked for null, and the error names this object.
            this.gimmick_ = this.Entity.GetComponent<Gimmick>();
            this.gimmick_ins_ = this.EntityIns.GetComponent<Gimmick>();

            if ( this.gimmick_ == null ) Util.LogError( "ギミックの参照を設定して下さい：" + this.name );

            // スポーンタイプ：ItemBlockのときステートに「Unique1」を追加
            if( spawn_type_ == SpawnType.ItemBlock ) this.EntityIns.SetState( MainEntity.State.Unique1 );

            // 人質だったらステートを変更
            if( spawn_type_ == SpawnType.Hostage )
            {
                this.EntityIns.SetState(MainEntity.State.Unique2);
                this.EntityIns.SetState(MainEntity.State.Hostage);
            }
        }
    }
}
