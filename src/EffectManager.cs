/*
 * Keeps one pool of particle effect instances per EffectDef.Type behind static methods that work
 * on a single shared instance. CreateInstance must run first, and Initialize must run before Emit,
 * because Emit parents every new instance under the holder object that Initialize creates.
 * LoadResource creates the per-type entry on first use and loads its prefab. Emit reuses a pooled
 * instance whose particles have all stopped, or else clones the prefab under a fresh wrapper
 * object, then places and plays it. Stop, Delete and DeleteAll return, destroy or drop these
 * wrappers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace app
{
	public class EffectManager
	{
		public class ParticleInfo
		{
			public ParticleSystem[] particles;
			public ParticleSystem particle_parent;
			public GameObject base_obj;
			public Transform base_trans;

			/// <summary>
			/// GetComponentsInChildren searches the wrapper and everything under it, so the array
			/// holds the cloned prefab's root system and all of its child systems, and the Play,
			/// Stop and Clear methods reach the whole effect.
			/// </summary>
			public ParticleInfo(GameObject parent, ParticleSystem particle_parent)
			{
				base_obj = parent;
				base_trans = base_obj.transform;
				particles = parent.GetComponentsInChildren<ParticleSystem>();
				this.particle_parent = particle_parent;
			}

			/// <summary>
			/// Returns true only when no remaining system is playing. Destroyed entries compare
			/// equal to null in Unity and are skipped, so an array holding only destroyed systems
			/// also counts as ended.
			/// </summary>
			public bool IsPlayEnd()
			{
				for (int i = 0; i < particles.Length; ++i)
				{
					if (particles[i] == null)
					{
						continue;
					}

					if (particles[i].isPlaying)
					{
						return false;
					}
				}

				return true;
			}

			public void PlayParticles()
			{
				for (int i = 0; i < particles.Length; ++i)
				{
					if (particles[i] == null)
					{
						continue;
					}
					particles[i].Play();
				}
			}

			public void StopParticles()
			{
				for (int i = 0; i < particles.Length; ++i)
				{
					if (particles[i] == null)
					{
						continue;
					}
					particles[i].Stop();
				}
			}

			public void ClearParticles()
			{
				for (int i = 0; i < particles.Length; ++i)
				{
					if (particles[i] == null)
					{
						continue;
					}
					particles[i].Clear();
				}
			}
		}

		public class EffectInfo
		{
			public string resource_name;
			public EffectDef.Type type;

			public GameObject resource;
			public List<ParticleInfo> active_particles = new List<ParticleInfo>();

			public EffectInfo(string resource_name, EffectDef.Type type) 
			{
				// The key is lowercased, e.g. type PTC_SMOKE gives "Effects/" + "PTC_SMOKE" →
				// "effects/ptc_smoke".
				this.resource_name = resource_name.ToLower();
				this.type = type;
				this.resource = null;
			}
			
			public void Update()
			{
			}

			public void Clear()
			{
				active_particles.Clear();
			}
		}

		/// <summary>
		/// Holds one entry per type, created by LoadResource on first use; Initialize and Release
		/// empty it without destroying any spawned objects.
		/// </summary>
		private Dictionary<EffectDef.Type, EffectInfo> effect_resources = new Dictionary<EffectDef.Type, EffectInfo>();
		private GameObject effect_object;

		private static EffectManager instance
		{
			get;
			set;
		}

		/// <summary>
		/// Only the first call creates the instance, and later calls keep it.
		/// </summary>
		public static void CreateInstance()
		{
			if (instance == null)
			{
				instance = new EffectManager();
			}
		}

		public static void DestroyInstance()
		{
			instance = null;
		}

		public static GameObject EffectObj
		{
			get{return instance.effect_object;}
		}

		public static void Initialize(Transform parentobj)
		{
			if (instance == null)
			{
				return;
			}

			instance.effect_object = new GameObject("EffectManager");
			instance.effect_object.transform.SetParent(parentobj);
			instance.effect_resources.Clear();
		}

		public static void Release()
		{
			if (instance == null)
			{
				return;
			}

			instance.effect_resources.Clear();
		}

		/// <summary>
		/// Returns null only when there is no instance. If the prefab fails to load, the entry is
		/// still returned with a null resource, and the next call tries the load again.
		/// </summary>
		public static EffectInfo LoadResource(EffectDef.Type effect)
		{
			if (instance == null)
			{
				return null;
			}

			if (!instance.effect_resources.ContainsKey(effect))
			{
				string folder = "Effects/";
				instance.effect_resources.Add(effect, new EffectInfo(folder + effect.ToString(), effect));
			}

			EffectInfo info = instance.effect_resources[effect];

			if (info.resource == null)
			{
				info.resource = ResourceManager.Load<GameObject>(info.resource_name, ResourceType.Effects, ResourceManager.ResExt.prefab);
				if (info.resource == null)
				{
					Util.LogError("エフェクトが正常に読み込めません：" + info.resource_name);
				}
			}
			

			return info;
		}

		public static ParticleInfo Emit(EffectDef.Type effect, Vector3 position, Vector3 rotate, Transform parent)
		{
			if (instance == null)
			{
				return null;
			}

			EffectInfo info = LoadResource(effect);

			// Reuse rule: the first pooled entry whose wrapper still exists and whose systems have
			// all stopped. Entries with a destroyed wrapper are passed over but stay in the list.
			ParticleInfo pInfo = info.active_particles.Find(s => s != null && s.base_obj != null && s.IsPlayEnd());

			if (pInfo == null)
			{
				ParticleSystem pobj = GameObject.Instantiate(info.resource).GetComponent<ParticleSystem>();

				// The wrapper is created with worldPositionStays false under the holder, and the
				// clone sits under it. Placement below moves only the wrapper, so the prefab keeps
				// its own local offset.
				GameObject baseobj = new GameObject();
				baseobj.transform.SetParent(instance.effect_object.transform, false);
				pobj.transform.SetParent(baseobj.transform, false);

				pInfo = new ParticleInfo(baseobj, pobj);

				info.active_particles.Add(pInfo);
			}

			if (pInfo.base_trans)
			{
				// With a parent, position is local to that parent. Without one, the wrapper
				// returns to the holder and position is taken as world space. The rotation is
				// applied as local either way.
				if (parent)
				{ 
					pInfo.base_trans.SetParent(parent, false);
					pInfo.base_trans.transform.localPosition = position;
				} else
				{
					pInfo.base_trans.SetParent(instance.effect_object.transform, false);
					pInfo.base_trans.transform.position = position;
				}
				
				pInfo.base_trans.transform.localRotation = Quaternion.Euler(rotate);
			}

			pInfo.PlayParticles();

			return pInfo;
		}

		public static ParticleInfo Emit(EffectDef.Type effect, Vector3 position, Transform parent = null)
		{
			return Emit(effect, position, Vector3.zero, parent);
		}

		/// <summary>
		/// The entry stays in the pool, and Emit can reuse it once IsPlayEnd reports that its
		/// particles have finished. Moving the wrapper back under the holder means it is no longer
		/// destroyed along with the caller's parent.
		/// </summary>
		public static void Stop(EffectDef.Type effect, ParticleInfo pt)
		{
			if (instance != null)
			{
				if (pt == null)
				{
					return;
				}

				pt.StopParticles();

				if(pt.base_trans != null)
				{
					pt.base_trans.SetParent(instance.effect_object.transform, false);
				}
			}
		}

		/// <summary>
		/// Looks the type up by key, so that type must already have gone through LoadResource.
		/// Destroying the wrapper also destroys the clone parented under it.
		/// </summary>
		public static void Delete(EffectDef.Type effect, ParticleInfo pt)
		{
			if (instance != null)
			{
				EffectInfo info = instance.effect_resources[effect];
				info.active_particles.Remove(pt);
				pt.StopParticles();
				UnityEngine.Object.Destroy(pt.base_obj);
			}
		}

		/// <summary>
		/// Loaded prefabs and type entries survive, and only the pool lists are emptied. Wrappers
		/// still parented to a caller's transform are dropped from the pools without being
		/// destroyed, because only the holder's children are destroyed below.
		/// </summary>
		public static void DeleteAll()
		{
			if(instance == null)
			{
				return;
			}

			if(instance.effect_object == null)
			{
				return;
			}

			foreach (var obj in instance.effect_resources)
			{
				obj.Value.active_particles.Clear();
			}

			// Object.Destroy takes effect at the end of the frame, so childCount does not shrink
			// while this loop runs.
			for(int i=0; i < instance.effect_object.transform.childCount; ++i)
			{
				UnityEngine.Object.Destroy(instance.effect_object.transform.GetChild(i).gameObject);
			}
		}

		public static void PlayConsumeEfc(Vector3 position, GameCanvas.ConsumeType type)
		{
			GameCanvas.PlayConsumeEfc(position, type);
		}
	}
}
