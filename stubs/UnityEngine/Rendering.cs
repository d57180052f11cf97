// Stand-in for the Unity engine: Material, Shader, Mesh, MeshFilter and the renderers (values only, nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static Dictionary<string, int> property_ids_ = new Dictionary<string, int>();
		private static Dictionary<int, Vector4> global_vectors_ = new Dictionary<int, Vector4>();

		/// <summary>
		/// A number for a property name, the same each time it is asked.
		/// </summary>
		public static int PropertyToID(string name)
		{
			int id;
			if (!property_ids_.TryGetValue(name, out id))
			{
				id = property_ids_.Count + 1;
				property_ids_.Add(name, id);
			}
			return id;
		}

		public static void SetGlobalVector(string name, Vector4 value)
		{
			SetGlobalVector(PropertyToID(name), value);
		}

		public static void SetGlobalVector(int nameID, Vector4 value)
		{
			global_vectors_[nameID] = value;
		}
	}

	/// <summary>
	/// A shader and its property values by name ("_Color" is color, "_MainTex" is mainTexture).
	/// </summary>
	public class Material : Object
	{
		private Dictionary<string, Color> colors_ = new Dictionary<string, Color>();
		private Dictionary<string, Texture> textures_ = new Dictionary<string, Texture>();

		public Shader shader { get; set; }

		/// <summary>
		/// A blank material (what Resources gives for missing art).
		/// </summary>
		public Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			colors_ = new Dictionary<string, Color>(source.colors_);
			textures_ = new Dictionary<string, Texture>(source.textures_);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get
			{
				Texture texture;
				return textures_.TryGetValue("_MainTex", out texture) ? texture : null;
			}
			set { textures_["_MainTex"] = value; }
		}

		public void SetColor(string name, Color value)
		{
			colors_[name] = value;
		}

		private Color GetColor(string name)
		{
			Color value;
			return colors_.TryGetValue(name, out value) ? value : Color.white;
		}
	}

	public class Renderer : Component
	{
		[SerializeField] private bool enabled_ = true;
		[SerializeField] private Material shared_material_;
		private Material own_material_;

		public bool enabled
		{
			get { return enabled_; }
			set { enabled_ = value; }
		}

		public Material sharedMaterial
		{
			get { return shared_material_; }
			set { shared_material_ = value; }
		}

		/// <summary>
		/// This renderer's own material: the first use copies the shared one, as the engine does.
		/// </summary>
		public Material material
		{
			get
			{
				if (shared_material_ != null && (own_material_ == null || own_material_ != shared_material_))
				{
					own_material_ = new Material(shared_material_);
					own_material_.name = shared_material_.name + " (Instance)";
					shared_material_ = own_material_;
				}
				return shared_material_;
			}
			set
			{
				shared_material_ = value;
				own_material_ = value;
			}
		}
	}

	/// <summary>
	/// A mesh's vertices and triangles (vertex indices, three a triangle).
	/// </summary>
	public sealed class Mesh : Object
	{
		private Vector3[] vertices_ = new Vector3[0];
		private int[] triangles_ = new int[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])vertices_.Clone(); }
			set { vertices_ = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return (int[])triangles_.Clone(); }
			set { triangles_ = value == null ? new int[0] : (int[])value.Clone(); }
		}
	}

	public sealed class MeshFilter : Component
	{
		[SerializeField] private Mesh shared_mesh_;

		public Mesh sharedMesh
		{
			get { return shared_mesh_; }
			set { shared_mesh_ = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		[SerializeField] private Sprite sprite_;
		[SerializeField] private Color color_ = Color.white;

		public Sprite sprite
		{
			get { return sprite_; }
			set { sprite_ = value; }
		}

		public Color color
		{
			get { return color_; }
			set { color_ = value; }
		}
	}
}
