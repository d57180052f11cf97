/*
 * Builds a debug color from the low six bits of index: bits 0–2 set red, green and blue to 1, and
 * bits 3–5 then override the same channels to 0.5, so 9 gives red 0.5.
 */
using UnityEngine;

namespace app.main {
	public static class GizmosIndexToColor
	{
		public static Color Get(int index)
		{
			Color c = Color.black;
			
			if ( (index & 1) != 0) {	// RED
				c.r = 1f;
			}
			if ( (index & 2) != 0) {	// GREEN
				c.g = 1f;
			}
			if ( (index & 4) != 0) {	// BLUE
				c.b = 1f;
			}
			if ( (index & 8) != 0) {	// RED
				c.r = 0.5f;
			}
			if ( (index & 16) != 0) {	// GREEN
				c.g = 0.5f;
			}
			if ( (index & 32) != 0) {
				c.b = 0.5f;
			}
			return c;
		}
	}
}
