/*
 * Tracks one mission's progress as a counter toward a target. AddCount raises add_count_event_ on
 * each increment and complete_event_ only once, on the call that first reaches the target.
 * Initialize must run before counting, and calling it again resets the count and the completed
 * flag.
 */
namespace app.main
{
    public class MainMission
    {
        // ミッション完了やカウントアップを通知するためのデリゲート
        public delegate void CompleteEvent(MainMission mission);
        public event CompleteEvent complete_event_;
        public delegate void AddCountEvent(MainMission mission);
        public event AddCountEvent add_count_event_;

        public int complete_count_ { get; private set; } // 完了したカウント数
        public int complete_target_ { get; private set; } // 完了のためのカウント数
        public uint count_target_id_ { get; private set; } // どのIDの時のカウント？（プラントIDなど）
        public int mission_index_ { get; private set; } // ミッションの配列番号
        private bool is_complete_; // ミッションを完了させたかどうか
        public bool IsComplete { get { return is_complete_; } }

        // ミッションの初期化
        public void Initialize(int mission_index, uint count_target_id, int complete_target) {
            is_complete_ = false;
            mission_index_ = mission_index;
            complete_target_ = complete_target;
            complete_count_ = 0;
            count_target_id_ = count_target_id;
        }
        // バトルエンティティが破壊された場合
        public void DestroyEntity(MainEntity entity) {
            // カウント数を増やす
            AddCount();
        }
        // カウント数を増やす
        public void AddCount() {
            // カウントしたことを通知
            complete_count_++;
            if (add_count_event_ != null) {
                // This is raised before the completion check, so on the call that reaches the
                // target, handlers still see IsComplete as false.
                add_count_event_(this);
            }
            // 完了のカウント数になったら、完了イベントを呼ぶ
            if (!is_complete_ && complete_count_ >= complete_target_) {
                is_complete_ = true;
                if (complete_event_ != null) {
                    complete_event_(this);
                }
            }
        }
    }
}
