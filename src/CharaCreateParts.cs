/*
 * Sets up one character-creation part and keeps its colour and placement in step with the editor.
 * Awake resets the local transform, creates the SharedInfo, takes a per-renderer material copy
 * with its original texture, and reads the part's region and index from the object name. Start
 * applies the first colour if none has been applied yet, then builds the mirrored copy.
 * ChangeColor rebuilds the texture from the stored original through CLUTSupport. UpdatePartsParam
 * places, scales and rotates the first child from the rank tables, then recolours, and the three
 * events report transform changes, colour changes and destruction.
 */
using UnityEngine;
// using WelriRixPuck.RestApi.Model.Character;

namespace app
{
	public class CharaCreateParts : MonoBehaviour
	{
		/// <summary>
		/// Body types by their older names: NEKO (cat) is the cat body, which wears no separate
		/// clothes part and takes its trail colour from the clothes.
		/// </summary>
		public static class Body
		{
			public const CharaCreatePartsParam.BodyType NEKO = CharaCreatePartsParam.BodyType.Cat;
		}

		public delegate void ChangeTransEvent( CharaCreateParts parts );
		/// <summary>
		/// Raised at the end of every UpdatePartsParam call, after placement and colour have been
		/// applied.
		/// </summary>
		public event ChangeTransEvent		change_trans_event_;

		public delegate void ChangeColorEvent( CharaCreateParts parts );
		/// <summary>
		/// Raised only when ChangeColor actually swaps the texture, not when the index is unchanged
		/// or the conversion fails.
		/// </summary>
		public event ChangeColorEvent		change_color_event_;
		
		public delegate void OnDestroyEvent( CharaCreateParts parts );
		public event OnDestroyEvent			on_destroy_event_;

		/// プロパティ
		public CharaCreatePartsProperty		Property {
			get {
				return property_;
			}
		}
		/// プロパティ
		public UnityEngine.Material			CLUTMaterial {
			get {
				return clut_material_;
			}
		}
		/// プロパティ
		public bool							IsCreateTexture {
			get{
				return create_texture_;
			}
			set {
				create_texture_ = value;
			}
		}
		/// プロパティ
		public CharaCreatePartsSharedInfo	SharedInfo { get; set; }

		private static Shader				puck_shader_ = null;
		private Material					clut_material_;
		/// <summary>
		/// Original CLUT texture taken in Awake; every recolour converts from it, so repeated
		/// colour changes never compound.
		/// </summary>
		private Texture2D					clut_texture_;
		[SerializeField]
		private CharaCreatePartsProperty	property_ = new CharaCreatePartsProperty();
		private bool						create_texture_ = true;

		private void Awake()
		{
			// プロパティがないと不正。。かな〜
			if( property_ == null || property_.color_variation_ == null || property_.color_variation_.Length <= 0 ||
			    property_.color_variation_[0].colors == null || property_.color_variation_[0].colors.Length <= 0 ){
				// Only logged; Awake carries on, and ChangeColor later returns early on a missing
				// or empty variation list.
				Util.LogError( "CharaCreateParts: 正常なプロパティが設定されていません" + gameObject.name );
			}

			// 情報初期化関数。Awake に到達した場合MonoBehaviour から生成したと思われる
			gameObject.transform.localScale    = Vector3.one;
			// Starts from an identity local transform; UpdatePartsParam later sets the per-body
			// offset and scale.
			gameObject.transform.localPosition = Vector3.zero;
			
			SharedInfo = new CharaCreatePartsSharedInfo();
			// -1 means no colour applied yet, so Start's check and ChangeColor's inequality test
			// will both apply the first variation.
			SharedInfo.color_index = -1;
			
			// これで検索したほうがいい。確かに。
			clut_material_ = SearchCLUTMaterial( true , false );
			// Null when the main texture is not a Texture2D; ChangeColor then gets null back from
			// the conversion and logs an error.
			clut_texture_ = clut_material_.mainTexture as Texture2D;

			clut_material_.shader = CharaCreateParams.PuckBaseMaterial.shader;

			// The name is split at the last underscore and the four characters after it are read
			// as the index: "Hair_0012" gives region text "Hair" and index 12. A name with no
			// underscore is used whole as the region text.
			int num    = gameObject.name.LastIndexOf( '_' );
			string str = string.Empty;
			if( num != -1 )
			{
				str = gameObject.name.Substring( 0 , num );
				int index = 0;
				if( int.TryParse( gameObject.name.Substring( num + 1 , 4 ) , out index ) ){
					SharedInfo.parts_index = index;
				}else{
					Util.LogError( "パーツのインデックスが取得できませんでした：" + gameObject.name );
				}
			}

			if( str == string.Empty )
			{
				str = gameObject.name;
			}

			string[] region_names = System.Enum.GetNames( typeof( CharaCreatePartsRegion ) );
			int select_region = -1;
			for( int i=0 ; i<region_names.Length ; ++i )
			{
				if( str.Length != region_names[i].Length )
				{
					continue;
				}
				if( Util.StringEqual( region_names[i].ToLower() , str.ToLower() ) )
				{
					select_region = i;
					break;
				}
			}
			if( select_region != -1 )
			{
				// Region is the value of the matched name (its position in the GetNames list is not,
				// as Head shares Body's value).
				SharedInfo.region = (CharaCreatePartsRegion)System.Enum.Parse( typeof( CharaCreatePartsRegion ), region_names[select_region] );
			}else{
				Util.LogError( "パーツの種類が取得できませんでした：" + gameObject.name );
			}
		}

