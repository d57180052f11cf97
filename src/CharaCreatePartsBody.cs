/**
 *  キャラクメイクのパーツ本体処理(Bodyにアタッチしてください)
 */

using UnityEngine;

namespace app {
    /// <summary>
    /// Builds and maintains a created character on its body object. Awake finds the marker
    /// transforms named in PARTS_NODE_NAMES under the origin node, keeps each marker's parent as an
    /// attachment node, deletes the marker, and subscribes to color changes on the sibling
    /// CharaCreateParts. ChangeParts loads, reuses or removes one CharaCreateParts per tab from a
    /// CharaCreatePartsParam and parents each part under the node its Property names.
    /// ChangeHeadParts swaps in a separately loaded head prefab, which is recolored from the
    /// sibling's CLUT material. Awake must have run before these calls, since it fills the node
    /// table and SiblingParts.
    /// </summary>
    [RequireComponent( typeof( CharaCreateParts ) )]
	public class CharaCreatePartsBody : MonoBehaviour {
		[SerializeField]
		private GameObject origin_node_;//パーツを配置する基盤
		[SerializeField]
		private CharaCreatePartsParam.BodyType body_type_ = CharaCreatePartsParam.BodyType.Max;//どの種類のボディか

		//パーツを配置する補助ノード
		private static readonly string[] PARTS_NODE_NAMES = new string[]{
			"parts_body",
			"parts_head",
		};
		/// <summary>
		/// Filled in Awake in PARTS_NODE_NAMES order and read by GetPartsParentNode with the
		/// CharaCreatePartsParentNodes value as the index, so that enum's order must match the name
		/// list; a slot stays null when its marker is not found.
		/// </summary>
		private GameObject[] parts_nodes_ = new GameObject[ 2 ];//パーツを配置する補助ノード

		/// <summary>
		/// Holds one loaded part per tab, indexed by the CharaCreatePartsTabs value; ChangeParts
		/// never fills the Body slot, because the body itself is SiblingParts.
		/// </summary>
		private CharaCreateParts[] parts_ = new CharaCreateParts[ ( int )CharaCreatePartsTabs.Max ];

		//ボディの種類
		public CharaCreatePartsParam.BodyType BodyType {
			get {
				return body_type_;
			}
		}

		//パーツを配置する基盤
		public GameObject OriginNode {
			get {
				return origin_node_;
			}
		}

		//自コンポーネント(ボディ本体)
		public CharaCreateParts SiblingParts { get; private set; }

		//子になっているパーツ
		public CharaCreateParts[] GetChildParts() {
			// Returns the field itself rather than a copy, so callers see slots change as parts
			// are swapped or cleared.
			return parts_;
		}

		//頭パーツ
		public CharaCreatePartsHead HeadParts { get; private set; }

		//パーツを配置する補助ノードを取得
		public GameObject GetPartsParentNode( CharaCreatePartsParentNodes nodename ) {
			// Returns null for a node whose marker was missing, and throws
			// IndexOutOfRangeException for a value of 2 or more.
			return parts_nodes_[ ( int )nodename ];
		}

		//親アニメーター
		public Animator parent_animator_ { get; set; }

		//============================================================
		//初期化
		//============================================================
		//Awake
		private void Awake() {
			//originノードがアタッチされているかチェック
			if( !origin_node_ ) {
				Util.LogError( "CharaCreatePartsBody: originノードを指定して下さい" );
			}
			//ボディの種類を指定しているかチェック
			if( body_type_ == CharaCreatePartsParam.BodyType.Max ) {
				Util.LogError( "CharaCreatePartsBody: body_type_を指定して下さい" );
			}
			//補助ノードの初期化
			for( int i=0; i<PARTS_NODE_NAMES.Length; i++ ) {
				if( PARTS_NODE_NAMES[i] == string.Empty ) continue;//空文字があるかもしれない
				// Gathers every Transform under the origin again for each name, including inactive
				// ones and the origin itself; the first match in that order wins.
				Transform[] t_arr = origin_node_.GetComponentsInChildren< Transform >( true );//非アクティブでも検索
				Transform t = null;
				//名前で検索
				for( int j=0; j<t_arr.Length; j++ ) {
					if( Util.StringEqual( t_arr[j].name, PARTS_NODE_NAMES[i] ) ) {
						t = t_arr[j];
						break;
					}
				}
				// A match that has no parent is treated the same as no match.
				if( t && t.parent ) {
					// The marker's parent becomes the attachment node and the marker is removed,
					// so a part parented later with SetParent(..., false) sits at its own local
					// offset from that parent.
					parts_nodes_[i] = t.parent.gameObject;//親を配置しておく(相対位置は保たないため)
					Destroy( t.gameObject );
				}
				//見つからなかった場合はNullを入れておく
				else {
					parts_nodes_[i] = null;
				}
			}

			//ボディにアタッチされているパーツを使う
			SiblingParts = GetComponent< CharaCreateParts >();
			// ChangeColorEvent is subscribed here and removed again in OnDestroy.
			SiblingParts.change_color_event_ += ChangeColorEvent;
        }

		//破棄時
		private void OnDestroy() {
			if( SiblingParts != null ) {
				SiblingParts.change_color_event_ -= ChangeColorEvent;
			}
		}

		//============================================================
		//パーツの反映
		//============================================================
		//パーツ全体を反映(親アニメーターの反映はしない)
		public void ChangeParts( CharaCreatePartsParam param ) {
			if( param == null ) {
				return;
			}
			// Walks every record in param, tab by tab; the per-tab overload refuses the Body tab,
			// so only the attached parts change.
			for( int i=0; i<param.parts.Length; i++ ) {
				var parts_param = param.GetPartsParam( ( CharaCreatePartsTabs )i );
				//パーツを入れ替える
				ChangeParts( parts_param, ( CharaCreatePartsTabs )i );
			}
		}

