/*
 * Hides its object 0.25 seconds after each activation, using a wait that ignores time scale so it
 * expires even when time scale is zero.
 */
using UnityEngine;
using System.Collections;

namespace app {
	public class MissTouchGuard : MonoBehaviour {
		#region variable

		#endregion
		#region method
		#region unity
		void OnEnable()
		{
			StartCoroutine( "Coroutine_DeactivateTimer" );
		}

		IEnumerator Coroutine_DeactivateTimer()
		{
			yield return StartCoroutine( Util.WaitForSecondsIgnoreTimeScale( 0.25f ) );
			gameObject.SetActive( false );
		}
		#endregion

		#endregion
	}
}
