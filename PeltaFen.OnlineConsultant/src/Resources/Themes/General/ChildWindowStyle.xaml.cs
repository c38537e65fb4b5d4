/*
 * Handles events raised by elements in a window template. Each handler reaches the owning Window
 * through TemplatedParent. On load it wires eight edge and corner grips to WindowResizeHelper, and
 * on a mouse press it drags the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using PelsaVo.Shared;

namespace PeltaFen.OnlineConsultant.Resources.Themes.General
{
	public partial class ChildWindowStyle : ResourceDictionary
	{
		public ChildWindowStyle()
		{
			// Required to initialize variables
			InitializeComponent();
		}

		private void OnWindowLoaded(object sender, RoutedEventArgs e)
		{
            // The sender is an element inside the window's template, so TemplatedParent is the
            // Window using this style.
            var window = (Window)((FrameworkElement)sender).TemplatedParent;

            // Grips are registered only when AddWindow returns true; each named part is cast to
            // Rectangle, so a part of another type throws InvalidCastException.
            if (WindowResizeHelper.AddWindow(window))
            {
                WindowResizeHelper.AddResizer(window, WindowBoundType.Right, (Rectangle)window.Template.FindName("rightSizeGrip", window));
                WindowResizeHelper.AddResizer(window, WindowBoundType.Left, (Rectangle)window.Template.FindName("leftSizeGrip", window));
                WindowResizeHelper.AddResizer(window, WindowBoundType.Top, (Rectangle)window.Template.FindName("topSizeGrip", window));
                WindowResizeHelper.AddResizer(window, WindowBoundType.Bottom, (Rectangle)window.Template.FindName("bottomSizeGrip", window));

                WindowResizeHelper.AddResizer(window, WindowBoundType.TopLeft, (Rectangle)window.Template.FindName("topLeftSizeGrip", window));
                WindowResizeHelper.AddResizer(window, WindowBoundType.TopRight, (Rectangle)window.Template.FindName("topRightSizeGrip", window));
                WindowResizeHelper.AddResizer(window, WindowBoundType.BottomLeft, (Rectangle)window.Template.FindName("bottomLeftSizeGrip", window));
                WindowResizeHelper.AddResizer(window, WindowBoundType.BottomRight, (Rectangle)window.Template.FindName("bottomRightSizeGrip", window));
            }
        }

        /// <summary>
        /// Sets window new position.
        /// </summary>
        /// <param name="sender">Control that starts moving.</param>
        /// <param name="e">Argument that represents left mouse button state.</param>
        void MoveWindow(object sender, MouseButtonEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            // only hadling for window frame
            if (e.ClickCount == 1)
            {
                // DragMove returns only after the mouse button is released and needs the left
                // button down; the startup location becomes Manual once the drag ends.
                window.DragMove();
                window.WindowStartupLocation = WindowStartupLocation.Manual; 
            }
        }
	}
}
