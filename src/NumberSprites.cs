/*
 * Caches the number sprite sets per NumberTextDef.Type and the digit image prefab, so NumberText
 * instances share one loaded copy instead of loading from Resources each time.
 */
using UnityEngine;
using System.Collections.Generic;

namespace app {
	
	public class NumberSprites {
		public const string SPRITE_ROOT = "Font/NumberText/";

		public const string IMAGE_PREFAB_PATH = "UI/Common/NumberText/NumberTextImage";

		private Dictionary<NumberTextDef.Type, Sprite[]> number_texture_dic_ = new Dictionary<NumberTextDef.Type, Sprite[]> ();


		public void Initialize() {
			number_texture_dic_.Clear ();
		}

		public void Release() {
			number_texture_dic_.Clear ();
		}

		public Sprite[] LoadSprites (NumberTextDef.Type type) {
			Sprite[] sprites = null;
			// Returns the cached sprites when present; otherwise loads every sprite under
			// SPRITE_ROOT plus the enum name and caches the result.
			if (number_texture_dic_.TryGetValue (type, out sprites)) {
				return sprites;
			}

			string path = SPRITE_ROOT + type.ToString ();

			//Load
			sprites = Resources.LoadAll<Sprite> (path);

			if (sprites == null) {
				return null;
			}

			//登録
			number_texture_dic_.Add (type, sprites);

			return sprites;
		}

    private RectTransform image_prefab_res_ = null;

    public RectTransform LoadImagePrefab()
    {
      // The prefab is loaded once and then served from this field.
      if (this.image_prefab_res_)
      {
        return this.image_prefab_res_;
      }
      this.image_prefab_res_ = ResourceManager.Load<RectTransform>(IMAGE_PREFAB_PATH, ResourceType.None, ResourceManager.ResExt.prefab);
      return this.image_prefab_res_;
    }
	}

}
