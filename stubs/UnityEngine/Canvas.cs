// Stand-in for the Unity engine: Canvas, the root of a UI tree (nothing drawn).
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
	}
}
