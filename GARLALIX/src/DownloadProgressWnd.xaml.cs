namespace GARLALIX
{
    /// <summary>
    /// Progress of a probe session (upload, download, firmware update, backup): the unit, the step
    /// under way and its percentage.
    /// </summary>
    public partial class DownloadProgressWnd : DialogWindowBase
    {
        public DownloadProgressWnd()
        {
            InitializeComponent();
        }

        public string Device
        {
            get { return txtDevice.Text; }
            set { txtDevice.Text = value; }
        }

        public string Status
        {
            get { return txtStatus.Text; }
            set { txtStatus.Text = value; }
        }

        public double Percent
        {
            get { return progressBar.Value; }
            set
            {
                progressBar.Value = value;
                NumberComplete.Text = ((int)value) + "%";
            }
        }
    }
}
