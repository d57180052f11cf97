/*
 * Shakes the camera sideways for a timed burst. Shake sets the amplitude and restarts the timer,
 * and each LateUpdate moves x to alternate sides of the rest point until the timer reports zero,
 * then puts the camera back.
 */
using UnityEngine;

namespace app
{
public class BaseCamera : MonoBehaviour
{
	private Vector3		default_pos;
	private	Vector3		shake_pos;
	private Timer		shake_timer = new Timer(8.0f, 1.0f);
	private float		shake_pow = 1.0f;
	private float		shake_vec = 1.0f;

	public Camera	camera_ { get; private set;}
		
	public void Awake()
	{
		camera_	= GetComponent<Camera>();
	}

	public void Start ()
	{
		default_pos		= camera_.transform.position;
		shake_pos		= default_pos;
		shake_timer.SetEnable(false);
	}
	
	public void LateUpdate()
	{
		if (shake_timer.is_enable)
		{
			shake_timer.Update(1.0f);
				
			if (shake_timer.is_zero)
			{
				shake_timer.SetEnable(false);
				transform.position	= default_pos;
			}
			else
			{
				shake_pos	= default_pos;
				shake_pos.x	+= shake_pow * shake_vec * Time.timeScale;
				
				transform.position	= shake_pos;
				// Flipping the sign every frame alternates the offset; e.g. pow 0.2 at time scale
				// 1 gives x +0.2, -0.2, +0.2 around the rest point.
				shake_vec *= -1.0f;
			}
		}
	}
		
	public void	Shake(float pow)
	{
		shake_pow		= pow;
		shake_timer.SetEnable(true);
		shake_timer.Restart();
	}
}
}
