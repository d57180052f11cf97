/*
 * Draws an integer as a row of digit sprite images under this object's transform. Initialize
 * creates one child image per digit place from a shared prefab, loads the digit sprites for
 * SpriteName, and scales the object so each digit is DispWidth wide. Afterwards, Update redraws
 * the digits whenever Value differs from the last drawn value or a new ChangeColor is pending.
 * Setup also runs in the editor, but redrawing happens only in play mode.
 */
using UnityEngine;
using UnityEngine.UI;


namespace app {
	[RequireComponent(typeof(ContentSizeFitter))]
	[RequireComponent(typeof(HorizontalLayoutGroup))]
	[ExecuteInEditMode]
	public class NumberText : MonoBehaviour {

		private Sprite[]		number_texture_;
		private RectTransform	number_image_prefab_;

		[SerializeField]
		private NumberTextDef.Type	SpriteName;				//使用するスプライト

		[SerializeField]
		[Range(1.0f,999.9f)]
		public float				DispWidth = 32;		//数値画像の横

		[SerializeField]
		[Range(0f, 1e+10f)]
		public int					Value;						//値

		[SerializeField]
		public int					FixDispPlace;			//表示される最大の桁数

		[SerializeField]
		[Range(1,10)]
		private  int				Place = 8;				//値の最大桁数

		/// <summary>
		/// Max is not a real sprite set, so the first ApplyTexture always loads.
		/// </summary>
		private NumberTextDef.Type	OldSpriteName = NumberTextDef.Type.Max;
		private float				OldDispWidth;
		private int					OldPlace = 8;
		/// <summary>
		/// -1 differs from any non-negative Value, so the first play-mode Update draws.
		/// </summary>
		private int					old_value_ = -1;

		private float				TextureWidth;	//スプライトの大きさ

		public int OldValue
		{
			get { return this.old_value_; }
			private set { this.old_value_ = value; }
		}

		private bool initialized_ = false;
    private bool is_change_color_ = false;
    private Color change_color_ = Color.white;
    /// <summary>
    /// Setting a colour raises a flag; the next Update tints every drawn digit once and clears the
    /// flag.
    /// </summary>
    public Color ChangeColor
    {
      get
      {
        return change_color_;
      }
      set
      {
        this.change_color_ = value;
        is_change_color_ = true;
      }
    }

    private void ApplyTexture() {
			if (SpriteName != OldSpriteName || number_texture_ == null || number_texture_.Length <= 0) {
        if (Application.isPlaying && GameManager.NumberSprite != null)
        {
          number_texture_ = GameManager.NumberSprite.LoadSprites(SpriteName);
        }
        else
        {
          // Outside play mode, or without the shared cache, sprites load straight from Resources
          // using the lowercased type name.
          number_texture_ = Resources.LoadAll<Sprite>(NumberSprites.SPRITE_ROOT + SpriteName.ToString().ToLower());
        }
        OldSpriteName = SpriteName;
				if (number_texture_ != null && number_texture_.Length > 0) {
					// The width of the first sprite is the reference size for ApplySize.
					TextureWidth = number_texture_ [0].rect.width;
				}

				ApplySize ();
			}
		}

		private void ApplyPlaceImage() {
			// Only missing places are added. Each new child becomes the first sibling, so the last
			// child holds the ones digit and earlier children hold higher digits.
			for (int i = base.transform.childCount;i < Place; ++i) {
				var trans = Instantiate (number_image_prefab_);
				trans.name = i.ToString ();
				trans.transform.SetParent (base.transform, false);	
				trans.transform.SetAsFirstSibling ();
			}
			
			OldPlace = Place;
		}

    private void ApplyValue()
    {
      int l_value = Value;

      int l_count = Mathf.Min(base.transform.childCount, Place);
      int l_disp_place_num = 0;
      for (int i = 0; i < l_count; ++i)
      {
        // Digits are taken from the least significant upward. Digit i goes to the i-th child from
        // the end, and number_texture_ is indexed by the digit value.
        int l_number = l_value % 10;
        l_value /= 10;

        var image_comp = base.transform.GetChild(base.transform.childCount - 1 - i).GetComponent<Image>();
        image_comp.sprite = number_texture_[l_number];

        // Tracks the highest non-zero place above the ones place; the ones digit always shows.
        // E.g. Value 305 with Place 8 leaves 2, so three places display "305".
        if (i > 0 && l_number > 0)
        {
          l_disp_place_num = i;
        }

        if (is_change_color_)
        {
          image_comp.color = this.ChangeColor;
        }
      }

      // A positive FixDispPlace forces that many places with leading zeros; e.g. 3 shows 7 as
      // "007".
      if (FixDispPlace > 0)
      {
        l_disp_place_num = FixDispPlace - 1;
      }

      for (int i = 0; i < Place; ++i)
      {
        bool l_is_disp = (l_disp_place_num >= i);
        var trans = base.transform.GetChild(base.transform.childCount - 1 - i);
        trans.gameObject.SetActive(l_is_disp);
      }

      this.OldValue = this.Value;
      this.is_change_color_ = false;

    }

    private void ApplySize() {
			// Scale is the uniform ratio of DispWidth to sprite width; e.g. 32 / 64 gives 0.5.
			float per = DispWidth / TextureWidth;

			Vector3 scale = Vector3.zero;
			scale.Set (per, per, per);
			
			base.transform.localScale = scale;

			OldDispWidth = DispWidth;
		}

		// Use this for initialization
		void Start () {
			// Skips the work when Initialize was already called directly.
			if (initialized_) {
				return;
			}

			Initialize ();
		}

    /// <summary>
    /// 初期化
    /// </summary>
    public void Initialize()
    {
      // Order matters: the digit children need the prefab, and sizing needs the texture width
      // found by ApplyTexture.
      if (Application.isPlaying && GameManager.NumberSprite != null)
      {
        number_image_prefab_ = GameManager.NumberSprite.LoadImagePrefab();
      }
      else
      {
        number_image_prefab_ = Resources.Load<RectTransform>(NumberSprites.IMAGE_PREFAB_PATH);
      }

      ApplyPlaceImage();

			ApplyTexture ();

			ApplySize ();

			initialized_ = true;
		}

		// Update is called once per frame
		public void Update () {
			if (!Application.isPlaying) return;

			if (OldValue != Value || this.is_change_color_ ) {
				ApplyValue ();
			}
		}

	}

}
