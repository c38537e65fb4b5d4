/*
 * Code-behind for a conversation page that has both a transcript and a spell-checked reply box.
 * ReplyMessage exposes the reply box's Text, and the box's key handler turns Enter into the Send
 * command and Ctrl+Enter into a line break. The transcript side matches the read-only pages:
 * command handlers copy, select or clear the selection in dialogViewScroller, and Ctrl+C there
 * goes through the Copy command.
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

  public partial class DialogInvitationResponsePage : DialogNotificationPage, IReplySite, IDialogSite
  {
    public DialogInvitationResponsePage()
    {
      InitializeComponent();

      // Bindings inside the transcript resolve against this page.
      dialogViewScroller.DataContext = this;
    }

    public void UnloadSpellingDictionaries()
    {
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
      // When Focus() returns false, Keyboard.Focus is called directly on the box instead.
      if (!replyTextBox.Focus())
      {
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
        // Plain Enter sends only if Send can execute, and in either case the key is swallowed
        // below, so no line break is typed.
        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
        {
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
            // The new line goes in at the caret, and the caret is then set just past it.
            var c = textBox.CaretIndex;
            textBox.Text = textBox.Text.Insert(c, Environment.NewLine);
            textBox.CaretIndex = c + Environment.NewLine.Length;
          }
        }

        // Enter with other modifiers, such as Shift, matches neither branch but is still marked
        // handled, so it does nothing.
        e.Handled = true;
      }
    }

    private void replyTextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
			try
			{
				// Exceptions from the shared menu handler are traced as errors and do not
				// propagate out of the event.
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
