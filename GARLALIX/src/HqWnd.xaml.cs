/*
 * Window for the HQ link: each button calls the HQ manager service, then writes what came back
 * into the shared configuration, saves it and refreshes the group text. Enabling a store keeps its
 * group ID, title and settings file; an admin login keeps the admin group ID, the email and the
 * store groups, which fill the deploy list. Deploy and Check hand the work to other helpers.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// The HQ jobs: a store joins its group, an HQ administrator logs in to the account's store
    /// groups and deploys the current settings to one of them, and a store checks for new settings.
    /// </summary>
    public partial class HqWnd : Window
    {
        public HqWnd()
        {
            InitializeComponent();
            ShowGroup();
        }

        private void ShowGroup()
        {
            Configuration config = Repository.Instance.Configuration;
            // Admin takes precedence over store mode; the admin line shows the email saved in
            // IconBytes1 at login.
            txtGroup.Text = config.IsHqAdmin ? "HQ administrator: " + config.IconBytes1 : config.IsHqMode ? "Store group: " + config.GroupName : "Not enabled for HQ";
            lstGroups.ItemsSource = config.IsHqAdmin ? Repository.Instance.StoreGroups : null;
        }

        private async void btnEnableStore_Click(object sender, RoutedEventArgs e)
        {
            StoreResp resp = await HQManagerHelper.EnableHQMStore(txtAppKey.Text.Trim(), txtStoreNum.Text.Trim());
            // Only the first group of the reply is used; a reply without one changes nothing, but
            // its message is still shown.
            StoreGrp grp = resp?.storeGroup?.FirstOrDefault();
            if (grp != null)
            {
                Configuration config = Repository.Instance.Configuration;
                config.GroupId = grp.storeGroupID;
                config.GroupName = grp.title;
                config.SettingsUrl = grp.settingFile;
                Repository.Instance.TTDatabase.SaveConfiguration(config);
                App.Logger.Trace($"{App.CurrentVersionNum} – Store {grp.storeNumber} enabled for HQ group {grp.title}");
                ShowGroup();
            }
            if (resp != null)
            {
                // Falls back to the status text when the reply has no message; a null reply shows
                // nothing.
                MyMessageBox.Show(resp.message ?? resp.status, "Prep n Temp® – HQ", MessageBoxButton.OK);
            }
        }

        private async void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            if (Repository.Instance.Configuration.IsHqMode)
            {
                await MainWindow.CheckHqSettings(true);
            }
        }

        private async void btnAdminLogin_Click(object sender, RoutedEventArgs e)
        {
            // A null result leaves the configuration and the list untouched.
            var groups = await HQManagerHelper.GetAdminGroups(txtEmail.Text.Trim(), txtPwd.Password, true);
            if (groups != null)
            {
                Configuration config = Repository.Instance.Configuration;
                config.GroupId = Configuration.HQ_ADMIN_GROUPID;
                config.IconBytes1 = txtEmail.Text.Trim();
                Repository.Instance.TTDatabase.SaveConfiguration(config);
                Repository.Instance.TTDatabase.SaveStoreGroups(groups);
                // Replacing the repository's collection before ShowGroup lets the deploy list bind
                // to the new groups.
                Repository.Instance.StoreGroups = new ObservableCollection<StoreGroup>(groups);
                ShowGroup();
            }
        }

        private async void btnDeploy_Click(object sender, RoutedEventArgs e)
        {
            if (lstGroups.SelectedItem is StoreGroup grp)
            {
                await new SetupExportManager(false).DeploySettings(grp);
            }
            else
            {
                MyMessageBox.Show("Please select a store group first.", "Deploy Settings", MessageBoxButton.OK);
            }
        }
    }
}
