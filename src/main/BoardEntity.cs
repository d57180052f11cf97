/*
 * Keeps per-frame flags for a board piece: whether it is past the field's touch-ground line in z
 * and whether it has fallen below y -3. While the entity is in Move, it turns the piece to face
 * its rigidbody velocity.
 */
using UnityEngine;

namespace app.main
{
[RequireComponent(typeof(MainEntity))]
public class BoardEntity : MonoBehaviour
{
	public BoardEntity()
	{
	}

	public bool		on_touch_ground { get; set; }
	public bool		is_destroy_pos_y { get; set; }
	public MainEntity main_entity_ { get; private set; }
	public float	col_radius { get; set; }
	public  Rigidbody	rigid_body_ { get; private set; }
		
	/// <summary>
	/// 構築時の挙動です。
	/// </summary>
	private void Awake()
	{
		col_radius			= 0.5f;
		main_entity_			= GetComponent<MainEntity>();
		rigid_body_			= GetComponent<Rigidbody>();
	}
		
	public void	Update()
	{
		// 接地ラインを越えたかどうか判定する
		Vector3 pos = transform.position;

		if (pos.z < MainGameScene.FieldMng.touch_ground_line)
		{
			on_touch_ground = true;
		}
		else
		{
			on_touch_ground = false;
		}

		if (pos.y < -3.0f)
		{	// 落下しすぎた
			is_destroy_pos_y	= true;
		}
		else
		{
			is_destroy_pos_y	= false;
		}

		// 移動中か？
		if (main_entity_.IsState(MainEntity.State.Move))
		{
			Vector3	dir	= rigid_body_.velocity.normalized;
			float	radian	= Mathf.Atan2(dir.x, dir.z);
			// Atan2(x, z) makes yaw 0 face +z; e.g. a velocity along +x gives 90 degrees.
			transform.rotation	= Quaternion.Euler(0.0f, Mathf.Rad2Deg * radian ,0.0f);
		}
	}
}
}
