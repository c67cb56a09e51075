/*
 * Dialog that edits the email switch and the address list; the caller seeds it and reads
 * EnableEmail and EmailAddress after OK closes it with a true result. When emailing is on, OK
 * checks every typed entry against the parsed addresses and rejoins them with "; "; when it is
 * off, the text is kept as typed.
 */
using System.Linq;
using System.Windows;

namespace GARLALIX
{
    /// <summary>
    /// Turns emailing on or off and takes the address list; with multipleAddresses false exactly
    /// one address is accepted.
    /// </summary>
    public partial class EmailAddressWnd : DialogWindowBase
    {
        private readonly bool multipleAddresses;

        public bool EnableEmail { get; private set; }
        public string EmailAddress { get; private set; }

        public EmailAddressWnd(bool enableEmail, string emailAddress, string title, string subject, bool multipleAddresses)
        {
            InitializeComponent();
            this.multipleAddresses = multipleAddresses;
            Title = title;
            txtTitle.Text = title;
            chkEnable.Content = "Email the " + subject;
            chkEnable.IsChecked = enableEmail;
            txtAddress.Text = emailAddress;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            EnableEmail = chkEnable.IsChecked == true;
            if (EnableEmail)
            {
                var addresses = TempsPage.GetMailToAddresses(txtAddress.Text ?? "");
                // Counts the non-blank entries however the user separated them; if the parser
                // accepts only one of two entries, the counts are 1 and 2 and the dialog stays
                // open with an error.
                int entries = (txtAddress.Text ?? "").Split(';', ',', ' ').Count(s => !string.IsNullOrWhiteSpace(s));
                if (addresses.Count == 0 || addresses.Count != entries)
                {
                    txtError.Text = "Enter valid email addresses.";
                    return;
                }
                if (!multipleAddresses && addresses.Count > 1)
                {
                    txtError.Text = "Enter one email address.";
                    return;
                }
                EmailAddress = string.Join("; ", addresses.Select(a => a.Address));
            }
            else
                EmailAddress = txtAddress.Text;
            DialogResult = true;
        }
    }
}
