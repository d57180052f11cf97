/**
 *  パーツごとの状態
 */

using UnityEngine;

namespace app {
	/// <summary>
	/// Per-part settings edited in the inspector. body_offsets_ and scale_offsets_ start with four
	/// entries each, the same count as the BodyType values before Max.
	/// </summary>
	[System.Serializable]
	public class CharaCreatePartsProperty {
		//カメラ位置の列挙型
		public enum CaptureCameraTransformType {
			/// <summary>
			/// Each value selects a row of CAPTURE_CAMERA_TRANSFORMS by its integer value, so the
			/// order here must match the row order; inserting a value in the middle would shift
			/// every later value and the row it selects.
			/// </summary>
			body_human_100 = 0,
			body_pig_100,
			hair_human_100,
			hair_common_100,
			eye_100,
			eyebrow_100,
			mouth_100,
			nose_100,
			clothes_100,
			decoration1_100,
			decoration1_200,
			decoration2_100,
			decoration3_100,
			decoration3_200,
			decoration4_100,
			decoration4_200,
			hair_parts_human_100,
			decoration1_50,
			decoration0_100,
			body_bird_100,
			body_cat_100,

			/// <summary>
			/// Equals the number of rows in CAPTURE_CAMERA_TRANSFORMS, which is 21.
			/// </summary>
			Max
		};
		//スケールランク数
		private static readonly Vector3[] scale_ranks_ = new Vector3[] {
			new Vector3( 0f, 0f, 0f ),
			new Vector3( 0.1f, 0.1f, 0.1f ),
			new Vector3( 0.2f, 0.2f, 0.2f ),
			new Vector3( 0.3f, 0.3f, 0.3f ),
			new Vector3( 0.4f, 0.4f, 0.4f ),
			new Vector3( 0.5f, 0.5f, 0.5f ),
		};
		//左右の移動ランク数
		private static readonly float[] move_x_ranks_ = new float[] {
			0f,			//0
			0.025f,
			0.05f,
			0.075f,
			0.1f,
			0.125f,		//5
			0.15f,
			0.175f,
			0.2f,
			0.225f,
			0.25f,		//10
			0.275f,
			0.3f,
			0.325f,
			0.35f,
			0.375f,		//15
			0.4f,
			0.425f,
			0.45f,
			0.475f,
		};
		//上下の移動ランク数(※デザインに合わせて値を調整しているので移動のランク数と同じです)
		private static readonly float[] move_y_ranks_ = new float[] {
			0f,			//0
			0.025f,
			0.05f,
			0.075f,
			0.1f,
			0.125f,		//5
			0.15f,
			0.175f,
			0.2f,
			0.225f,
			0.25f,		//10
			0.275f,
			0.3f,
			0.325f,
			0.35f,
			0.375f,		//15
			0.4f,
			0.425f,
			0.45f,
			0.475f,
		};
		//±180で回す想定で今回は0-180の数
		private static readonly Vector3[] rotation_ranks_ = new Vector3[] {
			new Vector3( 0f, 0f, 0f ),
			new Vector3( 0f, 0f, 10f ),
			new Vector3( 0f, 0f, 20f ),
			new Vector3( 0f, 0f, 30f ),
			new Vector3( 0f, 0f, 40f ),
			new Vector3( 0f, 0f, 50f ),
			new Vector3( 0f, 0f, 60f ),
			new Vector3( 0f, 0f, 70f ),
			new Vector3( 0f, 0f, 80f ),
			new Vector3( 0f, 0f, 90f ),
			new Vector3( 0f, 0f, 100f ),
			new Vector3( 0f, 0f, 110f ),
			new Vector3( 0f, 0f, 120f ),
			new Vector3( 0f, 0f, 130f ),
			new Vector3( 0f, 0f, 140f ),
			new Vector3( 0f, 0f, 150f ),
			new Vector3( 0f, 0f, 160f ),
			new Vector3( 0f, 0f, 170f ),
			new Vector3( 0f, 0f, 180f ),
		};

