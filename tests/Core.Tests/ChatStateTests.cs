/*
 * The operator's chat state of a dialog as ChatStateManager steps it (MainWindow and the worker
 * drive it through the same calls): a closed dialog (Undefined) comes back Active, and Composing
 * becomes Paused after the paused timeout, then Paused becomes Inactive after the inactive timeout.
 */
using System;
using System.Threading;
using PeltaFen.OnlineConsultant;
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Data;
using Xunit;

namespace Core.Tests
{
    public class ChatStateTests
    {
        static ChatStateTests()
        {
            WpfTypes.Install();
        }

        [Fact]
        public void UndefinedStepsToActiveAndComposingPausesAfterTheTimeout()
        {
            // The manager steps through the context it was created on, the UI thread's in the program.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var manager = new ChatStateManager();
            SynchronizationContext.SetSynchronizationContext(previous);
            using (manager)
            {
                var dialog = new DialogData("dialog-1", new ContactData("visitor@consultant.example"));
                Assert.Equal(ChatStateType.Undefined, dialog.ChatState);
                manager.AddDialog(dialog);

                manager.UpdateState(dialog, ChatStateType.Active);
                Assert.Equal(ChatStateType.Active, dialog.ChatState);

                manager.StatePausedTimeout = TimeSpan.FromMilliseconds(300);
                manager.UpdateState(dialog, ChatStateType.Composing);
                Assert.Equal(ChatStateType.Composing, dialog.ChatState);
                Assert.True(SpinWait.SpinUntil(() => dialog.ChatState == ChatStateType.Paused, TimeSpan.FromSeconds(5)),
                    "still " + dialog.ChatState);

                manager.StateInactiveTimeout = TimeSpan.FromMilliseconds(300);
                Assert.True(SpinWait.SpinUntil(() => dialog.ChatState == ChatStateType.Inactive, TimeSpan.FromSeconds(5)),
                    "still " + dialog.ChatState);
            }
        }
    }
}
