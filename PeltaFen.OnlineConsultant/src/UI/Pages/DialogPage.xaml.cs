/*
 * Code-behind for the plain conversation view, which has no reply box and offers clipboard and
 * selection commands over the transcript in dialogViewScroller. CanExecute handlers enable each
 * command based on the current selection or on whether the document has blocks, and Executed
 * handlers copy or change the selection. Ctrl+C in the transcript goes through the Copy command,
 * and FocusToDialog moves keyboard focus to the transcript.
 */
namespace PeltaFen.OnlineConsultant.UI.Pages
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;
  using System.Windows.Threading;

  using PeltaFen.OnlineConsultant.Communication.Data;
  using PeltaFen.OnlineConsultant.UI.Controls;

  using Timer = System.Windows.Threading.DispatcherTimer;

  public partial class DialogPage : DialogNotificationPage, IDialogSite
  {
    public DialogPage()
    {
      InitializeComponent();

      dialogViewScroller.DataContext = this;
    }

    public bool FocusToDialog()
    {
      // Returns false when WPF cannot give the document focus.
      return dialogViewScroller.Document.Focus();
    }

    private void Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Copy and unselect both need a non-empty selection.
      e.CanExecute = !dialogViewScroller.Selection.IsEmpty;
    }

    private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      Tools.CopyToClipboard(dialogViewScroller.Selection.Text);
    }

    private void SelectAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = dialogViewScroller.Document.Blocks.Count > 0;
    }

    private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      dialogViewScroller.Selection.Select(MessagesView.ContentStart, MessagesView.ContentEnd);
    }

    private void UnselectAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = !dialogViewScroller.Selection.IsEmpty;
    }

    private void UnselectAll_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      dialogViewScroller.Selection.Select(MessagesView.ContentEnd, MessagesView.ContentEnd);
    }

    private void dialogViewScroller_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // HasFlag also matches Ctrl held with other modifiers, and marking the key handled stops it
      // from being processed further.
      if (e.Key == Key.C && e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
      {
        Commands.Copy.Execute(null, sender as UIElement);
        e.Handled = true;
      }
    }
  }
}
