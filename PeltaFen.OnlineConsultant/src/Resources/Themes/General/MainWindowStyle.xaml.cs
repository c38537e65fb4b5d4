/*
 * Event handlers for the borderless main-window template, each finding its window through the
 * TemplatedParent of the element that raised the event, so they only work on elements inside that
 * ControlTemplate. When the template's root grid loads, the window is registered with
 * WindowResizeHelper and the eight transparent edge and corner rectangles become resize grips. The
 * title strip drags the window, while its left area and label toggle operator status and open the
 * personal account page.
 */
using System.Windows;
using System.Windows.Input;
using PeltaFen.OnlineConsultant.UI.Windows;
using PelsaVo.Shared;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Resources.Themes.General
// ReSharper restore CheckNamespace
{
	/// <summary>
	/// Логика взаимодействия для MainWindowStyle.xaml
	/// </summary>
	public partial class MainWindowStyle : ResourceDictionary
	{
		public MainWindowStyle()
		{
            InitializeComponent();
		}

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The sender is the template's root grid, and its TemplatedParent is the window the
            // style is applied to.
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            if(WindowResizeHelper.AddWindow(window))
            {
                // Each grip name must match an x:Name in the template, because FindName returns
                // null for a name it cannot find.
                WindowResizeHelper.AddResizer(window, WindowBoundType.Right, (UIElement)window.Template.FindName("rightSizeGrip", window));
                WindowResizeHelper.AddResizer(window, WindowBoundType.Left, (UIElement)window.Template.FindName("leftSizeGrip", window));
                WindowResizeHelper.AddResizer(window, WindowBoundType.Top, (UIElement)window.Template.FindName("topSizeGrip", window));
                WindowResizeHelper.AddResizer(window, WindowBoundType.Bottom, (UIElement)window.Template.FindName("bottomSizeGrip", window));
                WindowResizeHelper.AddResizer(window, WindowBoundType.TopLeft, (UIElement)window.Template.FindName("topLeftSizeGrip", window));
                WindowResizeHelper.AddResizer(window, WindowBoundType.TopRight, (UIElement)window.Template.FindName("topRightSizeGrip", window));
                WindowResizeHelper.AddResizer(window, WindowBoundType.BottomLeft, (UIElement)window.Template.FindName("bottomLeftSizeGrip", window));
                WindowResizeHelper.AddResizer(window, WindowBoundType.BottomRight, (UIElement)window.Template.FindName("bottomRightSizeGrip", window));
            }
        }

        private void MoveWindow(object sender, MouseButtonEventArgs e)
        {
            Window window = (Window) ((FrameworkElement) sender).TemplatedParent;
            // Only a single click starts a drag. DragMove returns once the button is released.
            if (e.ClickCount == 1)
            {
                window.DragMove();
                window.WindowStartupLocation = WindowStartupLocation.Manual;
            }
        }

        private void OpenLink(object sender, MouseButtonEventArgs e)
        {
            try
            {
                AppManager.Instance.OpenPersonalCabinet();
            }
            catch (System.Exception ex)
            {
                // Failures are only traced, so a broken link never reaches the UI.
                EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, ex);
            }
            // Marking the click handled keeps it from bubbling to the title strip's MoveWindow
            // handler.
            e.Handled = true;
        }

        private void ToggleOperatorState(object sender, MouseButtonEventArgs e)
        {
            // This cast requires the style to be applied to a MainWindow, and any other window
            // type throws here.
            MainWindow window = (MainWindow)((FrameworkElement)sender).TemplatedParent;
            window.ToggleOperatorStatus();
            e.Handled = true;
        }

        private void OpenConfig(object sender, RoutedEventArgs e)
        {
            MainWindow window = (MainWindow)((FrameworkElement)sender).TemplatedParent;
            window.OpenConfig();
        }
	}
}
