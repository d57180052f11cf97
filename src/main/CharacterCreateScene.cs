/*
 * Keeps a global, publicly settable reference to the character-creation scene component, plus a
 * check that only logs an error, without throwing, when it is unset.
 */
using UnityEngine;
using app.main;
using UnityEngine.UI;

namespace app.main
{
	/// <summary>
	/// キャラクター作成シーン
	/// </summary>
	[RequireComponent(typeof(Scene))]
	public class CharacterCreateScene : MonoBehaviour
	{
		/// <summary>
		/// インスタンス
		/// </summary>
		public static CharacterCreateScene instance
		{
			get;
			set;
		}

		/// <summary>
		/// インスタンスチェック
		/// </summary>
		public static void CheckInstance()
		{
			if (instance == null)
			{
				Util.LogError("CharacterCreateSceneインスタンスは未生成です。");
			}
		}
	}
}
