/*
 * Resizing of borderless windows. A window is registered once, then any element of its template
 * becomes a grip for one edge or corner: pressing it captures the mouse, moving drags that bound,
 * releasing ends the resize. SizeChanging and SizeChanged tell listeners, with the window as the
 * sender, when a drag starts and ends.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace PelsaVo.Shared
{
	public static class WindowResizeHelper
	{
		static readonly List<Window> _windows = new List<Window>();

		public static event EventHandler SizeChanging;
		public static event EventHandler SizeChanged;

		/// <summary>
		/// Registers the window; false when it was already registered.
		/// </summary>
		public static bool AddWindow(Window window)
		{
			if (_windows.Contains(window)) return false;

			_windows.Add(window);
			window.Closed += (s, e) => _windows.Remove(window);
			return true;
		}

		/// <summary>
		/// Makes the element a grip that drags the given bound of the window.
		/// </summary>
		public static void AddResizer(Window window, WindowBoundType bound, UIElement element)
		{
			if (element == null) return;

			Point start = new Point();
			Rect startBounds = Rect.Empty;

			element.MouseLeftButtonDown += (s, e) =>
				{
					if (window.ResizeMode == ResizeMode.NoResize || window.WindowState != WindowState.Normal) return;

					// Screen positions in the window's own units (PointToScreen would give device pixels).
					start = e.GetPosition(window);
					start.Offset(window.Left, window.Top);
					startBounds = new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
					element.CaptureMouse();
					if (SizeChanging != null) SizeChanging(window, EventArgs.Empty);
					e.Handled = true;
				};
			element.MouseMove += (s, e) =>
				{
					if (!element.IsMouseCaptured) return;

					var point = e.GetPosition(window);
					point.Offset(window.Left, window.Top);
					Resize(window, bound, startBounds, point.X - start.X, point.Y - start.Y);
				};
			element.MouseLeftButtonUp += (s, e) =>
				{
					if (!element.IsMouseCaptured) return;

					element.ReleaseMouseCapture();
					if (SizeChanged != null) SizeChanged(window, EventArgs.Empty);
					e.Handled = true;
				};
		}

		static void Resize(Window window, WindowBoundType bound, Rect bounds, double dx, double dy)
		{
			double left = bounds.Left, top = bounds.Top, width = bounds.Width, height = bounds.Height;

			if ((bound & WindowBoundType.Left) != 0)
			{
				dx = Math.Min(dx, width - window.MinWidth);
				left += dx;
				width -= dx;
			}
			if ((bound & WindowBoundType.Right) != 0)
			{
				width += dx;
			}
			if ((bound & WindowBoundType.Top) != 0)
			{
				dy = Math.Min(dy, height - window.MinHeight);
				top += dy;
				height -= dy;
			}
			if ((bound & WindowBoundType.Bottom) != 0)
			{
				height += dy;
			}

			window.Left = left;
			window.Top = top;
			window.Width = Math.Max(width, window.MinWidth);
			window.Height = Math.Max(height, window.MinHeight);
		}
	}
}
