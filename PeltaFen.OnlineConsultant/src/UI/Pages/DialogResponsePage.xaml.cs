/*
 * Code-behind for a reply page that pairs a transcript with a spell-checked reply box; it
 * implements IReplySite but not IDialogSite, even though it has a FocusToDialog method.
 * ReplyMessage reads and writes the box's text, and the key handler maps Enter to Send and
 * Ctrl+Enter to a line break. Copy, select-all and unselect-all act on the selection in
 * dialogViewScroller, and Ctrl+C there goes through the Copy command.
 */
namespace PeltaFen.OnlineConsultant.UI.Pages
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;
  using System.Windows.Threading;

  using PeltaFen.OnlineConsultant.Communication.Data;
	using PeltaFen.OnlineConsultant.UI.Controls;

  using Timer = System.Windows.Threading.DispatcherTimer;
	using Trace = System.Diagnostics.Trace;

  public partial class DialogResponsePage : DialogNotificationPage, IReplySite
  {
    public DialogResponsePage()
    {
      InitializeComponent();

      dialogViewScroller.DataContext = this;
    }

    public void UnloadSpellingDictionaries()
    {
      // Sets the reply box's SpellingDictionaries to null; what that releases is up to
      // TextBoxCheckSpelling.
      replyTextBox.SpellingDictionaries = null;
    }

    public string ReplyMessage
    {
      get
      {
        return replyTextBox.Text;
      }
      set
      {
        replyTextBox.Text = value;
      }
    }

    public bool IsReplyFocused
    {
      get
      {
        return replyTextBox.IsFocused;
      }
    }

    public virtual void FocusToReply()
    {
      if (!replyTextBox.Focus())
      {
        // Keyboard.Focus is used when Focus() reports failure; subclasses can override this
        // method.
        Keyboard.Focus(replyTextBox);
      }
    }

    public bool FocusToDialog()
    {
      return dialogViewScroller.Document.Focus();
    }

    private void replyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
        {
          // Send runs only when it can execute, and a plain Enter never reaches the box as a line
          // break because it is handled below.
          if (Commands.Send.CanExecute(null, sender as UIElement))
          {
            Commands.Send.Execute(null, sender as UIElement);
          }
        }
        else if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) == true)
        {
          var textBox = e.KeyboardDevice.Target as TextBox;
          if (textBox != null)
          {
            // For example, with the caret at 5 in "Hello", the text becomes "Hello" plus a new
            // line and the caret is set after it; the break goes at the caret.
            var c = textBox.CaretIndex;
            textBox.Text = textBox.Text.Insert(c, Environment.NewLine);
            textBox.CaretIndex = c + Environment.NewLine.Length;
          }
        }

        // Every Enter press is consumed here, including combinations such as Shift+Enter that
        // match neither branch.
        e.Handled = true;
      }
    }

    private void replyTextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
			try
			{
				// Failures in the shared context-menu handler are logged as errors and do not
				// escape the event.
				AppManager.Instance.TextEditorContextMenuOpeningHandler(sender, e);
			}
			catch (Exception ex)
			{
				EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, ex);
			}
    }

    private void Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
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
      if (e.Key == Key.C && e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
      {
        Commands.Copy.Execute(null, sender as UIElement);
        e.Handled = true;
      }
    }
  }
}
