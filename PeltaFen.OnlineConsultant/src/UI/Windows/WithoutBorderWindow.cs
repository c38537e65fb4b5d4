/*
 * Base of the program's borderless windows. It takes the ChildWindowStyle template unless the
 * window sets another style, runs the caption buttons of the templates (the system minimize and
 * close commands), restores the window's saved layout once it is initialized and stores it when it
 * closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
    public class WithoutBorderWindow : Window
    {
        public WithoutBorderWindow()
        {
            SetResourceReference(StyleProperty, "ChildWindowStyle");

            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, (s, e) => ChangeState(WindowState.Minimized)));
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, (s, e) => Close()));
        }

        /// <summary>
        /// Applies the layout saved in the settings; called once the window is initialized.
        /// </summary>
        public virtual void RestoreInterface()
        {
        }

        /// <summary>
        /// Writes the layout into the settings; called when the window closes.
        /// </summary>
        public virtual void StoreInterface()
        {
        }

        /// <summary>
        /// Runs before a caption button changes the window state.
        /// </summary>
        protected virtual void OnStateChanging(WindowState newState)
        {
        }

        void ChangeState(WindowState state)
        {
            OnStateChanging(state);
            WindowState = state;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            RestoreInterface();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel)
            {
                StoreInterface();
            }
        }
    }
}
