/*
 * Turns horizontal touch drags into rotation of this object around the world up axis, with inertia
 * that carries on after the finger stops. OnDrag only records a per-frame speed, and Update
 * consumes it. Update rotates the object, folds the speed into the decaying inertia, clears the
 * speed and then re-applies every child CameraBillboard. Touch events reach it only after Start
 * registers it with TouchInputManager, and Controllable decides whether it takes them.
 */
using UnityEngine;


namespace app
{
	namespace main
	{
		public class RescueCameraController : MonoBehaviour, ITouchInput
		{	
			public bool Pause
			{
				set;
				get;
			}
			public bool Controllable
			{
				set ;
				get;
			}

			private float x_speed_;
			private float y_speed_;
			
			private float x_inertia_;
			private float y_inertia_;
			
			[SerializeField]
			private float SpeedRatioX = 0.5f;
			[SerializeField]
			private float SpeedRatioY = 0.5f;
			
			[SerializeField]
			private float LimitX = 5.0f;
			
			[SerializeField]
			private float InertiaRate = 0.5f;
			
			private Vector3 rot_ = new Vector3(0, 0, 0);
			private Vector3 target_ = new Vector3(0, 0, +1.0f);
			
			private System.DateTime down_start_time_;
			
			void Start () 
			{
				// タッチイベントの受け取り先になるように登録
				TouchInputManager.instance_.RegisterTouchInput(this);
			}
			
			void OnDestroy()
			{
				if (TouchInputManager.instance_)
				{
					// タッチイベントの登録解除
					TouchInputManager.instance_.UnregisterTouchInput(this);
				}
			}
			
			void Update () 
			{
				// Pause freezes rotation and decay but not input: drags still overwrite the
				// pending speed, and it is applied once Pause clears.
				if (Pause) return;
				
				// The block keeps running while inertia is non-zero. After input stops, the
				// inertia is multiplied by InertiaRate each frame, so with the default of 0.5 it
				// fades geometrically and the rotation eases out.
				if ((x_speed_ != 0) || (y_speed_ != 0) || (x_inertia_ != 0) || (y_inertia_ != 0))
				{
					Vector3 vspeed = new Vector3(x_speed_ + x_inertia_, y_speed_ + y_inertia_, 0);
					// 回転速度を上限で制限
					vspeed.x = Mathf.Clamp(vspeed.x, -SpeedRatioX, SpeedRatioX);
					// The drag multipliers also serve as the per-frame caps. For example, drag
					// delta.x = 10 gives y_speed_ = -5, which is clamped here to -0.5 degrees.
					vspeed.y = Mathf.Clamp(vspeed.y, -SpeedRatioY, SpeedRatioY);
					
					if (vspeed.y != 0)
					{
						transform.Rotate(Vector3.up, vspeed.y);
					}

					// Example with the defaults: y_speed_ = 2 and zero inertia rotates by the
					// capped 0.5. Inertia becomes (0+2)*0.5 = 1, then 0.5, then 0.25 on the
					// following frames.
					x_inertia_ += x_speed_;
					y_inertia_ += y_speed_;
					
					x_inertia_ *= InertiaRate;
					y_inertia_ *= InertiaRate;

					
					// The speed is cleared after use, so a single drag event counts toward exactly
					// one frame beyond what it adds to the inertia.
					x_speed_ = 0;
					y_speed_ = 0;
					
					CameraBillboard [] cbs = GetComponentsInChildren<CameraBillboard>();
					foreach (CameraBillboard cb in cbs)
					{
						cb.Apply();
					}
				}
			}

			public int prio_
			{
				get
				{
					return 128;
				}
				
			}
			
			public bool IsPause
			{
				get
				{
					// Reports itself paused to the input side whenever it is not Controllable, the
					// reverse of IsTouchInputProcess.
					return !Controllable;
				}
			}
			
			public bool IsTouchInputProcess(TouchInfo info)
			{
				return Controllable;
			}
			
			public void OnDown(TouchInfo info)
			{
				down_start_time_ = System.DateTime.Now;
			}
			
			public void OnUp(TouchInfo info)
			{
			}
			
			
			public void OnDrag(TouchInfo info)
			{
				// The values are assigned, not added, so when several drags arrive in one frame
				// only the last one counts.
				x_speed_ = -info.delta_pos_.y * SpeedRatioX;
				y_speed_ = -info.delta_pos_.x * SpeedRatioY;
			}
			
			public void OnFlick(TouchInfo info)
			{
			}
		}
	}
}
