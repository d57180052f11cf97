using UnityEngine;

namespace app {
///<summary>
///	HPのＭｏｄｅｌ表示枠のカメラやキャラクター
///</summary>
public class ModelCaptureProoperty : MonoBehaviour
{
	///<summary>
	///	Modelを映しているカメラ
	///</summary>
	[SerializeField]
	public Camera capture_camera_;

	///<summary>
	///	Modelの格納先
	///</summary>
	[SerializeField]
	public Transform model_parent_;

	///<summary>
	///	Modelを後ろから映すカメラ
	///</summary>
	[SerializeField]
	public CameraBillboard bill_board_background_;
}
}
