/*
 * Shows a given flow document in a borderless window, applying the shared info style when the
 * document is assigned and detaching it on close.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
    // ReSharper disable RedundantExtendsListEntry
    public partial class InfoBoxWindow : WithoutBorderWindow
        // ReSharper restore RedundantExtendsListEntry
    {
        public InfoBoxWindow()
        {
            InitializeComponent();
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            // Uses the setter, so the viewer releases the document once the window has closed.
            Document = null;
        }

        public FlowDocument Document
        {
            get { return flowDocumentScrollViewer.Document; }
            set
            {
                flowDocumentScrollViewer.Document = value;
                if (value != null)
                {
                    // Replaces any style the caller set; FindResource throws if the key is absent.
                    flowDocumentScrollViewer.Document.Style =
                        (Style) Application.Current.FindResource("InfoMessageStyleKey");
                }
            }
        }
    }
}
