/*
 * Login window code-behind that follows its view model: it closes when a user is selected while
 * the model is closing the form, and focuses the PIN box when a PIN is asked for.
 */
using System.ComponentModel;
using System.Windows;

namespace GARLALIX
{
    public partial class Login2 : Window
    {
        public Login2()
        {
            InitializeComponent();
            ((Login2ViewModel)DataContext).PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Login2ViewModel viewModel = (Login2ViewModel)sender;
            if (e.PropertyName == nameof(Login2ViewModel.SelectedUser) && viewModel.ClosingForm && IsVisible)
            {
                // Unsubscribes first so later changes to the model cannot call Close again.
                viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                Close();
            }
            else if (e.PropertyName == nameof(Login2ViewModel.ShowPinRequest) && viewModel.ShowPinRequest)
            {
                pinBox.Focus();
            }
        }
    }
}
