// Stand-in for the Unity engine: Camera (its values and the plain projection maths; nothing is drawn, Render clears the target).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	/// <summary>
	/// A camera looking down its local +z, perspective (fieldOfView, vertical, in degrees) or
	/// orthographic (orthographicSize, half the view height), over the whole screen.
	/// </summary>
	public class Camera : Behaviour
	{
		private static List<Camera> cameras_ = new List<Camera>();

		[SerializeField] private float field_of_view_ = 60.0f;
		[SerializeField] private bool orthographic_;
		[SerializeField] private float orthographic_size_ = 5.0f;
		[SerializeField] private float near_clip_plane_ = 0.3f;
		[SerializeField] private float far_clip_plane_ = 1000.0f;
		[SerializeField] private Color background_color_ = new Color(0.192f, 0.302f, 0.475f, 0.0f);
		[SerializeField] private CameraClearFlags clear_flags_ = CameraClearFlags.Skybox;
		[SerializeField] private RenderTexture target_texture_;

		public Camera()
		{
			cameras_.Add(this);
		}

		/// <summary>
		/// The first enabled camera on an active object tagged "MainCamera".
		/// </summary>
		public static Camera main
		{
			get
			{
				cameras_.RemoveAll(c => c == null);
				foreach (var camera in cameras_)
				{
					if (camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera")
					{
						return camera;
					}
				}
				return null;
			}
		}

		public float fieldOfView
		{
			get { return field_of_view_; }
			set { field_of_view_ = value; }
		}

		public bool orthographic
		{
			get { return orthographic_; }
			set { orthographic_ = value; }
		}

		public float orthographicSize
		{
			get { return orthographic_size_; }
			set { orthographic_size_ = value; }
		}

		public float nearClipPlane
		{
			get { return near_clip_plane_; }
			set { near_clip_plane_ = value; }
		}

		public Color backgroundColor
		{
			get { return background_color_; }
			set { background_color_ = value; }
		}

		public CameraClearFlags clearFlags
		{
			get { return clear_flags_; }
			set { clear_flags_ = value; }
		}

		public RenderTexture targetTexture
		{
			get { return target_texture_; }
			set { target_texture_ = value; }
		}

		private float PixelWidth
		{
			get { return target_texture_ != null ? target_texture_.width : Screen.width; }
		}

		private float PixelHeight
		{
			get { return target_texture_ != null ? target_texture_.height : Screen.height; }
		}

		/// <summary>
		/// Half the view's height and width at distance 1 (perspective) or in world units
		/// (orthographic).
		/// </summary>
		private Vector2 HalfExtent()
		{
			float half_h = orthographic_ ? orthographic_size_ : Mathf.Tan(field_of_view_ * 0.5f * Mathf.Deg2Rad);
			float aspect = PixelHeight > 0.0f ? PixelWidth / PixelHeight : 1.0f;
			return new Vector2(half_h * aspect, half_h);
		}

		/// <summary>
		/// Screen pixels (0,0 bottom left) of a world point; z is its distance in front of the camera.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtent();
			float scale = orthographic_ ? 1.0f : local.z;
			float nx = local.x / (half.x * scale);
			float ny = local.y / (half.y * scale);
			return new Vector3((nx * 0.5f + 0.5f) * PixelWidth, (ny * 0.5f + 0.5f) * PixelHeight, local.z);
		}

		/// <summary>
		/// The ray from the near plane through a screen point (pixels, 0,0 bottom left).
		/// </summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector2 half = HalfExtent();
			float nx = PixelWidth > 0.0f ? position.x / PixelWidth * 2.0f - 1.0f : 0.0f;
			float ny = PixelHeight > 0.0f ? position.y / PixelHeight * 2.0f - 1.0f : 0.0f;
			Quaternion rotation = transform.rotation;
			if (orthographic_)
			{
				Vector3 origin = transform.position + rotation * new Vector3(nx * half.x, ny * half.y, near_clip_plane_);
				return new Ray(origin, rotation * Vector3.forward);
			}
			Vector3 local = new Vector3(nx * half.x, ny * half.y, 1.0f);
			return new Ray(transform.position + rotation * (local * near_clip_plane_), rotation * local);
		}

		/// <summary>
		/// Nothing is drawn: a solid-colour camera fills its target texture with its background
		/// colour.
		/// </summary>
		public void Render()
		{
			if (target_texture_ != null && clear_flags_ == CameraClearFlags.SolidColor)
			{
				target_texture_.Fill(background_color_);
			}
		}
	}
}
