// Stand-in for the Unity engine: UnityEngine.UI ScrollRect, InputField, Dropdown, layout groups, ContentSizeFitter, Canvas (values only).
namespace UnityEngine.UI
{
	public class ScrollRect : UnityEngine.EventSystems.UIBehaviour
	{
		[SerializeField] private float vertical_normalized_position_;

		/// <summary>
		/// The content's scrolling speed (nothing moves it here).
		/// </summary>
		public Vector2 velocity { get; set; }

		/// <summary>
		/// Vertical scroll position: 0 bottom, 1 top.
		/// </summary>
		public float verticalNormalizedPosition
		{
			get { return vertical_normalized_position_; }
			set { vertical_normalized_position_ = Mathf.Clamp01(value); }
		}
	}

	public class InputField : Selectable
	{
		[SerializeField] private string text_ = "";

		public string text
		{
			get { return text_; }
			set { text_ = value ?? ""; }
		}
	}

	public class Dropdown : Selectable
	{
	}

	public abstract class LayoutGroup : UnityEngine.EventSystems.UIBehaviour
	{
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
	}

	public class ContentSizeFitter : UnityEngine.EventSystems.UIBehaviour
	{
	}
}
