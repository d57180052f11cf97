using UnityEngine;

namespace app
{
	/// <summary>
	/// Passes the trigger enters of its object's collider on to whoever listens (a bomb's blast area).
	/// </summary>
	public class CollisionEventHandler : MonoBehaviour
	{
		public delegate void CollisionEnterEvent(Collider col);

		public event CollisionEnterEvent collision_enter_event_;

		void OnTriggerEnter(Collider col)
		{
			if (collision_enter_event_ != null)
			{
				collision_enter_event_(col);
			}
		}
	}
}
