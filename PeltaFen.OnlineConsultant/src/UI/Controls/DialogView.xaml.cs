using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using PeltaFen.OnlineConsultant.Data;
using PeltaFen.OnlineConsultant.Resources.Themes.General;

namespace PeltaFen.OnlineConsultant.UI.Controls
{
	// ReSharper disable once RedundantNameQualifier
	public partial class DialogView :
		global::System.Windows.Controls.UserControl
	{

		private Storyboard _showingMessageAnimationStoryboard;
		DialogViewBuilder _ViewBuilder;
		int _updateCount = 0;
		double _verticalExtent;
		int _viewpontFixationCount;


		public DialogView()
		{
			InitializeComponent();
		}


		protected override void OnInitialized(EventArgs e) {
			UseAnimationForShowingMessage = true;
			_showingMessageAnimationStoryboard = (Storyboard)TryFindResource("showMessageStoryboard");
			Storyboard.SetTargetName(_showingMessageAnimationStoryboard, messageTextBox.Name);
			InitDialogViewBuilder();
			base.OnInitialized(e);
		}

		void InitDialogViewBuilder() {
			_ViewBuilder =
				new MultiTableDialogViewBuilder(DialogDataViewFactory.Instance)
				{
					View = Document,
					EqualityComparer = EntityComparers.IdComparer,
				};
		}


		/// <summary>
		/// Starts transactional updating of the dialog view.
		/// Should be called before updating ViewBuilder.Items
		/// and balanced with <see cref="EndUpdateView()"/>
		/// </summary>
		public void BeginUpdateView()
		{
			// Nested calls only count; the proxy is shown on the first Begin and hidden on the
			// matching last End.
			if(_updateCount++ == 0) {
				ShowProxyElement(true);
			}
		}


		/// <summary>
		/// While updating, the proxy scroller is shown in place of the real one and the optional
		/// message animation runs.
		/// </summary>
		void ShowProxyElement(bool show)
		{
			if(show) {
				dialogViewScrollerProxy.Visibility = Visibility.Visible;
				dialogViewScroller.Visibility = Visibility.Collapsed;
				if(UseAnimationForShowingMessage) {
					_showingMessageAnimationStoryboard.Begin(this);
				}
			} else {
				dialogViewScroller.Visibility = Visibility.Visible;
				dialogViewScrollerProxy.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Ends transactional updating of the dialog view.
		/// Should be called after updating ViewBuilder.Items
		/// and balanced with <see cref="BeginUpdateView()"/>
		/// </summary>
		public void EndUpdateView()
		{
			// An unmatched End is ignored, so the counter never goes below zero.
			if(_updateCount == 0) {
				return;
			}
			if(--_updateCount == 0) {
				ShowProxyElement(false);
			}
		}


		/// <summary>
		/// Set dialog messages collection view
		/// </summary>
		/// <param name="dialogMessagesCollection"></param>
		public void UpdateView(ICollectionView dialogMessagesCollection) {
			// The builder is created in OnInitialized; calling this earlier throws.
			if(_ViewBuilder == null) {
				throw new InvalidOperationException();
			}
			_ViewBuilder.Items = dialogMessagesCollection;
		}


		protected override void OnGotFocus(RoutedEventArgs e)
		{
			Document.Focus();
			base.OnGotFocus(e);
		}


		/// <summary>
		/// Scrolls the dialog view to the end
		/// </summary>
		public void ScrollToEnd() {
			dialogViewScroller.ScrollViewer.ScrollToEnd();
		}

		
		/// <summary>
		/// Records the current extent height; later growth of the content is added back to the
		/// offset so the visible messages stay in place. Calls nest through a counter, and the
		/// handler is attached only on the first one.
		/// </summary>
		public void FixViewpoint()
		{
			ScrollViewer scrollViewer = dialogViewScroller.ScrollViewer;
			if(!ViewpointFixed) {
				Subscribe(scrollViewer);
			}
			_verticalExtent = scrollViewer.ExtentHeight;
			_viewpontFixationCount++;
		}


		void Subscribe(ScrollViewer scrollViewer)
		{
			dialogViewScroller.ScrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
		}


		public void UnfixViewpoint()
		{
			if(_viewpontFixationCount > 0) {
				_viewpontFixationCount--;
			}
			// The handler is detached only once the counter reaches zero; extra calls stay at
			// zero.
			if(!ViewpointFixed) {
				Unsubscribe(dialogViewScroller.ScrollViewer);
			}
		}


		void Unsubscribe(ScrollViewer scrollViewer)
		{
			dialogViewScroller.ScrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
		}


		/// <summary>
		/// Clears the counter and detaches the ScrollChanged handler.
		/// </summary>
		public void ResetViewpointFixation()
		{
			Unsubscribe(dialogViewScroller.ScrollViewer);
			_viewpontFixationCount = 0;
		}


		private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			if(!ViewpointFixed) {
				return;
			}
			
			ScrollViewer scrollViewer = dialogViewScroller.ScrollViewer;
			double newVerticalExtent = scrollViewer.ExtentHeight;
			double verticalExtentDelta = newVerticalExtent - _verticalExtent;
			// Example: extent 1000 grows to 1200 while the offset is 300; the view moves to 500.
			bool requestCorrection = verticalExtentDelta > 0;//Try only to restore old viewpoint if there is more document content in the end
			if(requestCorrection) {
				// Detached around the scroll so the handler is not entered again by the
				// ScrollChanged this scroll raises.
				Unsubscribe(scrollViewer);
				scrollViewer.ScrollToVerticalOffset(scrollViewer.ContentVerticalOffset + verticalExtentDelta);
				// The stored extent follows the content, so a later change is measured from here.
				_verticalExtent = newVerticalExtent;
				Subscribe(scrollViewer);
				if(AutoResetViewpointFixation) {
					ResetViewpointFixation();
				}
			}
		}


		public bool ViewpointFixed {
			get {
				return _viewpontFixationCount > 0;
			}
		}

		public bool AutoResetViewpointFixation { get; set; }


		public TextSelection Selection {
			get {
				return dialogViewScroller.Selection;
			}
		}


		public FlowDocument Document {
			get {
				return dialogView;
			}
		}

		public bool UseAnimationForShowingMessage { get; set; }


		public DialogViewBuilder ViewBuilder {
			get {
				return _ViewBuilder;
			}
			// Null is rejected, and the new builder is pointed at this control's document.
			set {
				if(value == null) {
					throw new ArgumentNullException();
				}
				_ViewBuilder = value;
				_ViewBuilder.View = Document;
			}
		}
	}


	/// <summary>
	/// Extended wrapper to <see cref="System.Windows.Controls.FlowDocumentScrollViewer"/>.
	/// Provides a way to get access to <see cref="System.Windows.Controls.ScrollViewer"/>
	/// that belongs to the current scroller.
	/// </summary>
	public class FlowDocumentScrollViewer :
		System.Windows.Controls.FlowDocumentScrollViewer
	{
		private ScrollViewer scrollViewer;
		public ScrollViewer ScrollViewer
		{
			get
			{
				// Walks down the first child at each level until a ScrollViewer is found; this
				// returns null if the template is not applied yet, and the result is cached only
				// once one is found.
				if(scrollViewer == null)
				{
					DependencyObject rootVisual = this;
					do
					{
						if(System.Windows.Media.VisualTreeHelper.GetChildrenCount(rootVisual) > 0)
							rootVisual = System.Windows.Media.VisualTreeHelper.GetChild(rootVisual as Visual, 0);
						else return null;
					}
					while(! (rootVisual is ScrollViewer));
					scrollViewer = rootVisual as ScrollViewer;
					// Copies the CanContentScroll setting from this control onto the inner
					// ScrollViewer.
					scrollViewer.CanContentScroll = ScrollViewer.GetCanContentScroll(this);
				}
				return scrollViewer;
			}
		}
	}
}
