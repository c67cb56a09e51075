/*
 * The dialog starts from the values passed in and sets its public properties only when OK passes
 * its checks, so after Cancel they stay false and null. The chosen place is tested with
 * NetworkHelper: a local folder on its own, or a share with the typed user name and password.
 */
using System.IO;
using System.Windows;

namespace GARLALIX
{
    /// <summary>
    /// Where auto-reports are saved: a local folder or a network share with its user name
    /// (IconBytes3) and password (IconBytes4). The chosen place must be writable.
    /// </summary>
    public partial class AutoReportSaveWnd : DialogWindowBase
    {
        public bool SaveReport { get; private set; }
        public bool SaveToCloud { get; private set; }
        public string LocalSavePath { get; private set; }
        public string CloudSavePath { get; private set; }
        public string IconBytes3 { get; private set; }
        public string IconBytes4 { get; private set; }

        public AutoReportSaveWnd(bool saveReport, bool saveToCloud, string localSavePath, string cloudSavePath, string user, string password, string title, string subject)
        {
            InitializeComponent();
            Title = title;
            txtTitle.Text = title;
            chkSave.Content = "Save the " + subject;
            chkSave.IsChecked = saveReport;
            rbCloud.IsChecked = saveToCloud;
            rbLocal.IsChecked = !saveToCloud;
            txtLocalPath.Text = localSavePath;
            txtCloudPath.Text = cloudSavePath;
            txtUser.Text = user;
            // A null password shows as an empty box.
            txtPwd.Password = password ?? "";
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The browser opens at the current path text; cancelling it leaves the text as it was.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = txtLocalPath.Text ?? "" })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    txtLocalPath.Text = dialog.SelectedPath;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            bool save = chkSave.IsChecked == true, cloud = rbCloud.IsChecked == true;
            // With saving turned off, neither place is checked and the paths are stored as typed.
            if (save && !cloud && (string.IsNullOrWhiteSpace(txtLocalPath.Text) || NetworkHelper.IsDirectoryWritable(txtLocalPath.Text) != NetworkHelper.SUCCESS))
            {
                txtError.Text = "The folder does not exist or cannot be written to.";
                return;
            }
            if (save && cloud && (string.IsNullOrWhiteSpace(txtCloudPath.Text)
                || new NetworkHelper(txtCloudPath.Text, txtUser.Text, txtPwd.Password).IsCloudDirectoryWritable() != NetworkHelper.SUCCESS))
            {
                txtError.Text = "The network share cannot be reached or written to with this user name and password.";
                return;
            }
            SaveReport = save;
            SaveToCloud = cloud;
            // Trailing separators are removed, so C:\Reports\ is stored as C:\Reports.
            LocalSavePath = txtLocalPath.Text?.TrimEnd(Path.DirectorySeparatorChar);
            CloudSavePath = txtCloudPath.Text;
            // The typed user name and password are stored as entered, whichever place was chosen.
            IconBytes3 = txtUser.Text;
            IconBytes4 = txtPwd.Password;
            DialogResult = true;
        }
    }
}
