/*
 * The edge or corner of a window that a resize grip drags; a corner is its two edges.
 */
namespace PelsaVo.Shared
{
	[System.Flags]
	public enum WindowBoundType
	{
		Left = 1,
		Top = 2,
		Right = 4,
		Bottom = 8,
		TopLeft = Top | Left,
		TopRight = Top | Right,
		BottomLeft = Bottom | Left,
		BottomRight = Bottom | Right
	}
}
