/*
 * Orbits a camera around a target for the character view. Awake copies the base angle and
 * distance, and Update turns a two-finger pinch into zoom and a drag in the upper-middle screen
 * band into rotation. MoveCamera places the camera on a sphere around target_trans_, or around
 * target_pos_ when no transform is set, and aims it there. ResetCamera restores the base values
 * and moves the camera at once.
 */
using UnityEngine;

namespace app.create
{
	public class CharaCreateModelView : MonoBehaviour
	{
		#region variable

		[SerializeField]
		private Camera			target_camera_;
		[SerializeField]
		public  Vector3			angle_base_	= new Vector3( 0f , 0f , 0f );
		/// <summary>
		/// In radians: x is pitch and y is yaw.
		/// </summary>
		private Vector3			angle_		= new Vector3( 0f , 0f , 0f );

		[SerializeField]
		public  float			distance_base_ = 4f;
		[SerializeField]
		public  float			distance_min_ = 2f;
		[SerializeField]
		public  float			distance_max_ = 4f;
		private float			distance_;

		Vector3 offset;
		Vector3 old_offset;

		bool					is_pinched_;
		Vector2					touch_old_vec_ = Vector2.zero;
		
		bool					move_camera_;

		#endregion

		#region Get or Set

		// プロパティ
		public Vector3			angle {
			get{
				return angle_;
			}
			set {
				angle_ = value;
			}
		}

		// プロパティ
		public float			distance {
			get{
				return distance_;
			}
			set {
				distance_ = value;
			}
		}

		// プロパティ
		public Vector3			target_pos_ { get; set; }

		// プロパティ
		public Transform		target_trans_ { get; set; }

		#endregion
		#region execute.

		// Use this for initialization
		void Awake ( ) {
			distance_ = distance_base_;
			angle_ = angle_base_;
		}

		// Update is called once per frame
		public void Update () {
			if ( 2 <= Input.touchCount ) {

				Touch	touch_1 = Input.GetTouch( 0 );
				Touch	touch_2 = Input.GetTouch( 1 );

				if( is_pinched_ == false )
				{
					// The first two-finger frame only records the finger spread, so zooming starts
					// from it without a jump.
					touch_old_vec_ = ( touch_1.position - touch_2.position );
					is_pinched_ = true;
				}
				
				if( touch_2.phase == TouchPhase.Moved )
				{
					Vector2 	touch_cur_vec_ = ( touch_1.position - touch_2.position );
					float		diff = ( touch_cur_vec_.magnitude - touch_old_vec_.magnitude );
					
					// Spreading the fingers 100 pixels further apart brings the camera 0.5 closer,
					// and the result is then clamped to distance_min_..distance_max_.
					distance_ += -( diff * 0.005f );
					if( distance_ < distance_min_ )
					{
						distance_ = distance_min_;
					}
					if( distance_ > distance_max_ )
					{
						distance_ = distance_max_;
					}
					touch_old_vec_ = touch_cur_vec_;
				}
				
				// old_offset and offset are set equal, so MoveCamera applies the new distance here
				// with no drag rotation.
				old_offset.x = touch_1.position.x;
				old_offset.y = touch_1.position.y;
				
				offset.x = touch_1.position.x;
				offset.y = touch_1.position.y;
				
				MoveCamera();
			}
			else if( Input.touchCount == 1 )
			{
				if( is_pinched_ == true )
				{
					// Going from two fingers to one resets the drag origin to the remaining
					// finger, so the view does not jump.
					Touch	touch_1 = Input.GetTouch( 0 );
					old_offset.x = touch_1.position.x;
					old_offset.y = touch_1.position.y;
					
					offset.x = touch_1.position.x;
					offset.y = touch_1.position.y;
					
					is_pinched_ = false;
				}
			}
			else
			{
				is_pinched_ = false;
			}

			if( is_pinched_ == false )
			{
				if ( Input.GetMouseButtonDown( 0 ) ) {
					// 範囲内なら
					if( Input.mousePosition.x < Screen.width * 0.95f )
					{
						if( Input.mousePosition.x > Screen.width * 0.05f )
						{
							if( Input.mousePosition.y < Screen.height * 0.8f )
							{
								if( Input.mousePosition.y > Screen.height * 0.5f )
								{
									move_camera_ = true;
									old_offset.x = Input.mousePosition.x;
									old_offset.y = Input.mousePosition.y;
								}
							}
						}
					}
				}
				if ( Input.GetMouseButtonUp( 0 ) ) {
					move_camera_ = false;
				}
				
				if( move_camera_ == true )
				{
					offset.x = Input.mousePosition.x;
					offset.y = Input.mousePosition.y;
					MoveCamera();
				}
			}
		}

		/// <summary>
		/// カメラを操作する
		/// </summary>
		private void MoveCamera(){
			float	w_x = offset.x - old_offset.x;
			float	w_y = offset.y - old_offset.y;
			if ( Input.GetMouseButton( 0 ) ) {
				// The rate is 0.01 radian per pixel: a 100-pixel horizontal drag turns the yaw by
				// 1 radian.
				angle_.x -= w_y * 0.01f;
				angle_.y += w_x * 0.01f;
				// Yaw wraps into 0..2π, and pitch below is held between -15° and 45°.
				if ( angle_.y < 0.0f ) {
					angle_.y += Mathf.PI * 2.0f;
				}
				if ( Mathf.PI * 2.0f < angle_.y ) {
					angle_.y -= Mathf.PI * 2.0f;
				}
				if ( angle_.x < - Mathf.PI * 15.0f / 180.0f ) {
					angle_.x = - Mathf.PI * 15.0f / 180.0f;
				}
				if ( Mathf.PI / 4.0f < angle_.x ) {
					angle_.x = Mathf.PI / 4.0f;
				}
			}
			Vector3 target = target_pos_;
			if( target_trans_ ){
				target = target_trans_.position;
			}
			Vector3 position;
			// At zero angles the camera sits distance_ behind the target on z; a positive pitch
			// raises it.
			position.x = target.x - Mathf.Cos( angle_.x ) * Mathf.Sin( angle_.y ) * distance_;
			position.y = target.y - Mathf.Sin( -angle_.x ) * distance_;
			position.z = target.z - Mathf.Cos( angle_.x ) * Mathf.Cos( angle_.y ) * distance_;
			target_camera_.transform.position = position;
			target_camera_.transform.LookAt( target , Vector3.up );

			// The next frame's drag is measured from here.
			old_offset = offset;
		}

		public void ResetCamera (){
			angle_ = angle_base_;
			distance_ = distance_base_;
			MoveCamera ();
		}

		#endregion
	}
}
