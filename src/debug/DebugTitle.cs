/*
 * Title-screen debug panel that shows a build number read from a text resource.
 * ChangeCanvasEnable(false) hides both the title canvas and this panel, and the next left click or
 * tap shows them again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.debug
{
	public class DebugTitle : MonoBehaviour
	{
		bool canvas_disable_ = false;

		[SerializeField]
		GameObject ui_base_;

		[SerializeField]
		UnityEngine.UI.Text build_no_text_;

		void Start()
		{
			var temp = ResourceManager.Load("svn_version", ResourceType.None, ResourceManager.ResExt.prefab) as TextAsset;
			build_no_text_.text = "Build_No. #" + temp.text;
		}

		void Update()
		{
			if (canvas_disable_ && Input.GetMouseButtonDown(0))
			{
				canvas_disable_ = false;
				ChangeCanvasEnable(true);
			}
		}

		public void ChangeCanvasEnable(bool enable)
		{
			if(TitleScene.instance_.UICanvas.activeSelf != enable)
			{
				TitleScene.instance_.UICanvas.SetActive(enable);
			}
			ui_base_.SetActive(enable);
			// Hiding sets the flag that Update checks, and that check is what brings the UI back.
			canvas_disable_ = !enable;
		}
	}

}
