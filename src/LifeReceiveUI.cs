/*
 * Declares a UI screen that adds nothing to its UiBehaviour base; its Start is empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
	/// <summary>
	/// 届いたハート送信.
	/// </summary>
	public class LifeReceiveUI : UiBehaviour
	{
		void Start ()
		{

		}

	}
}
