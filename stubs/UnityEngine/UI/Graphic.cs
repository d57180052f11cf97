// Stand-in for the Unity engine: UnityEngine.UI Graphic, MaskableGraphic, Image, Text (values only, nothing drawn).
namespace UnityEngine.UI
{
	/// <summary>
	/// Something drawn on a canvas: holds its colour and material.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UnityEngine.EventSystems.UIBehaviour
	{
		[SerializeField] private Color color_ = Color.white;
		[SerializeField] private Material material_;

		public virtual Color color
		{
			get { return color_; }
			set { color_ = value; }
		}

		public virtual Material material
		{
			get { return material_; }
			set { material_ = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple,
			Sliced,
			Tiled,
			Filled
		}

		[SerializeField] private Sprite sprite_;
		[SerializeField] private Type type_ = Type.Simple;
		[SerializeField] private float fill_amount_ = 1.0f;

		public Sprite sprite
		{
			get { return sprite_; }
			set { sprite_ = value; }
		}

		public Type type
		{
			get { return type_; }
			set { type_ = value; }
		}

		/// <summary>
		/// Filled part of a Filled image, kept in 0..1 as the engine does.
		/// </summary>
		public float fillAmount
		{
			get { return fill_amount_; }
			set { fill_amount_ = Mathf.Clamp01(value); }
		}
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] private string text_ = "";

		public virtual string text
		{
			get { return text_; }
			set { text_ = value ?? ""; }
		}
	}
}
