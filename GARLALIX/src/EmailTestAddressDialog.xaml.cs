/*
 * Prompts for one address to receive a test message; OK refuses blank text and stores the trimmed
 * entry in SendToAddress before closing with a true result.
 */
using System.Windows;

namespace GARLALIX
{
    /// <summary>
    /// Asks where the test message of the email account settings goes.
    /// </summary>
    public partial class EmailTestAddressDialog : DialogWindowBase
    {
        public string SendToAddress { get; private set; }

        public EmailTestAddressDialog()
        {
            InitializeComponent();
            // Puts the cursor in the address box so the user can type at once.
            txtAddress.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtAddress.Text))
            {
                txtError.Text = "Enter an address.";
                return;
            }
            SendToAddress = txtAddress.Text.Trim();
            DialogResult = true;
        }
    }
}
