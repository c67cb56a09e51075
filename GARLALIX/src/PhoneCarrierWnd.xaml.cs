/*
 * Shows the SMS settings in a dialog whose grid is bound to copies of the caller's recipients. OK
 * drops rows with both fields blank and reads the checkbox. It closes only when no remaining
 * recipient has a null SmsAddress and, if texting is enabled, at least one recipient remains.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Edits the text-message recipients (phone number and the carrier's email-to-SMS gateway)
    /// on a copy, which becomes Recipients on OK.
    /// </summary>
    public partial class PhoneCarrierWnd : DialogWindowBase
    {
        public bool EnableSms { get; private set; }
        public ObservableCollection<SmsRecipient> Recipients { get; private set; }

        public PhoneCarrierWnd(bool enableSms, ObservableCollection<SmsRecipient> recipients, string title)
        {
            InitializeComponent();
            Title = title;
            txtTitle.Text = title;
            chkEnable.IsChecked = enableSms;
            // Each entry is copied field by field, so grid edits never reach the caller's objects;
            // a null list starts the grid empty.
            Recipients = new ObservableCollection<SmsRecipient>((recipients ?? new ObservableCollection<SmsRecipient>())
                .Select(r => new SmsRecipient { PhoneNumber = r.PhoneNumber, Gateway = r.Gateway }));
            gridRecipients.ItemsSource = Recipients;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Edits still open in the grid are committed first, so a value still being typed
            // counts in the checks below.
            gridRecipients.CommitEdit();
            gridRecipients.CommitEdit();
            foreach (var empty in Recipients.Where(r => string.IsNullOrWhiteSpace(r.PhoneNumber) && string.IsNullOrWhiteSpace(r.Gateway)).ToList())
                Recipients.Remove(empty);
            EnableSms = chkEnable.IsChecked == true;
            if (Recipients.Any(r => r.SmsAddress == null) || (EnableSms && Recipients.Count == 0))
            {
                txtError.Text = "Each recipient needs a phone number and a carrier gateway.";
                return;
            }
            DialogResult = true;
        }
    }
}
