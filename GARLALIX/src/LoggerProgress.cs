using System.ComponentModel;

namespace GARLALIX
{
    /// <summary>Step text and percentage of a write to a handheld, shown in the main window's status bar.</summary>
    public class LoggerProgress : INotifyPropertyChanged
    {
        private string progressString;
        private double progressPercent;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ProgressString
        {
            get { return progressString; }
            set { progressString = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressString))); }
        }

        public double ProgressPercent
        {
            get { return progressPercent; }
            set { progressPercent = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressPercent))); }
        }
    }
}
