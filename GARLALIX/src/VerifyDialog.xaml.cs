/*
 * A PIN prompt for a chosen privileged user, which preselects the logged-in user when that user is
 * in the list. OK skips the PIN check when the user's decoded PIN is -1; otherwise the typed
 * password must parse as an integer equal to it. The outcome is read from the properties after the
 * dialog closes.
 */
using System.Linq;
using System.Windows;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Asks a supervisor for his PIN before records are stamped as verified (or the stamp is
    /// cleared). Three wrong PINs end the dialog with FailedAuthorization.
    /// </summary>
    public partial class VerifyDialog : DialogWindowBase
    {
        private int failedAttempts;

        public bool ClearingVerification { get; private set; }
        public string VerifiedBy { get; private set; }
        public bool FailedAuthorization { get; private set; }

        public VerifyDialog()
        {
            InitializeComponent();
            cboUser.ItemsSource = Repository.Instance.PrivilegedUsers.ToList();
            cboUser.SelectedItem = Repository.Instance.PrivilegedUsers.FirstOrDefault(u => u == Repository.Instance.LoggedInUser);
            txtPin.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            User user = cboUser.SelectedItem as User;
            if (user == null)
            {
                txtError.Text = "Select who is verifying.";
                return;
            }
            short pin = user.GetDecodedPin();
            // Non-numeric text counts as a wrong PIN. Each miss clears the box, and the dialog
            // stays open with a message until the third miss, which sets FailedAuthorization so
            // callers can tell it apart from a plain cancel.
            if (pin != -1 && (!int.TryParse(txtPin.Password, out int entered) || entered != pin))
            {
                txtPin.Clear();
                if (++failedAttempts >= 3)
                {
                    FailedAuthorization = true;
                    DialogResult = false;
                    return;
                }
                txtError.Text = "Incorrect PIN.";
                return;
            }
            ClearingVerification = chkClear.IsChecked == true;
            VerifiedBy = user.Name;
            DialogResult = true;
        }
    }
}
