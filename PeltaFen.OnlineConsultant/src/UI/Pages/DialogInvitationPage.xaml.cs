/*
 * Code-behind for a read-only conversation view that offers copy, select-all and unselect-all on
 * the transcript in dialogViewScroller. Each command has a CanExecute handler that checks the
 * selection or the block count, and an Executed handler that copies or changes the selection.
 * Ctrl+C in the transcript goes through the Copy command, and FocusToDialog moves keyboard focus
 * to the transcript.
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

  public partial class DialogInvitationPage : DialogNotificationPage, IDialogSite
  {
    public DialogInvitationPage()
    {
      InitializeComponent();

      // Makes the page the transcript's data context, so the transcript's bindings read this
      // page's members.
      dialogViewScroller.DataContext = this;
    }

    public bool FocusToDialog()
    {
      return dialogViewScroller.Document.Focus();
    }

    private void Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // An empty selection disables Copy.
      e.CanExecute = !dialogViewScroller.Selection.IsEmpty;
    }

    private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      Tools.CopyToClipboard(dialogViewScroller.Selection.Text);
    }

    private void SelectAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // A transcript with no blocks cannot be selected.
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
      // Setting both ends to the content end leaves an empty selection, which clears the
      // highlight.
      dialogViewScroller.Selection.Select(MessagesView.ContentEnd, MessagesView.ContentEnd);
    }

    private void dialogViewScroller_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // HasFlag also matches Ctrl held with other modifiers, so Ctrl+Shift+C copies too.
      if (e.Key == Key.C && e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
      {
        Commands.Copy.Execute(null, sender as UIElement);
        e.Handled = true;
      }
    }
  }
}
