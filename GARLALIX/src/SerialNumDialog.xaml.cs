/*
 * Lists the paired units as checkable rows, ticking those named in the group's stored serial
 * numbers. On save, it writes the ticked numbers back into the group's copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Chooses the handheld units a program group loads on. Group is a copy of the edited group;
    /// on save its UnitSerialNums holds the chosen serial numbers joined by ", ".
    /// </summary>
    public partial class SerialNumDialog : DialogWindowBase
    {
        public class UnitRow
        {
            public string SerialNum { get; set; }
            public string Display { get; set; }
            public bool IsSelected { get; set; }
        }

        private readonly List<UnitRow> rows;

        public SerialNumDialog(ProgramGroup group)
        {
            InitializeComponent();
            Group = new ProgramGroup(group.SmallID, group.Name, group.LoadOnAllUnits, group.UnitSerialNums, group.SortOrder);
            // A null list means no units; empty pieces are dropped.
            string[] current = (group.UnitSerialNums ?? "").Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
            rows = Repository.Instance.PairedUnits.Select(u => new UnitRow { SerialNum = u.SerialNum.ToString(), Display = u.SerialNum + (string.IsNullOrEmpty(u.UnitName) ? "" : "  " + u.UnitName) }).ToList();
            // Stored numbers of units no longer paired still get a row, showing the bare number
            // and ticked, so saving keeps them unless they are unticked.
            rows.AddRange(current.Where(s => !rows.Any(r => r.SerialNum == s)).Select(s => new UnitRow { SerialNum = s, Display = s }));
            rows.ForEach(r => r.IsSelected = current.Contains(r.SerialNum));
            UnitsList.ItemsSource = rows;
            lblGroup.Text = "Units loading " + group.Name;
        }

        public ProgramGroup Group { get; private set; }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string[] selected = rows.Where(r => r.IsSelected).Select(r => r.SerialNum).ToArray();
            // Ticking 12 and 40 stores "12, 40"; ticking none stores null.
            Group.UnitSerialNums = selected.Length == 0 ? null : string.Join(", ", selected);
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
