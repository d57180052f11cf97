/*
 * Gathers small runtime helpers: a static front for a GoogleAnalyticsV3 component, a billboard
 * that keeps an object facing the camera, the CLUT routine that turns a colour-index texture into
 * a coloured one, and the table of parts owned from the start. Analytics keeps the most recently
 * awakened instance in a static property. Each static call quietly does nothing until that
 * instance has found its component in Start. CharaCreateParts.ChangeColor calls ConvertARGB32 with
 * one colour variation, and CameraBillboard repositions and turns itself every frame from its
 * camera.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using app;
using app.create;
// using WelriRixPuck.RestApi.Model;
// using WelriRixPuck.RestApi.Model.Character;

namespace app
{
	//Google Analytics
	public class Analytics : MonoBehaviour {
		/// <summary>
		/// Each value up to LifeReceive is an index into categoly_str, so the enum and the array
		/// must keep the same order.
		/// </summary>
		public enum Categoly
		{
			BoostItem = 0 ,
			UseChara = 1 ,
			OpenChara = 2 ,
			StageComp = 3 ,
			StageFailure = 4 ,
			Diamond = 5 ,
			Coin = 6 ,
			LoginBonus = 7 ,
			LifeRequest = 8 ,
			LifeReceive = 9 ,
			Max ,
		}
		private static readonly string[] categoly_str =
		{
			"ブーストアイテム使用",
			"使用キャラ" ,
			"キャラ解放" ,
			"ステージクリア" ,
			"ステージ失敗" ,
			"ダイヤモンド変動" ,
			"コイン変動" ,
			"ログインボーナス" ,
			"ライフリクエスト" ,
			"ライフ受け取り" 
		};

		/// <summary>
		/// Stays null until Start runs, so any earlier LogEvent, LogScreen or Dispatch call is
		/// dropped.
		/// </summary>
		private GoogleAnalyticsV3 google_analytics_;

		public static Analytics instance_ { get; set; }
		private void Awake(){
			// The most recently awakened Analytics becomes the one that every static call goes
			// through.
			instance_ = this;
		}
		void Start () {
			google_analytics_ = this.GetComponent<GoogleAnalyticsV3> ();
			google_analytics_.enabled = true;
		}

		/// <summary>
		/// Sends any queued hits right away through the component, if it is ready.
		/// </summary>
		public static void Dispatch() {
			if (instance_ && instance_.google_analytics_) {
				instance_.google_analytics_.DispatchHits ();
			}
		}
		public static void LogScreen(string str) {
			if (instance_ && instance_.google_analytics_) {
				instance_.google_analytics_.LogScreen (str);
			}
		}
		public static void LogEvent(Categoly categoly , string ev_action , string ev_label = "" , long ev_value = 0) {
			if (instance_ == null || instance_.google_analytics_ == null) {
				return;
			}
			// The event category sent is the text stored at the enum value's position, not the
			// enum name.
			instance_.google_analytics_.LogEvent (categoly_str [(int)categoly] , ev_action , ev_label , ev_value );
		}
		public static void LogTransaction( string trans_id , string affiliation , double revenue , double tax , double shipping , string currencyCode ) {
			// Logged locally before the readiness check, so this line appears even when nothing is
			// sent.
			Util.Log ( "SendAnalytics LogTransaction. transid:" + trans_id + ", affiliation:" + affiliation + ", revenue:" + revenue + ", tax:" + tax + ", shipping:" + shipping );
			if (instance_ == null || instance_.google_analytics_ == null) {
				return;
			}
			instance_.google_analytics_.LogTransaction (trans_id  , affiliation , revenue , tax , shipping , currencyCode );
		}
		public static void LogItem( string trans_id , string name , string sku , string category , double price , long quantity , string currencyCode ) {
			// Follows the same order as LogTransaction: it logs first and sends only once the
			// component is ready.
			Util.Log ( "SendAnalytics LogItem. transid:" + trans_id + ", name:" + name + ", sku:" + sku + ", category:" + category + ", price:" + price + ", quantity:" + quantity + ", currencyCode:" + currencyCode );
			if (instance_ == null || instance_.google_analytics_ == null) {
				return;
			}
			instance_.google_analytics_.LogItem ( trans_id , name , sku , category , price , quantity , currencyCode );
		}
	}
}

/// <summary>
/// カメラビルボード　カメラの位置が変わる時に使用するといいかもしれない可かも知れないん。
/// </summary>
namespace app
{
	/// <summary>
	/// Sets its position and facing every Update through Apply; with neither mode flag set, only
	/// the rotation changes.
	/// </summary>
	public class CameraBillboard : MonoBehaviour
	{
		/// <summary>
		/// カメラ
		/// </summary>
		public Camera			Camera;
		
		/// <summary>
		/// オフセット
		/// </summary>
		public float			Offset = 0.001f;
		
		/// <summary>
		/// 位置カメラプレーン前
		/// </summary>
		public bool				PositionInFrontOfCamera;
		
		/// <summary>
		/// ターゲット
		/// </summary>
		public GameObject		Target;

		/// <summary>
		/// ターゲットの有無に関わらず
		/// カメラ方向に向きを変更させる
		/// </summary>
		public bool				CheckCameraForwardOnly;

		/// <summary>
		/// World position recorded at Awake; in front-of-camera mode without a target, the view
		/// direction is measured from here.
		/// </summary>
		private Vector3			start_vec;

		private void Awake()
		{
			if (Camera == null)
			{
				Camera = Camera.main;
			}
			start_vec = this.transform.position;
		}

		private void Update()
		{
			Apply();
		}

		/// <summary>
		/// ターゲットのオブジェクトにカメラを向ける計算
		/// </summary>
		public void Apply()
		{
			// Takes precedence over PositionInFrontOfCamera; the object is placed Offset units
			// along the camera's forward axis.
			if (CheckCameraForwardOnly)
			{
				Vector3 c_face = Camera.transform.forward;
				c_face.Normalize();
				this.transform.position = Camera.transform.position + ( c_face * Offset );
			}
			// カメラの直前に置く
			else if (PositionInFrontOfCamera)
			{
				Vector3	c_pos;

				if (Target)
				{
					// これで、まず、カメラからターゲットに向けての視線が計算できる
					c_pos = Target.transform.position - Camera.transform.position;
				}
				else
				{
					// Without a target, the direction runs from the start position to the camera,
					// turned by this object's own rotation.
					c_pos = Camera.transform.position - start_vec;
					c_pos = this.transform.rotation * c_pos;
				}
				// The object is placed nearClipPlane + Offset from the camera along this
				// direction, so it lands just beyond the near plane and is not clipped.
				c_pos.Normalize();

				// 視線から判定して置くっていみやんこれ。
				this.transform.position = Camera.transform.position + c_pos * ( Camera.nearClipPlane + Offset );
			}

			// Points the object's forward axis opposite the camera's forward, with its up matched
			// to the camera's up. It therefore lines up with the view plane rather than turning
			// toward the camera position.
			this.transform.LookAt( this.transform.position + ( Camera.transform.rotation * Vector3.back ) , Camera.transform.rotation * Vector3.up );
		}
	}
}

namespace app
{
	/// <summary>
	/// Recolours a texture whose channels hold a palette slot, a brightness and an alpha.
	/// </summary>
	public class CLUTSupport
	{
		/// <summary>
		/// テクスチャ対象の色情報からCLUT変換する
		/// </summary>
		public static Texture2D ConvertARGB32( Texture2D target_tex , Color[] lookup_color )
		{
			// Null or empty input gives null, which callers such as ChangeColor treat as a failed
			// conversion.
			if( target_tex == null ){ return null; }
			if( lookup_color == null ){	return null; }
			if( lookup_color.Length <= 0 ){	return null; }

			// A fresh texture of the same size without mipmaps; the source is only read, and it
			// must be readable for GetPixel to work.
			Texture2D w_tex = new Texture2D( target_tex.width , target_tex.height , TextureFormat.ARGB32 , false );
			Color	col = new Color( 0.0f , 0.0f , 0.0f , 0.0f );
			Color	read_col = Color.black;

			int		index = 0;
			for( int h=0 ; h<target_tex.height ; h++ )
			{
				for( int w=0 ; w<target_tex.width ; w++ )
				{
					read_col = target_tex.GetPixel( w , h );

					// Blue picks the palette slot: a blue byte of 10 gives 10/5 - 1 = 1, and a
					// blue of 0 gives -1, which is clamped to 0. The upper clamp is Length itself,
					// so with eight colours a blue byte of 255 gives 50, is clamped to 8, and the
					// pixel is skipped below.
					index = Mathf.Clamp( Mathf.RoundToInt( read_col.b * 255.0f / 5.0f ) - 1 , 0 , lookup_color.Length );
					if( lookup_color.Length <= index )
					{
						continue;
					}
					col = lookup_color[ index ];
					// Red scales the palette colour as a brightness, green becomes the alpha, and
					// the palette colour's own alpha is dropped.
					col.r *= read_col.r;
					col.g *= read_col.r;
					col.b *= read_col.r;
					col.a = read_col.g;
					w_tex.SetPixel( w , h , col );
				}
			}
			Util.Log( "CLUT Complete:" + target_tex.name );
			// Uploads the SetPixel writes to the GPU; without this step the new pixels would not
			// show.
			w_tex.Apply();

			return w_tex;
		}
	}
}

namespace app
{
	/// <summary>
	/// Static table of parts available from the start; each entry gives a region, a part index
	/// within that region and a colour count.
	/// </summary>
	public class CharaCreateInitOpenPartsList
	{
		/// <summary>
		/// 最初から所持しているパーツ
		/// </summary>
		public static readonly Param[] List =
		{
			// 体１ = 体
			new Param( CharaCreatePartsRegion.Body , 0 , 8 ),
			new Param( CharaCreatePartsRegion.Body , 1 , 8 ),

			// 服１
			new Param( CharaCreatePartsRegion.Clothes , 0 , 8 ),

			// あたま
			// かみのけ1
			new Param( CharaCreatePartsRegion.Hair , 0 , 2 ), //あほげ
			new Param( CharaCreatePartsRegion.Hair , 1 , 2 ), //おさげげ
			new Param( CharaCreatePartsRegion.Hair , 2 , 2 ), //かりあげほそめげ
			new Param( CharaCreatePartsRegion.Hair , 3 , 2 ), //きのこ
			new Param( CharaCreatePartsRegion.Hair , 4 , 2 ), //くりっくりっと
			new Param( CharaCreatePartsRegion.Hair , 8 , 2 ), //さらっさら
			new Param( CharaCreatePartsRegion.Hair , 10 , 2 ), //しゅっしゅっと
			new Param( CharaCreatePartsRegion.Hair , 12 , 2 ), //じょいっとしちゃったげ
			new Param( CharaCreatePartsRegion.Hair , 19 , 2 ), //ととろてんの
			new Param( CharaCreatePartsRegion.Hair , 20, 2 ), //とんがりぱぱ
			new Param( CharaCreatePartsRegion.Hair , 21 , 2 ), //にゃん
			// かみのけ2
			new Param( CharaCreatePartsRegion.Hair_Front , 1 , 2 ),
			new Param( CharaCreatePartsRegion.Hair_Front , 2 , 2 ),
			new Param( CharaCreatePartsRegion.Hair_Front , 1 , 2 ),
			new Param( CharaCreatePartsRegion.Hair_Front , 4 , 2 ),
			new Param( CharaCreatePartsRegion.Hair_Front , 6 , 2 ),
			new Param( CharaCreatePartsRegion.Hair_Front , 7 , 2 ),
			new Param( CharaCreatePartsRegion.Hair_Front , 8 , 2 ),
			new Param( CharaCreatePartsRegion.Hair_Front , 10 , 2 ),
			// かみのけ3
			new Param( CharaCreatePartsRegion.Hair_Parts , 0 , 2 ),
			new Param( CharaCreatePartsRegion.Hair_Parts , 2 , 2 ),
			new Param( CharaCreatePartsRegion.Hair_Parts , 4 , 2 ),
			new Param( CharaCreatePartsRegion.Hair_Parts , 5 , 2 ),
			new Param( CharaCreatePartsRegion.Hair_Parts , 9 , 2 ),
			new Param( CharaCreatePartsRegion.Hair_Parts , 10 , 2 ),

			// め
			new Param( CharaCreatePartsRegion.Eye , 0 , 2 ), // ぱっちりノーマルさ
			new Param( CharaCreatePartsRegion.Eye , 1 , 2 ), // いぬ
			new Param( CharaCreatePartsRegion.Eye , 2 , 2 ), // うきうきうさぎ
			new Param( CharaCreatePartsRegion.Eye , 3 , 2 ), // きゃっとかませ
			new Param( CharaCreatePartsRegion.Eye , 5 , 2 ), // こあら君
			new Param( CharaCreatePartsRegion.Eye , 6 , 2 ), // ゴルゴ君
			new Param( CharaCreatePartsRegion.Eye , 10 , 2 ), // じとーっとしていられな
			new Param( CharaCreatePartsRegion.Eye , 11 , 2 ), // ジェントル
			new Param( CharaCreatePartsRegion.Eye , 13 , 2 ), // たちまち悪な
			new Param( CharaCreatePartsRegion.Eye , 16 , 2 ), // てかり
			new Param( CharaCreatePartsRegion.Eye , 17 , 2 ), // とがった
			new Param( CharaCreatePartsRegion.Eye , 18 , 2 ), // とつゆつりっくり
			new Param( CharaCreatePartsRegion.Eye , 19 , 2 ), // にんまり
			new Param( CharaCreatePartsRegion.Eye , 23 , 2 ), // ぱんだちゅう
			new Param( CharaCreatePartsRegion.Eye , 24 , 2 ), // まじぱち
			new Param( CharaCreatePartsRegion.Eye , 26 , 2 ), // めらめら
			new Param( CharaCreatePartsRegion.Eye , 31 , 2 ), // もっと

			// まゆげ
			new Param( CharaCreatePartsRegion.EyeBrow , 0 , 2 ),
			new Param( CharaCreatePartsRegion.EyeBrow , 1 , 2 ),
			new Param( CharaCreatePartsRegion.EyeBrow , 2 , 2 ),
			new Param( CharaCreatePartsRegion.EyeBrow , 4 , 2 ),
			new Param( CharaCreatePartsRegion.EyeBrow , 5 , 2 ),
			new Param( CharaCreatePartsRegion.EyeBrow , 7 , 2 ),
			new Param( CharaCreatePartsRegion.EyeBrow , 9 , 2 ),
			new Param( CharaCreatePartsRegion.EyeBrow , 12 , 2 ),
			new Param( CharaCreatePartsRegion.EyeBrow , 15 , 2 ),

			// はな
			new Param( CharaCreatePartsRegion.Nose , 3 , 2 ), //こんにちは
			new Param( CharaCreatePartsRegion.Nose , 5 , 2 ), //ちびっなばな
			new Param( CharaCreatePartsRegion.Nose , 7 , 2 ), //つんつと
			new Param( CharaCreatePartsRegion.Nose , 9 , 2 ), //のでもないばな
			new Param( CharaCreatePartsRegion.Nose , 10 , 2 ), //ふががっばな
			new Param( CharaCreatePartsRegion.Nose , 12 , 2 ), //まっから

			// n0_4
			new Param( CharaCreatePartsRegion.Mouth , 2 , 2 ), // あー
			new Param( CharaCreatePartsRegion.Mouth , 3 , 2 ), // あい
			new Param( CharaCreatePartsRegion.Mouth , 4 , 2 ), // あけくち
			new Param( CharaCreatePartsRegion.Mouth , 7 , 2 ), // ぎぃ
			new Param( CharaCreatePartsRegion.Mouth , 9 , 2 ), // くちびるうす
			new Param( CharaCreatePartsRegion.Mouth , 14 , 2 ), // つつざいは……
			new Param( CharaCreatePartsRegion.Mouth , 16 , 2 ), // におうだちかちゃな
			new Param( CharaCreatePartsRegion.Mouth , 19 , 2 ), // んふー


			// n0_5
			// a
			new Param( CharaCreatePartsRegion.Decoration0 , 1 , 2 ),
			new Param( CharaCreatePartsRegion.Decoration0 , 2 , 2 ),
			new Param( CharaCreatePartsRegion.Decoration0 , 4 , 2 ),
			// b
			new Param( CharaCreatePartsRegion.Decoration1 , 2 , 2 ), //クレ
			new Param( CharaCreatePartsRegion.Decoration1 , 4 , 2 ),
			new Param( CharaCreatePartsRegion.Decoration1 , 5 , 2 ), //ひとりくらす
			// c
			new Param( CharaCreatePartsRegion.Decoration2 , 1 , 2 ), //になてす
			new Param( CharaCreatePartsRegion.Decoration2 , 2 , 2 ),
			new Param( CharaCreatePartsRegion.Decoration2 , 3 , 2 ), //とろてんびん
			new Param( CharaCreatePartsRegion.Decoration2 , 7 , 2 ), //ふにじ
			// d
			new Param( CharaCreatePartsRegion.Decoration3 , 3 , 2 ), //ひよこ1
			new Param( CharaCreatePartsRegion.Decoration3 , 5 , 2 ), //ぽっちゃりとし
			new Param( CharaCreatePartsRegion.Decoration3 , 6 , 2 ),
			new Param( CharaCreatePartsRegion.Decoration3 , 9 , 2 ), //はろう
			// e
			new Param( CharaCreatePartsRegion.Decoration4 , 2 , 2 ), //はや
			new Param( CharaCreatePartsRegion.Decoration4 , 5 , 2 ),
		};
		/// <summary>
		/// Stores an entry compactly: the region value must fit in a byte and the part index in a
		/// ushort.
		/// </summary>
		public class Param
		{
			public byte				region;						// CharaCreatePartsRegion
			public ushort			parts_index;
			public byte				color_num;
			/// <summary>
			/// Initializes a new instance of the <see cref="app.CharaCreateInitOpenPartsList.Param"/> class.
			/// </summary>
			public Param( CharaCreatePartsRegion region , ushort parts_index , byte color_num)
			{
				this.region = (byte)region;
				this.parts_index = parts_index;
				this.color_num = color_num;
			}
		}
	}
}
