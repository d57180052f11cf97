/*
 * Each time it is enabled, fills the name text with the character name looked up from the scene
 * parameters' stored name index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace app
{
namespace create
{
	// キャラクタ名選択入場

	public class UICharaCreateNameInput : MonoBehaviour
	{
		[SerializeField]
		Text name_text_;

		// Use this for initialization
		void Awake()
		{
			
		}
		
		// Use this for initialization
		void Start()
		{
		}
		
		void OnEnable()
		{
			if( name_text_ != null
			 && CharaCreateScene.Param != null )
			{
				name_text_.text = CharaCreateParams.GetCharaNameForIndex(CharaCreateScene.Param.name_index);
			}
		}
	}
}
}
