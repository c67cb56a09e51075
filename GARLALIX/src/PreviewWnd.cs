using System.Windows;
using System.Windows.Controls;

namespace GARLALIX
{
    /// <summary>
    /// Base of the report preview windows: a window whose content is the document viewer that
    /// shows the report pages. Only one preview is open at a time.
    /// </summary>
    public class PreviewWnd : Window
    {
        public DocumentViewer prnDocumentViewer
        {
            get { return Content as DocumentViewer; }
        }

        /// <summary>
        /// Keeps the pages fitted to the viewer's width as the window is resized.
        /// </summary>
        protected void PrnDocumentViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            (sender as DocumentViewer)?.FitToWidth();
        }
    }
}
