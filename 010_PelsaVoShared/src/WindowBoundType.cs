/*
 * The edge or corner of a window that a resize grip drags.
 */
namespace PelsaVo.Shared
{
	public enum WindowBoundType
	{
		Left,
		Top,
		Right,
		Bottom,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}
}
