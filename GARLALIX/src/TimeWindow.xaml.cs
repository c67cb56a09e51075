/*
 * A dialog that shows two rows of hour, minute and AM/PM combo boxes, filled by FillTime, and on
 * OK accepts the times only when the end falls later in the day than the start. The constructor's
 * arguments only preselect the boxes. The six properties are written only on success, just before
 * DialogResult closes the dialog, so callers should read them only after a true result.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GARLALIX
{
    /// <summary>
    /// Picks a start and an end time of day, each as 12-hour clock hour, minute and AM/PM.
    /// </summary>
    public partial class TimeWindow : DialogWindowBase
    {
        public byte StartHour { get; set; }
        public byte StartMin { get; set; }
        public bool StartAM { get; set; }
        public byte EndHour { get; set; }
        public byte EndMin { get; set; }
        public bool EndAM { get; set; }

        public TimeWindow(byte startHour, byte startMin, bool startAM, byte endHour, byte endMin, bool endAM)
        {
            InitializeComponent();
            FillTime(cboStartHour, cboStartMin, cboStartAM, startHour, startMin, startAM);
            FillTime(cboEndHour, cboEndMin, cboEndAM, endHour, endMin, endAM);
        }

        /// <summary>
        /// Out-of-range preselections fall back: an hour outside 1 to 12 selects 12, and a minute
        /// of 60 or more selects 0. The items are bytes, so SelectedItem matches the byte arguments
        /// by value and btnOK_Click can cast the selections straight back to byte.
        /// </summary>
        internal static void FillTime(ComboBox hour, ComboBox min, ComboBox am, byte h, byte m, bool isAm)
        {
            hour.ItemsSource = Enumerable.Range(1, 12).Select(i => (byte)i).ToList();
            min.ItemsSource = Enumerable.Range(0, 60).Select(i => (byte)i).ToList();
            min.ItemStringFormat = "00";
            am.ItemsSource = new[] { "AM", "PM" };
            hour.SelectedItem = h >= 1 && h <= 12 ? h : (byte)12;
            min.SelectedItem = m < 60 ? m : (byte)0;
            am.SelectedIndex = isAm ? 0 : 1;
        }

        /// <summary>
        /// Minutes after midnight of a 12-hour clock time.
        /// </summary>
        internal static int Minutes(byte hour, byte min, bool am)
        {
            return AutoReportHelper.GetHourIn24Clock(hour, am) * 60 + min;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            byte sh = (byte)cboStartHour.SelectedItem, sm = (byte)cboStartMin.SelectedItem, eh = (byte)cboEndHour.SelectedItem, em = (byte)cboEndMin.SelectedItem;
            bool sa = cboStartAM.SelectedIndex == 0, ea = cboEndAM.SelectedIndex == 0;
            // Equal times are rejected too; the dialog then stays open with the message, and the
            // properties keep their earlier values.
            if (Minutes(sh, sm, sa) >= Minutes(eh, em, ea))
            {
                txtError.Text = "The end time must be later than the start time.";
                return;
            }
            StartHour = sh; StartMin = sm; StartAM = sa;
            EndHour = eh; EndMin = em; EndAM = ea;
            DialogResult = true;
        }
    }
}
