using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;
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
        /// A cell whose combo box picks an entry of a repository list by name and sets the row's
        /// value to that entry's SmallID.
        /// </summary>
        private static Telerik.Windows.Controls.GridViewColumn ComboColumn(string uniqueName, string header, string path, string listPath, EventHandler<DataTransferEventArgs> edited)
        {
            FrameworkElementFactory box = new FrameworkElementFactory(typeof(ComboBox));
            box.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(listPath) { Source = Repository.Instance });
            box.SetValue(ItemsControl.DisplayMemberPathProperty, "Name");
            box.SetValue(Selector.SelectedValuePathProperty, "SmallID");
            box.SetBinding(Selector.SelectedValueProperty, new Binding(path) { Mode = BindingMode.TwoWay, NotifyOnSourceUpdated = true });
            box.AddHandler(Binding.SourceUpdatedEvent, edited);
            return new Telerik.Windows.Controls.GridViewColumn { UniqueName = uniqueName, Header = header, CellTemplate = new DataTemplate { VisualTree = box } };
        }

        /// <summary>
        /// A cell of text boxes edited in place, one per path, each held by the behaviour T to
        /// what the unit's screen shows.
        /// </summary>
        private static Telerik.Windows.Controls.GridViewColumn TextColumn<T>(string uniqueName, string header, EventHandler<DataTransferEventArgs> edited, params string[] paths) where T : Behavior<TextBox>, new()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);
            foreach (string path in paths)
            {
                FrameworkElementFactory box = new FrameworkElementFactory(typeof(TextBox));
                box.SetBinding(TextBox.TextProperty, new Binding(path) { Mode = BindingMode.TwoWay, NotifyOnSourceUpdated = true });
                box.SetValue(FrameworkElement.MinWidthProperty, 30.0);
                // A template builds its text boxes when the cell shows, so the behaviour is
                // attached then, once per box.
                box.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler((s, e) =>
                {
                    if (!Interaction.GetBehaviors((TextBox)s).OfType<T>().Any())
                        Interaction.GetBehaviors((TextBox)s).Add(new T());
                }));
                box.AddHandler(Binding.SourceUpdatedEvent, edited);
                panel.AppendChild(box);
            }
            return new Telerik.Windows.Controls.GridViewColumn { UniqueName = uniqueName, Header = header, CellTemplate = new DataTemplate { VisualTree = panel } };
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