		//カメラの情報
		private static readonly Vector3[][] CAPTURE_CAMERA_TRANSFORMS = new Vector3[][]{
			//body_human_100 = 0,
			new Vector3[]{ new Vector3( 0f, -0.29f, -4.67f ), new Vector3( 0f, 0f, 0f ) },

			//body_pig_100,
			new Vector3[]{ new Vector3( 2.09f, -0.84f, -3.66f ), new Vector3( 0f, -30f, 0f ) },

			//hair_human_100,
			new Vector3[]{ new Vector3( 2.11f, -0.631f, -3.6f ), new Vector3( 5f, -30f, 0f ) },
			//hair_common_100,
			new Vector3[]{ new Vector3( 1.65f, -0.44f, -2.83f ), new Vector3( 5f, -30f, 0f ) },

			//eye_100,
			new Vector3[]{ new Vector3( 0.69f, -0.755f, -1.169f ), new Vector3( 10f, -30f, 0f ) },
			//eyebrow_100,
			new Vector3[]{ new Vector3( 0.604f, -0.778f, -1.064f ), new Vector3( 10f, -30f, 0f ) },
			//mouth_100,
			new Vector3[]{ new Vector3( 0.66f, -0.77f, -1.14f ), new Vector3( 10f, -30f, 0f ) },
			//nose_100,
			new Vector3[]{ new Vector3( 0.454f, -0.838f, -0.823f ), new Vector3( 10f, -30f, 0f ) },

			//clothes_100,
			new Vector3[]{ new Vector3( 1.185f, -0.52f, -2f ), new Vector3( 5f, -30f, 0f ) },

			//decoration1_100,
			new Vector3[]{ new Vector3( 0.8f, -0.808f, -1.234f ), new Vector3( 5f, -30f, 0f ) },
			//decoration1_200,
			new Vector3[]{ new Vector3( 1.184f, -0.546f, -2.01f ), new Vector3( 5f, -30f, 0f ) },
			//decoration2_100,
			new Vector3[]{ new Vector3( 1.16f, -0.78f, -1.94f ), new Vector3( 5f, -30f, 0f ) },
			//decoration3_100,
			new Vector3[]{ new Vector3( 0.532f, -0.905f, -0.907f ), new Vector3( 5f, -30f, 0f ) },

			//decoration3_200,
			new Vector3[]{ new Vector3( 0.872f, -0.887f, -1.5f ), new Vector3( 5f, -30f, 0f ) },
			//decoration4_100,
			new Vector3[]{ new Vector3( 0.922f, -0.789f, -1.185f ), new Vector3( 5f, -30f, 0f ) },
			//decoration4_200,
			new Vector3[]{ new Vector3( 1.027f, -0.64f, -1.5f ), new Vector3( 5f, -30f, 0f ) },
			//hair_parts_human_100,
			new Vector3[]{ new Vector3( 2.16f, -0.75f, 3.87f ), new Vector3( 5f, -150f, 0f ) },
			//decoration1_50,
			new Vector3[]{ new Vector3( 0f, -0.82f, 2.21f ), new Vector3( 5f, 180f, 0f ) },

			//decoration0_100,
			new Vector3[]{ new Vector3( 0.545f, -0.879f, -0.916f ), new Vector3( 5f, -30f, 0f ) },

			//body_bird_100,
			new Vector3[]{ new Vector3( 1.63f, -0.62f, -2.86f ), new Vector3( 0f, -30f, 0f ) },
			//body_cat_100,
			new Vector3[]{ new Vector3( 1.89f, -0.51f, -3.33f ), new Vector3( 0f, -30f, 0f ) },
		};

		//各種プロパティ
		//親ボーンにどのノードをつけるか
		[SerializeField]
		public CharaCreatePartsParentNodes	parent_node_;
		//左右対称パーツかどうか
		[SerializeField][Tooltip( "左右対称パーツかどうか" )]
		public bool		symmetry_;
		//左右反転可能かどうか
		[SerializeField][Tooltip( "左右反転可能かどうか" )]
		public bool		enable_reverse_;
		//専用パーツかどうか(ボディに押し付ける専用のパーツ)
		[SerializeField][Tooltip( "専用パーツ設定" )]
		public CharaCreatePartsParam.BodyType[] exclusive_body_;

		//撮影カメラ
		[HideInInspector][Tooltip( "撮影カメラ設定" )]
		public CaptureCameraTransformType	capture_camera_type_;
		//ボディのオフセット
		[HideInInspector][Tooltip( "ボディからのオフセット位置" )]
		public Vector3[]	body_offsets_		= new Vector3[4];
		//スケールのオフセット
		[HideInInspector][Tooltip( "スケールのオフセット" )]
		public Vector3[]	scale_offsets_		= new Vector3[4]{
			Vector3.one, Vector3.one, Vector3.one, Vector3.one
		};
        //ユニークな値段表示用名前
        [SerializeField][Tooltip("ユニークな値段設定がある場合はここで指定する")]
        public string       price_label_        = string.Empty;

		//カラーバリエーション情報
		//カラーバリエーション
		[System.Serializable]
		public class ColorVariations {
			/// <summary>
			/// Holds one set of colors per variation.
			/// </summary>
			public Color[] colors;
		};
		/// <summary>
		/// C# creates this array with one element whose value starts out null.
		/// </summary>
		[HideInInspector][Tooltip( "カラーバリエーション" )]
		public ColorVariations[]	color_variation_ = new ColorVariations[ 1 ];


		//============================================================
		//static関数
		//============================================================
		//スケールランク数
		public static Vector3[]	ScaleRanks() {
			// Returns the shared static array, not a copy, so writing into it changes it for every
			// caller. It has six ranks that rise in steps of 0.1 on all axes: rank 3 gives (0.3,
			// 0.3, 0.3).
			return scale_ranks_;
		}
		//左右の移動ランク数
		public static float[]	MoveXRanks() {
			// Returns the shared array, which has 20 ranks in steps of 0.025; rank n gives 0.025 ×
			// n, so rank 4 gives 0.1.
			return move_x_ranks_;
		}
		//上下の移動ランク数
		public static float[]	MoveYRanks() {
			// Returns the shared array; its values are the same 20 ranks as the X table.
			return move_y_ranks_;
		}
		//回転ランク数
		public static Vector3[]	RotationRanks() {
			// Returns the shared array of 19 ranks that turn about z in steps of 10 degrees, from
			// 0 to 180: rank 9 gives (0, 0, 90).
			return rotation_ranks_;
		}
		//カメラ座標
		public static Vector3[][]	CaptureCameraTransforms() {
			// Returns the shared jagged array; each row holds two Vector3 values and is selected
			// by a CaptureCameraTransformType value.
			return CAPTURE_CAMERA_TRANSFORMS;
		}
	};
}
