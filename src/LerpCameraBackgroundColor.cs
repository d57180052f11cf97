/*
 * Cycles the camera's background colour through lerp_color_ in a loop. Each blend from one entry
 * to the next takes lerp_time_sec_ seconds, counted as frames by a Timer.
 */
using UnityEngine;

namespace app {
///<summary>
///	背景色変えるやつ
///</summary>
public class LerpCameraBackgroundColor : MonoBehaviour {
	[SerializeField]
	int lerp_time_sec_ = 1;
	[SerializeField]
	Color[] lerp_color_;
	[SerializeField]
	bool ignore_time_scale_;

	Camera camera_;
	Color prev_color_ = Color.white;
	Color now_color_ = Color.white;
	int now_index_;
	Timer timer_;
	
	void Awake () {
		camera_ = GetComponent<Camera>();
		// Starts blending from entry 0 toward entry 1, so lerp_color_ needs at least two colours.
		prev_color_ = lerp_color_[0];
		now_index_ = 1;
		now_color_ = camera_.backgroundColor;//最初は今背景になってる色にコードは合わせる
		timer_ = new Timer(lerp_time_sec_ * Util.fps,1);
		timer_.nocalc_time_frame = ignore_time_scale_;
		timer_.Restart();
		camera_.backgroundColor = prev_color_;
	}
	
	void Update () {
		now_color_.r = Mathf.Lerp(prev_color_.r,lerp_color_[now_index_].r,timer_.GetCountRatioMinus());
		now_color_.g = Mathf.Lerp(prev_color_.g,lerp_color_[now_index_].g,timer_.GetCountRatioMinus());
		now_color_.b = Mathf.Lerp(prev_color_.b,lerp_color_[now_index_].b,timer_.GetCountRatioMinus());
		now_color_.a = Mathf.Lerp(prev_color_.a,lerp_color_[now_index_].a,timer_.GetCountRatioMinus());

		timer_.Update(Util.update_frame);
		// When a step finishes, the colour it reached becomes the new start and the index wraps.
		// With three colours the index goes 1, 2, 0, 1.
		if(timer_.is_zero){
			prev_color_ = lerp_color_[now_index_];
			now_index_ ++;
			if(now_index_ >= lerp_color_.Length){
				now_index_ = 0;
			}
			timer_.Restart();
		}

		camera_.backgroundColor = now_color_;
	}
}
}