		// Use this for initialization
		void Start()
		{
			// Skipped when something such as UpdatePartsParam already applied a colour before
			// Start, or when texture creation is turned off.
			if( create_texture_ == true && SharedInfo.color_index == -1 )
			{
				ChangeColor( 0 );
			}

			InitializeSymmetry();
		}
		
		/// <summary>
		/// シンメトリー専用初期化関数
		/// </summary>
		public void InitializeSymmetry()
		{
			if( property_.symmetry_ == true )
			{
				// Clones the whole part, including this component, and passes this part to the
				// clone's symmetry component.
				GameObject	symmetry_obj = GameObject.Instantiate( this.gameObject );
				CharaCreatePartsSymmetry script = symmetry_obj.AddComponent< CharaCreatePartsSymmetry >();
				if( script )
				{
					script.Initialize( this );
				}
			}
		}

		/// <summary>
		/// 破壊時に実行
		/// </summary>
		private void OnDestroy()
		{
			if( on_destroy_event_ != null )
			{
				on_destroy_event_( this );
			}
		}
		/// <summary>
		/// マテリアル探索関数
		/// メッシュ付き子供から探索する
		/// </summary>
		public UnityEngine.Material SearchCLUTMaterial( bool error_enable , bool search_shared_mat )
		{
			Material	material = null;
			
			// Looks at this object and its children, preferring a skinned renderer and falling
			// back to a plain mesh renderer; search_shared_mat picks the shared material over the
			// per-renderer instance.
			SkinnedMeshRenderer skinned_mesh_filter = this.GetComponentInChildren< SkinnedMeshRenderer >();
			if( skinned_mesh_filter )
			{
				if( search_shared_mat == true )
				{
					material = skinned_mesh_filter.sharedMaterial;
				}else{
					material = skinned_mesh_filter.material;
				}
			}else{
				MeshRenderer mesh_filter = this.GetComponentInChildren< MeshRenderer >();
				if( mesh_filter )
				{
					if( search_shared_mat == true )
					{
						material = mesh_filter.sharedMaterial;
					}else{
						material = mesh_filter.material;
					}
				}
			}
			if( material == null && error_enable == true )
			{
				Util.LogError( "CharaCreateParts: パーツにメッシュが存在しません" );
			}
			return material;
		}

