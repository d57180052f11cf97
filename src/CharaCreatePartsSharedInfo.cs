/**
 *  キャラメイクのパーツ共通データ
 */

using UnityEngine;

namespace app {
	//パーツ詳細設定
	public class CharaCreatePartsAdvanceParams {
		//詳細設定構造体
		public struct Params {
			public CharaCreatePartsParentNodes	parent_node;
			public CharaCreatePartsParam.BodyType[]	exclusive_body_types;
			/// <summary>
			/// The exclusive_body_types list restricts which bodies a part may be used on.
			/// </summary>
			public byte							color_veriation_count;

			//専用のボディか
			public bool ExistExclusiveBody( CharaCreatePartsParam.BodyType type ) {
				// A null or empty list places no restriction, so every body type passes. With the
				// list {Pig}, Pig returns true and Human returns false.
				if( exclusive_body_types == null ) return true;
				if( exclusive_body_types.Length <= 0 ) return true;
				for( int i=0; i<exclusive_body_types.Length; i++ ) {
					if( exclusive_body_types[i] == type ) return true;
				}
				return false;
			}
		};

		public int length;
		public Params[] param;
	}

	//パーツの共通情報
	public class CharaCreatePartsSharedInfo {
		public CharaCreatePartsRegion region;
		public int parts_index;
		public int color_index;

		//コンストラクタ
		public CharaCreatePartsSharedInfo() {
			// With no arguments, region is Max, which no real region uses, and color_index is -1.
			region = CharaCreatePartsRegion.Max;
			parts_index = 0;
			color_index = -1;
		}
		public CharaCreatePartsSharedInfo( CharaCreatePartsRegion region, int parts_index, int color_index ) {
			this.region = region;
			this.parts_index = parts_index;
			this.color_index = color_index;
		}

		//等価かどうか
		public bool Equal( CharaCreatePartsRegion region, int parts_index, int color_index ) {
			// All three fields must match.
			return this.region == region && this.parts_index == parts_index && this.color_index == color_index;
		}
		//等価かどうか
		public bool Equal( CharaCreatePartsSharedInfo info ) {
			// A null info is never equal.
			if( info == null ) return false;
			return Equal( info.region, info.parts_index, info.color_index );
		}
	}
}
