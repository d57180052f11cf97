/// <summary>
/// The editor tooltip under the global namespace, as the state machine base classes name it
/// ([global::Tooltip], [global::TooltipAttribute]); it is the engine's tooltip.
/// </summary>
public class TooltipAttribute : UnityEngine.TooltipAttribute
{
	public TooltipAttribute(string tooltip) : base(tooltip)
	{
	}
}
