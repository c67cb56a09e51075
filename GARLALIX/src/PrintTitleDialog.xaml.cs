/*
 * Modal dialog for editing the preview subtitle: it is prefilled from the owning PrintPreviewWnd,
 * and on Accept it stores the text in Subtitle and sets DialogResult to true, which the preview
 * window checks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GARLALIX
{
    /// <summary>
    /// Interaction logic for PrintTitleDialog.xaml
    /// </summary>
    public partial class PrintTitleDialog : DialogWindowBase
    {
        public PrintTitleDialog(Window owner)
        {
            InitializeComponent();
            // Above scale 1.0 the window size grows by the same factor so the scaled content fits.
            if (BRADEVAN.Repository.Instance.GlobalSettings.AppScale > 1.0f)
            {
                ScaleTransform st = new ScaleTransform(BRADEVAN.Repository.Instance.GlobalSettings.AppScale, BRADEVAN.Repository.Instance.GlobalSettings.AppScale, 0.5, 0.5);
                parentGrid.LayoutTransform = st;
                Height *= BRADEVAN.Repository.Instance.GlobalSettings.AppScale;
                Width *= BRADEVAN.Repository.Instance.GlobalSettings.AppScale;
            }
            // The owner must be a PrintPreviewWnd; any other owner makes this line throw.
            txtSubtitle.Text = (owner as PrintPreviewWnd).subtitle;
            txtSubtitle.Focus();
        }

        public string Subtitle
        {
            get;
            set;
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Only empties the text box; Subtitle is set only on Accept.
            txtSubtitle.Text = "";
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true closes the dialog and makes ShowDialog return true.
            Subtitle = txtSubtitle.Text;
            DialogResult = true;
        }
    }
}
