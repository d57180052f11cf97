/*
 * A StateMachineBehaviour subclass that overrides none of its callbacks.
 */
using UnityEngine;

namespace app.main {
	public class MainEntityAnimationState : StateMachineBehaviour
	{
	}
}