		/// <summary>
		/// 色変更関数
		/// </summary>
		public void ChangeColor( int index )
		{
			if( property_ == null )
			{
				return;
			}

			if( property_.color_variation_ == null )
			{
				return;
			}
			
			if( property_.color_variation_.Length <= 0 )
			{
				return;
			}
			
			// Out-of-range indices fall back to the first variation: with three variations, both 5
			// and -1 become 0.
			if( property_.color_variation_.Length <= index )
			{
				index = 0;
			}
			
			if( index < 0 )
			{
				index = 0;
			}

			// Passing the index that is already applied does nothing: there is no texture rebuild
			// and no event.
			if( SharedInfo.color_index != index )
			{
				Texture2D convert_tex = CLUTSupport.ConvertARGB32( clut_texture_ , property_.color_variation_[ index ].colors );
				if( convert_tex )
				{
					clut_material_.mainTexture = convert_tex;
				}else{
					Util.LogError( "ﾃｸｽﾁｬを正常に変換できませんでした：" + this.name );
					// color_index stays as it was, so a later call with the same index tries the
					// conversion again.
					return;
				}

				SharedInfo.color_index = index;
				if( change_color_event_ != null )
				{
					change_color_event_( this );
				}
			}
		}

		/// <summary>
		/// 外部から呼び出してパーツの変更を行う
		/// </summary>
		public void UpdatePartsParam( CharaCreatePartsParam.PartsParam param , CharaCreatePartsBody body )
		{
			// B型C型で場所を指定
			transform.localPosition = property_.body_offsets_[(int)body.BodyType];
			transform.localScale = property_.scale_offsets_[(int)body.BodyType];

			// 子供を検索する
			Transform child_trans = transform.GetChild(0);
			if (child_trans != null) {
				// 位置確定
				Vector3 pos = Vector3.zero;
				// The sign gives the direction and the magnitude picks the rank: x_index -2 sets x
				// to minus MoveXRanks()[2], while 0 leaves x at zero.
				if (CharaCreatePartsProperty.MoveXRanks () != null && CharaCreatePartsProperty.MoveXRanks ().Length > 0) {
					if (0 < param.x_index) {
						pos.x = CharaCreatePartsProperty.MoveXRanks () [param.x_index];
					} else if (param.x_index < 0) {
						pos.x = - CharaCreatePartsProperty.MoveXRanks () [-param.x_index];
					}
				}
				if (CharaCreatePartsProperty.MoveYRanks () != null && CharaCreatePartsProperty.MoveYRanks ().Length > 0) {
					if (0 < param.y_index) {
						pos.y = CharaCreatePartsProperty.MoveYRanks () [param.y_index];
					} else if (param.y_index < 0) {
						pos.y = - CharaCreatePartsProperty.MoveYRanks () [-param.y_index];
					}
				}
				// 頭パーツなら体型に合わせて頭パーツが移動する
				if (Property.parent_node_ == CharaCreatePartsParentNodes.Head &&
					body.BodyType == CharaCreatePartsParam.BodyType.Human && body.HeadParts != null) {
					// Only head-attached parts on a Human body with head parts get that body's
					// head offset added.
					pos += body.HeadParts.HeadOffset;
				}
				child_trans.localPosition = pos;
				// 大きさ確定
				if (CharaCreatePartsProperty.ScaleRanks () != null && CharaCreatePartsProperty.ScaleRanks ().Length > 0) {
					Vector3 scale = Vector3.one;
					// Unlike position, index 0 still uses ScaleRanks()[0]; scale_index -1 gives
					// one minus ScaleRanks()[1].
					if (0 <= param.scale_index) {
						scale = Vector3.one + CharaCreatePartsProperty.ScaleRanks () [param.scale_index];
					} else if (param.scale_index < 0) {
						scale = Vector3.one - CharaCreatePartsProperty.ScaleRanks () [-param.scale_index];
					}
					if ( param.IsEnableFlag( CharaCreatePartsParam.PartsParam.UniqueFlags.REVERSE_SCALE ) == true ) {
						scale.x *= -1;
					}
					child_trans.localScale = scale;
				}
				// 回転
				if (CharaCreatePartsProperty.RotationRanks () != null && CharaCreatePartsProperty.RotationRanks ().Length > 0) {
					if (0 <= param.rotate_index) {
						child_trans.localEulerAngles = CharaCreatePartsProperty.RotationRanks () [param.rotate_index];
					} else if (param.rotate_index < 0) {
						// A negative index negates the whole Euler vector taken from the table.
						child_trans.localEulerAngles = - CharaCreatePartsProperty.RotationRanks () [-param.rotate_index];
					}
				}
				// 色
				ChangeColor( param.color_index );
			}
			if (change_trans_event_ != null) {
				change_trans_event_ (this);
			}
		}
	}
}