		//頭パーツを入れ替える
		public void ChangeHeadParts( int parts_index ) {
			// Heads are swapped only on Human bodies; every other body type returns without
			// touching HeadParts.
			if( body_type_ != CharaCreatePartsParam.BodyType.Human ) return;
			if( HeadParts != null ) Destroy( HeadParts.gameObject );
			// D4 pads the index to four digits: index 7 gives head_0007, loaded from
			// char/create/common/head/head_0007.
			string file_base_name = "head_" + parts_index.ToString( "D4" );
			string assetpath = "char/create/common/head/" + file_base_name;
			GameObject prefab = Resources.Load< GameObject >( assetpath );
			GameObject go = Instantiate( prefab ) as GameObject;
			go.name = file_base_name;
			// The prefab must carry CharaCreatePartsHead. Its Offset is applied next, while the
			// head has no parent, and SetParent with false then keeps that position as the local
			// position under the head node.
			HeadParts = go.GetComponent< CharaCreatePartsHead >();

			//オフセット位置を動かしておく
			go.transform.Translate( HeadParts.Offset );

			//元になる親を指定しておく
			go.transform.SetParent( GetPartsParentNode( CharaCreatePartsParentNodes.Head ).transform, false );
			// Frees assets that are no longer referenced, such as those of the head just replaced.
			Resources.UnloadUnusedAssets();
		}

		//変更イベント
		private void ChangeColorEvent( CharaCreateParts parts ) {
			//頭のテクスチャを変更
			if( HeadParts != null ) {
				// The head shares the body's CLUT material; a head loaded by ChangeHeadParts
				// receives it only on the next color change of SiblingParts.
				HeadParts.Renderer.material = parts.CLUTMaterial;
			}
		}

		//============================================================
		//パーツ入れ替え
		//============================================================
		//パーツを入れ替える
		//body以外は常に左右対称でないと反映しない
		public void ChangeParts( CharaCreatePartsParam.PartsParam parts_param, CharaCreatePartsTabs tab ) {
			if( tab == CharaCreatePartsTabs.Body ) {
				Util.LogError( "ボディは差し替えできません" );
				return;
			}
			if( parts_param == null ) {
				return;
			}
			// A slot is reused when it already holds the same parts_index. With part 5 loaded,
			// index 5 only updates the parameters, index 8 destroys part 5 and loads 8, and index
			// -1 destroys part 5 and leaves the slot null.
			int parts_tab_index = ( int )tab;

			//同じパーツかチェック
			bool is_same_parts = ( parts_[parts_tab_index] && parts_[parts_tab_index].SharedInfo.parts_index == parts_param.parts_index );
			//新規で作る場合
			if( !is_same_parts ) {
				//古いのを破棄する
				if( parts_[parts_tab_index] != null ) {
					Destroy( parts_[parts_tab_index].gameObject );
				}
				//パーツを反映
				parts_[parts_tab_index] = null;
				if( parts_param.parts_index != -1 ) {
					// The load region comes from the tab through GetTabsToRegion; a failed load
					// leaves the slot null after the error log.
					parts_[parts_tab_index] = CharaCreateUtil.LoadParts( CharaCreatePartsParam.GetTabsToRegion( tab ), ( int )parts_param.parts_index );
					if( !parts_[parts_tab_index] ) {
						Util.LogError( "パーツが正常に読み込めません" );
					}
				}
			}
			//パーツを設定
			if( parts_[parts_tab_index] != null ) {
				// Runs for new and reused parts alike. Afterwards the part is moved under the node
				// its Property names, keeping its local transform, or stays where it is when that
				// node is null.
				parts_[parts_tab_index].UpdatePartsParam( parts_param, this );
				//元になる親
				GameObject node = GetPartsParentNode( parts_[parts_tab_index].Property.parent_node_ );
				if( node ) {
					parts_[parts_tab_index].transform.SetParent( node.transform, false );
				}
			}
		}

		//指定のタブのパーツを探す
		public CharaCreateParts FindParts( CharaCreatePartsTabs tab ) {
			//ボディは自分のパーツを使う
			if( tab == CharaCreatePartsTabs.Body ) {
				// The body lives in SiblingParts, never in parts_.
				return SiblingParts;
			}
			return parts_[( int )tab];
		}

		//指定のパーツが専用パーツかどうか
		public bool IsExclusiveParts( CharaCreatePartsRegion region, int parts_index ) {
			CharaCreatePartsAdvanceParams advance_params = CharaCreateParams.GetPartsAdvanceParam( region );
			// parts_index indexes the region's param table directly; a part with a null or empty
			// exclusive list fits every body type.
			return advance_params.param[ parts_index ].ExistExclusiveBody( body_type_ );
		}

		//============================================================
		//パーツを破棄
		//============================================================
		//パーツ関連のデータをクリアする
		public void ClearParts() {
			if( parts_ == null ) {
				return;
			}
			//パーツを破棄していく
			for( int i=0; i<parts_.Length; i++ ) {
				if( parts_[i] == null ) {
					continue;
				}
				//自分自身は破棄しない
				if( parts_[i].gameObject == gameObject ) {
					continue;
				}
				Destroy( parts_[i].gameObject );
			}
			//null化
			System.Array.Clear( parts_, 0, parts_.Length );
		}
    }
}
