/*
 * Caches prefabs for main entities and indexes assets from downloaded asset bundles.
 * CreateInstance adds the component to a new GameObject, and Initialize must run next to build one
 * cache dictionary per MainEntity kind, the bundle slots and one DLC table per ResourceType.
 * AddAssetBundle stores a bundle under its tag and registers each asset whose extension is a
 * ResExt name and whose path holds a RESTYPE_BASEPATH folder, keyed by its path below the tag
 * folder. The Load methods go through Resources.Load, and LoadMainEntity caches what they return
 * by id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using app.main;

namespace app
{
	/// <summary>
	/// リソース管理.
	/// </summary>
	public class ResourceManager : MonoBehaviour
	{
		/// <summary>
		/// リソースを読み込むときに余分に付加するパスの指定.
		/// </summary>
		public static readonly string[] RESTYPE_BASEPATH = new string[]
		{
			"char/" + ResourceType.enemy.ToString(),
			"char/" + ResourceType.gimmick.ToString(),
			"char/" + ResourceType.item.ToString(),
			"char/" + ResourceType.puck.ToString(),
			ResourceType.Effects.ToString(),
			ResourceType.Field.ToString(),
			ResourceType.Params.ToString(),
			ResourceType.Sounds.ToString(),
			ResourceType.Stage.ToString(),
		};

		/// <summary>
		/// 拡張子宣言を一意にするもの.
		/// ResExt毎.
		/// </summary>
		static readonly string[] res_exts_ = ExtInitialize();

		/// <summary>
		/// アセットバンドルの中にあるパスを取得するときの固定パス.
		/// </summary>
		const string ASSETBUNDLE_BASEPATH = "assets/DLC/";

		/// <summary>
		/// DLCアセットパラメタ
		/// </summary>
		public class DLCAssetParam
		{
			public DLCAssetParam(AssetBundle bundle, string path)
			{
				asset_bundle = bundle;
				dlc_path = path;
			}

			public AssetBundle asset_bundle
			{
				get;
				set;
			}
			public string dlc_path
			{
				get;
				set;
			}
		};

		/// <summary>
		/// The values index res_exts_: ExtInitialize turns each name into an extension, so bytes
		/// becomes .bytes, and max only sets the table size.
		/// </summary>
		public enum ResExt : int
		{
			prefab = 0,
			bytes = 1,
			wav = 2,
			json = 3,
			asset = 4,
			max = 5,	//最大値.
		};

		/// <summary>
		/// One dictionary per MainEntity kind, keyed by entity id; null until Initialize runs.
		/// </summary>
		Dictionary<UInt32, GameObject>[] mainentity_resources_;	//メインエンジンのキャッシュ配列.
		/// <summary>
		/// A later bundle with the same tag replaces the earlier one in its slot.
		/// </summary>
		AssetBundle[] asset_bundles_;	//DLC読み込み用
		/// <summary>
		/// The size, ResourceType.Max, must match RESTYPE_BASEPATH, whose index picks the dictionary in
		/// AddAssetBundle.
		/// </summary>
		Dictionary<string, DLCAssetParam>[] dlc_params_ = new Dictionary<string, DLCAssetParam>[(int)ResourceType.Max];	//アセットバンドルの Asset 群.



		/// <summary>
		/// インスタンス.
		/// </summary>
		static public ResourceManager instance_
		{
			get;
			private set;
		}

		/// <summary>
		/// インスタンスの生成.
		/// </summary>
		static public void CreateInstance()
		{
			// A Unity component has to be added to a GameObject rather than constructed; the
			// caller still has to call Initialize afterwards.
			if (instance_ == null)
			{
				GameObject obj = new GameObject("ResourceManager");
				instance_ = obj.AddComponent<ResourceManager>();
			}
		}

		/// <summary>
		/// インスタンスを破棄.
		/// </summary>
		static public void DestroyInstance()
		{
			// Drops only the reference; the GameObject is not destroyed here.
			instance_ = null;
		}

		/// <summary>
		/// インスタンスの初期化.
		/// </summary>
		static public void Initialize()
		{
			// Must run after CreateInstance, since it writes through instance_.
			const int CACHE_MAIN_ENTITY_NUM = (int)MainEntity.Kind.Max;
			instance_.mainentity_resources_ = new Dictionary<uint, GameObject>[CACHE_MAIN_ENTITY_NUM];
			for (int i = 0; i < CACHE_MAIN_ENTITY_NUM; ++i)
			{
				instance_.mainentity_resources_[i] = new Dictionary<uint, GameObject>();
			}
			// Bundles are stored by their AssetBundleDef.Tags value.
			instance_.asset_bundles_ = new AssetBundle[(int)AssetBundleDef.Tags.Max];
			for (int i = 0; i < instance_.dlc_params_.Length; ++i)
			{
				instance_.dlc_params_[i] = new Dictionary<string, DLCAssetParam>();
			}
		}

		/// <summary>
		/// 拡張子宣言を一意にするもの.
		/// ResExt毎.
		/// </summary>
		/// <returns></returns>
		static private string[] ExtInitialize()
		{
			var res_exts = new string[(int)ResExt.max];
			for (int i = 0; i < (int)ResExt.max; ++i)
			{
				res_exts[i] = "." + ((ResExt)i).ToString();
			}
			return res_exts;
		}

		static public void AddAssetBundle(AssetBundle bundle, AssetBundleDef.Tags tag)
		{
			//バンドルを追加
			instance_.asset_bundles_[(int)tag] = bundle;
			//中に入っているアセットをテーブルに登録しておく
			string[] asset_array = instance_.asset_bundles_[(int)tag].GetAllAssetNames();
			foreach (string path in asset_array)
			{
				// Asset names are lowered so that extension and folder matching ignore case.
				string file_low = path.ToLower();//小文字化しておく
				string ext = Path.GetExtension(file_low);
				//取得予想の拡張子のリソースのみを登録対象とする
				if (Array.Exists(res_exts_, (s) => Util.StringEqual(ext, s)) == false)
				{
					continue;
				}
				//ResourceTypeごとにテーブルを分けるためにIndexを取得しておく
				string ab_base_path = (ASSETBUNDLE_BASEPATH + tag.ToString() + "/").ToLower();	//アセットバンドル.
				// The first RESTYPE_BASEPATH entry found anywhere in the path picks the table; for
				// a tag named Foo, assets/dlc/foo/char/enemy/a.prefab matches char/enemy at index
				// 0 and is registered as char/enemy/a.prefab.
				int res_type_index = Array.FindIndex
				(
					RESTYPE_BASEPATH
					, (s) => file_low.Contains((ab_base_path + s).ToLower())
				);
				if (res_type_index == -1)	//対象以外のリソースは登録しない
				{
					continue;
				}

				string res_path = file_low.Replace(ab_base_path, string.Empty);

				// Dictionary.Add throws if the relative path is already registered, so the same
				// asset path cannot be registered from two bundles.
				instance_.dlc_params_[res_type_index].Add(res_path, new DLCAssetParam(instance_.asset_bundles_[(int)tag], file_low));
				Util.Log("added_assetbundle: " + file_low + "\nres_path: " + res_path);
			}
		}

		static public UnityEngine.Object Load(string path, ResourceType tag = ResourceType.None, ResExt ext = ResExt.prefab)
		{
			return Resources.Load(path);
		}

		static public T Load<T>(string path, ResourceType tag = ResourceType.None, ResExt ext = ResExt.prefab) where T : UnityEngine.Object
		{
			return Resources.Load<T>(path);
		}

		static public GameObject LoadMainEntity(string path, UInt32 id, ResourceType type)
		{
			return instance_.LoadMainEntity_(path, id, type);
		}

		private GameObject LoadMainEntity_(string path, UInt32 id, ResourceType type)
		{
			int kind = MainEntity.GetKindInt(id);

			// A cached id returns its stored prefab without loading again.
			if (mainentity_resources_[kind].ContainsKey(id) == true)
			{
				return mainentity_resources_[kind][id];
			}

			Util.Log("load:" + path);
			GameObject prefab = Load<GameObject>(path, type, ResExt.prefab);

			MainEntity entity = (prefab != null) ? prefab.GetComponent<MainEntity>() : null;
			// A failed or invalid load is logged but still cached, null included, so later calls
			// for this id get the same result without reloading.
			if (prefab == null || entity == null || MainEntity.GetKind(id) == MainEntity.Kind.None)
			{
				Util.LogError("指定のリソースは読み込めません ID:" + path);
			}
			mainentity_resources_[kind].Add(id, prefab);

			return prefab;
		}

		static public void RemoveMainEntity(UInt32 id)
		{
			MainEntity.Kind kind = MainEntity.GetKind(id);
			int kind_int = (int)kind;
			// Removing an id that is not cached does nothing.
			instance_.mainentity_resources_[kind_int].Remove(id);
		}

		static public GameObject GetMainEntityResource(UInt32 id)
		{
			int kind = MainEntity.GetKindInt(id);
			// The indexer throws KeyNotFoundException for an id that is not cached;
			// FindMainEntityResource checks first.
			return instance_.mainentity_resources_[kind][id];
		}

		static public bool FindMainEntityResource(UInt32 id)
		{
			int kind = MainEntity.GetKindInt(id);
			return instance_.mainentity_resources_[kind].ContainsKey(id);
		}

	}//end class
}//end namespace
