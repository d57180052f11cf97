/*
 * Each time the rescue panel is enabled inside the main game scene, it shows the rescued
 * character's icon and plays two sound effects. The icon sprite set is loaded on the first enable
 * and reused afterwards, and CloseWindow just deactivates the panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
	/// <summary>
	/// リザルト画面のキャラ救出画面.
	/// </summary>
	public class UIResultCharaRelease : MonoBehaviour
	{
		//救出したパックの表示アイコン.
		[Tooltip("表示アイコン")]
		[SerializeField]
		Image	draw_puck_icon_ = null;
	
		//リザルト用のパックアイコン.
		private	SpriteReference	obj_res_ = null;
	
		public void Awake()
		{
		}
	
		public void
		OnEnable()
		{
			if(!MainGameScene.instance) return;
		
			if(!obj_res_){
				obj_res_ = ResourceManager.Load<SpriteReference> ("char/puck/PuckIconReference", ResourceType.puck, ResourceManager.ResExt.asset);
			}
		
			// The rescued-character ID, cast to int, is used directly as the sprite index, so the
			// sprite set's order must follow that ID enumeration.
			draw_puck_icon_.sprite = obj_res_.sprites [(int)MainGameScene.UnlockHostage];
			SoundManager.PlaySE (SEDef.Tag.SE_UI_UNLOCK, false);
			SoundManager.PlaySE (SEDef.Tag.SE_OIWAI1, false);
		}
	
		public void 
		CloseWindow()
		{
			gameObject.SetActive(false);		
		}
	}
}
