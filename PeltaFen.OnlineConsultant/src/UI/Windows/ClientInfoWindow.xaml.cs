/*
 * Shows a visitor's details: an editable name and read-only contact fields. The name box's binding
 * is explicit (UpdateSourceTrigger=Explicit), so edits reach the bound Name only when Enter is
 * pressed; NameChanged is raised after that.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evrolor.OnlineConsultant.Common;
using PeltaFen.OnlineConsultant.UI.Controls;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
    public partial class ClientInfoWindow
    {
        public ClientInfoWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads and writes the box text directly, so the getter can return edits not yet committed
        /// with Enter.
        /// </summary>
        public string ClientName
        {
            get { return nameTextBox.Text; }
            set { nameTextBox.Text = value; }
        }

        #region NameChanged Event
        public event EventHandler NameChanged;

        protected void RaiseNameChangedEvent()
        {
            if (NameChanged != null)
            {
                // A subscriber's exception is traced rather than thrown back into the key handler.
                try
                {
                    NameChanged(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, ex);
                }
            }
        }

        #endregion


        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var b = nameTextBox.GetBindingExpression(TextBox.TextProperty);
                // Without a binding nothing is committed and no NameChanged is raised.
                if (b != null)
                {
                    b.UpdateSource();
                    RaiseNameChangedEvent();
                }                
            }
        }

        private void nameTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting everything lets typing replace the whole name.
            nameTextBox.SelectAll();
        }

        private void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The first click of a double click has already opened the link, so later clicks are
            // ignored.
            if (e.ClickCount > 1)
                return;

            FrameworkElement control = (FrameworkElement)sender;
            try
            {
                // Tag holds the bound contact value; a null Tag throws here and is traced with the
                // Tag recorded.
                Tools.OpenLink(control.Tag.ToString());
            }
            catch (Exception ex)
            {
                if (control != null)
                {
                    ex.Data["Control.Tag"] = SafeConverterObjectToString.ToString(control.Tag);
                }
                EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, ex);
            }
        }
    }
}
