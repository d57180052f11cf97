using UnityEngine;

namespace app
{
	/// <summary>
	/// One finger (or the mouse) as TouchInputManager hands it to the ITouchInput handlers; screen
	/// pixels.
	/// </summary>
	public class TouchInfo
	{
		/// <summary>Movement since the previous event of this touch.</summary>
		public Vector3 delta_pos_;

		/// <summary>Movement from the point where the touch went down.</summary>
		public Vector3 drag_vec_;
	}
}
