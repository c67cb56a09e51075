/*
 * Asks the user to choose a target paper and passes the choice to TargetPaperViewModel, which also
 * serves as the window's data context.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BRADEVAN;
using Telerik.Windows.Controls;
using System.Windows.Threading;

namespace GARLALIX
{
    /// <summary>
    /// Interaction logic for TargetPaperWnd.xaml
    /// </summary>
    public partial class TargetPaperWnd : Window
    {
        #region Fields

        private TargetPaperViewModel viewModel;

        #endregion //Fields

        #region Constructors

        public TargetPaperWnd()
        {
            this.InitializeComponent();

            this.DataContext = viewModel = new TargetPaperViewModel();
        }

        #endregion  //Constructors

        #region Event Handlers

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the combo box is outlined in red, a message is shown and the
            // window stays open.
            if (cboPaperType.SelectedItem == null)
            {
                cboPaperType.BorderBrush = new SolidColorBrush(Colors.Red);
                MyMessageBox.Show("Please select a target paper from the dropdown.","Missing Paper Type",MessageBoxButton.OK,MessageBoxImage.Hand);
                return;
            }

            // The window closes only when the view model reports that the assignment succeeded;
            // otherwise it stays open for another try.
            if (viewModel.AssignTargetPaper(cboPaperType.SelectedItem))
                this.Close();
        }
        
        #endregion //Event Handlers
        
    }
}
