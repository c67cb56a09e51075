using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using BRADEVAN;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using CheckBox = System.Windows.Controls.CheckBox;

namespace GARLALIX
{
    public partial class TempTaking
    {
        /// <summary>
        /// Binds the grid to its repository list and gives it the Tag its row limit is kept under.
        /// </summary>
        private static void SetUpGrid(RadGridView grid, string tag, string repositoryPath, params Telerik.Windows.Controls.GridViewColumn[] columns)
        {
            grid.Tag = tag;
            grid.AutoGenerateColumns = false;
            grid.ShowGroupPanel = false;
            grid.SetBinding(DataControl.ItemsSourceProperty, new Binding(repositoryPath) { Source = Repository.Instance });
            foreach (Telerik.Windows.Controls.GridViewColumn column in columns)
                grid.Columns.Add(column);
            RadContextMenu menu = ContextMenuService.GetContextMenu(grid) as RadContextMenu;
            RadMenuItem delete = new RadMenuItem { Header = "Delete" };
            delete.Click += (s, e) => ((RoutedUICommand)RadGridViewCommands.Delete).Execute(null, grid);
            menu?.Items.Add(delete);
        }

        private static GridViewDataColumn DataColumn(string uniqueName, string header, string path, bool isReadOnly = false)
        {
            return new GridViewDataColumn { UniqueName = uniqueName, Header = header, DataMemberBinding = new Binding(path) { Mode = isReadOnly ? BindingMode.OneWay : BindingMode.TwoWay } };
        }

        private static Telerik.Windows.Controls.GridViewColumn Advanced(Telerik.Windows.Controls.GridViewColumn column)
        {
            column.Tag = "Advanced";
            column.IsVisible = false;
            return column;
        }

        /// <summary>
        /// A read-only text cell whose click or key press opens the list's picker dialog.
        /// </summary>
        private static Telerik.Windows.Controls.GridViewColumn DialogColumn(string uniqueName, string header, string path, MouseButtonEventHandler click, KeyEventHandler key)
        {
            FrameworkElementFactory box = new FrameworkElementFactory(typeof(TextBox));
            box.SetBinding(TextBox.TextProperty, new Binding(path) { Mode = BindingMode.OneWay });
            box.SetValue(TextBoxBase.IsReadOnlyProperty, true);
            box.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, click);
            box.AddHandler(UIElement.PreviewKeyDownEvent, key);
            return new Telerik.Windows.Controls.GridViewColumn { UniqueName = uniqueName, Header = header, CellTemplate = new DataTemplate { VisualTree = box } };
        }

        /// <summary>
        /// Binds a check box to a global setting so that its changes raise SourceUpdated.
        /// </summary>
        private static CheckBox BindSetting(CheckBox box, string content, string setting)
        {
            box.Content = content;
            box.SetBinding(ToggleButton.IsCheckedProperty, new Binding("GlobalSettings." + setting) { Source = Repository.Instance, Mode = BindingMode.TwoWay, NotifyOnSourceUpdated = true });
            return box;
        }

        private static TextBlock RowLimitLabel(TextBlock label)
        {
            label.Text = "The maximum number of rows has been reached.";
            label.Visibility = Visibility.Hidden;
            label.VerticalAlignment = VerticalAlignment.Center;
            return label;
        }
    }
}
