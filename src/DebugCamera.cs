/*
 * A debug-only orbit camera: in non-debug builds Start disables it and Update does nothing. Each
 * frame Update stores the mouse position in offset, runs UpdateCore, then copies offset to
 * old_offset, so UpdateCore sees a one-frame mouse delta. Holding Left Alt starts control. After
 * Alt is released the camera keeps orbiting target_trans_ or target_pos_ with the last angle and
 * distance, until Escape ends it.
 */
using UnityEngine;

namespace app
{
	/// <summary>
	/// デバッグ用カメラ
	/// </summary>
	public class DebugCamera : MonoBehaviour
	{
		// カメラオフセット
		private Vector3 offset;
		private Vector3 old_offset;

		[SerializeField] public Vector3 angle_ = new Vector3(45.0f, 0.0f, 0.0f);
		[SerializeField] public float distance_ = 10.0f;

		/// <summary>
		/// 操作できないならfalseを渡してちょ
		/// </summary>
		public bool is_enable_ { get; set; }
		/// <summary>
		/// カメラ動いてる
		/// </summary>
		public bool is_active_ { get; private set; }
		/// <summary>
		/// 角度
		/// </summary>
		public Vector3 angle { get { return angle_; } set { angle_ = value; } }
		/// <summary>
		/// 距離
		/// </summary>
		public float distance { get { return distance_; } set { distance_ = value; } }
		/// <summary>
		/// 追従目標位置
		/// </summary>
		public Vector3 target_pos_ { get; set; }
		/// <summary>
		/// 追従目標
		/// </summary>
		public Transform target_trans_ { get; set; }

		// Use this for initialization
		void Start()
		{
			if (!Debug.isDebugBuild)
			{
				is_active_ = false;
				is_enable_ = false;
				return;
			}

			is_active_ = false;
			is_enable_ = true;
			target_trans_ = null;
		}

		// Update is called once per frame
		void Update()
		{
			if (!Debug.isDebugBuild)
			{
				return;
			}

			offset.x = Input.mousePosition.x; offset.y = Input.mousePosition.y;

			is_active_ = UpdateCore();

			old_offset = offset;
		}

		/// <summary>
		/// 更新内部処理。操作中はtrueになる。
		/// </summary>
		bool UpdateCore()
		{
			if (!is_enable_)
			{
				return false;
			}

			Camera cam = GetComponent<Camera>();
			if (cam == null)
			{
				return false;
			}

			// Desktop
			if (Input.GetKey(KeyCode.LeftAlt))
			{
				// On activation, the current position's distance from the world origin and
				// Camera.main's rotation, in radians, become the starting orbit.
				if (!is_active_)
				{
					distance_ = transform.position.magnitude;
					angle_ = Camera.main.transform.rotation.eulerAngles * Mathf.Deg2Rad;
				}

				is_active_ = true;

				float dx = offset.x - old_offset.x;
				float dy = offset.y - old_offset.y;

				if (Input.GetMouseButton(0))
				{
					angle_.x -= dy * 0.01f; angle_.y += dx * 0.01f;
					if (angle_.y < 0) { angle_.y += 2 * Mathf.PI; }
					if (angle_.y > 2 * Mathf.PI) { angle_.y -= 2 * Mathf.PI; }
					// Pitch is clamped just under plus or minus π/2 so the view never points
					// straight up or down, where LookAt with Vector3.up has no clear roll.
					if (angle_.x < -1.5607964f) { angle_.x = -1.5607964f; }
					if (angle_.x > 1.5607964f) { angle_.x = 1.5607964f; }
				}
				if (Input.GetMouseButton(1))
				{
					// Zoom scales with distance: at 10 with dx+dy = 4, the distance grows by
					// 4*0.05*1 = 0.2.
					distance_ += (dx + dy) * 0.05f * (distance_ * 0.1f);
					if (distance_ <= 0.01f) { distance_ = 0.01f; }
				}
				if (Input.GetMouseButton(2))
				{
					Vector3 rt = transform.right * -dx;
					Vector3 up = transform.up * -dy;
					target_pos_ += rt * 0.1f;
					target_pos_ += up * 0.1f;
				}
			}
			else if (Input.GetKey(KeyCode.Escape))
			{
				return false;
			}
			if (!is_active_) { return false; }

			Vector3 target = target_pos_;
			if (target_trans_)
			{
				target = target_trans_.position;
			}

			Vector3 cam_pos;
			// Places the camera distance_ back from the target along yaw and pitch; angles (0,0)
			// at distance 10 give the target minus (0,0,10).
			cam_pos.x = target.x - Mathf.Cos(angle_.x) * Mathf.Sin(angle_.y) * distance_;
			cam_pos.y = target.y - Mathf.Sin(-angle_.x) * distance_;
			cam_pos.z = target.z - Mathf.Cos(angle_.x) * Mathf.Cos(angle_.y) * distance_;

			transform.position = cam_pos;
			transform.LookAt(target, Vector3.up);

			return true;
		}
	}
}
