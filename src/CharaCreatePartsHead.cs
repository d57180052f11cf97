/**
 *  頭用の処理
 */

using UnityEngine;

namespace app {
	/// <summary>
	/// Supplies the inspector offsets for a head prefab; CharaCreatePartsBody moves a new head by
	/// Offset before parenting it and swaps the material on Renderer.
	/// </summary>
	public class CharaCreatePartsHead : MonoBehaviour {
		//【Inspector】頭パーツのオフセット位置、キャラにしかつけられないので１つだけ
		[SerializeField][Tooltip( "頭パーツのオフセット位置、キャラにしかつけられないので１つだけ" )]
		private Vector3 offset_			= new Vector3( 0f, 0.36f, 0f );
		//【Inspector】頭パーツで更にズラす座標のオフセット位置
		[SerializeField][Tooltip( "頭パーツで更にズラす座標のオフセット位置" )]
		private Vector3 head_offset_	= Vector3.zero;
		
        //頭パーツのオフセット位置
        public Vector3 Offset {
            get {
                return offset_;
            }
        }

		//頭パーツで更にズラす座標のオフセット位置
		public Vector3 HeadOffset {
			get {
				return head_offset_;
			}
		}

		//描画
		public MeshRenderer Renderer { get; private set; }

		//Awake
		private void Awake() {
			// Takes the first active MeshRenderer on this object or its children, and stays null
			// if there is none.
			Renderer = GetComponentInChildren< MeshRenderer >();
        }
    }
}
