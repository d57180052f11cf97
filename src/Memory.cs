using UnityEngine;
using System.Collections;
using System;

namespace app {
///<summary>
///	Memory量を下げるためのメソッド郡
///</summary>
public class Memory : MonoBehaviour{
		// Use this for initialization
		private void Start () {
			StartCoroutine(GCUpdate());
		}
		
		private IEnumerator GCUpdate()
		{
			while(true)
			{
				// Runs a full collection every half second for as long as this component is
				// active.
				System.GC.Collect();

				//0.5秒待機
				yield return new WaitForSeconds(0.5f);
			}
		}
}
}
