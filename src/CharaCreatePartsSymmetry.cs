/**
 *  キャラクメイクのパーツ対象部処理(左右のパーツが対称になっている場合につける)
 *  ※ほぼ使っていないがそっくりな見た目がオプションについていたので気が変わって付ける場合に使えるかも
 */

using UnityEngine;

namespace app {
	/// <summary>
	/// Makes this part a mirrored copy of another part and keeps it in step through that part's
	/// transform, color and destroy events.
	/// </summary>
	[RequireComponent( typeof( CharaCreateParts ) )]
	public class CharaCreatePartsSymmetry : MonoBehaviour {
		private CharaCreateParts parts_;//自分のパーツ
		private CharaCreateParts async_parts_;//同期元のパーツ

		public void Awake() {
			parts_ = GetComponent< CharaCreateParts >();
		}

		//初期化
		public void Initialize( CharaCreateParts async_parts ) {
			// Initialize must come after Awake, which sets parts_.
			async_parts_ = async_parts;

			//初期化
			parts_.CLUTMaterial.mainTexture = async_parts.CLUTMaterial.mainTexture;
			UpdateTrans();

			parts_.Property.symmetry_ = false;
			parts_.IsCreateTexture = false;

			//元になる親
			gameObject.transform.SetParent( async_parts.transform.parent, false );

			//イベント作成
			async_parts_.change_trans_event_	+= ChangeTransEvent;
			async_parts_.change_color_event_	+= ChangeColorEvent;
			// When the source is destroyed, the handlers are removed and this copy destroys
			// itself.
			async_parts_.on_destroy_event_ += OnDestryoEvent;
		}

		//破棄時
		public void OnDestryoEvent( CharaCreateParts parts ) {
			//イベント破棄
			async_parts_.change_trans_event_	-= ChangeTransEvent;
			async_parts_.change_color_event_	-= ChangeColorEvent;
			async_parts_.on_destroy_event_ -= OnDestryoEvent;
			Destroy( gameObject );
		}

		//ポジション変更
		public void ChangeTransEvent( CharaCreateParts parts ) {
			//更新する
			UpdateTrans();
		}

		//色変更
		public void ChangeColorEvent( CharaCreateParts parts ) {
			//同じCLUTを使ってもらう
			parts_.CLUTMaterial.mainTexture = parts.CLUTMaterial.mainTexture;
		}

		//ポジションなどを反転する
		public void UpdateTrans() {
			//ポジション計算
			Vector3 pos = async_parts_.transform.localPosition;
			// The copy mirrors across local x. Position (0.1, 0.2, 0), scale (1, 1, 1) and a z
			// angle of 30 become (-0.1, 0.2, 0), (-1, 1, 1) and -30.
			Vector3 scale = async_parts_.transform.localScale;
			Vector3 eul = async_parts_.transform.localEulerAngles;
			pos.x = -pos.x;
			scale.x = -scale.x;
			eul.z = -eul.z;
			this.transform.localPosition = pos;
			this.transform.localScale = scale;
			this.transform.localEulerAngles = eul;

			//そっくりさんのポジションなども反映しておく
			this.transform.GetChild( 0 ).localPosition = async_parts_.transform.GetChild( 0 ).localPosition;
			this.transform.GetChild( 0 ).localScale = async_parts_.transform.GetChild( 0 ).localScale;
			this.transform.GetChild( 0 ).localEulerAngles = async_parts_.transform.GetChild( 0 ).localEulerAngles;
		}
	}
}
