// Stands in for Telerik UI for WPF (RadGridView, its columns, rows, cells and export). It draws a header row and a row of
// cells per shown item (templates in Themes/Generic.xaml), with a row of the group's key before each group while grouped;
// selects a clicked row, edits a cell on double-click or F2 and commits on Enter or on leaving the row. A click on a
// header sorts by its column (ascending, descending, none), a header dropped on another moves its column there, the
// header's right edge sizes the column, and a filterable column's filter button opens a popup of distinct values and
// an operator and value, with Filter and Clear.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Expression = System.Linq.Expressions.Expression;
using LambdaExpression = System.Linq.Expressions.LambdaExpression;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Each column is tied to its grid through the column collection, which sets the column's
    /// DataControl when the column is added or replaced and clears it when the column is removed. A
    /// column change, an item change or a new template calls Draw. Draw queues a single DrawRows at
    /// DataBind priority, so several changes made in a row produce one rebuild of the header and
    /// the row cells. Rows are cached per item in a dictionary that is emptied when ItemsSource
    /// changes. Bound columns read and write item values through a throwaway dependency object that
    /// carries a copy of the column's binding. Each column's filter descriptor is added to
    /// FilterDescriptors while it is active and removed once it is not.
    /// </summary>
    public enum ExportFormat
    {
        Excel,
        ExcelML,
        Html,
        Csv,
        Text
    }

    public enum ExportElement
    {
        HeaderCell,
        Cell
    }

    public enum ColorPreset
    {
        Office,
        Standard,
        Grayscale
    }

    public class GridViewExportOptions
    {
        public GridViewExportOptions()
        {
            Encoding = Encoding.UTF8;
            ShowColumnHeaders = true;
        }

        public ExportFormat Format { get; set; }

        public Encoding Encoding { get; set; }

        public bool ShowColumnHeaders { get; set; }
    }

    public static class RadGridViewCommands
    {
        private static readonly RoutedUICommand delete = new RoutedUICommand("Delete", "Delete", typeof(RadGridViewCommands), new InputGestureCollection { new KeyGesture(Key.Delete) });

        public static ICommand Delete
        {
            get { return delete; }
        }
    }

    public class GridViewBeginningEditRoutedEventArgs : RadRoutedEventArgs
    {
        public GridViewBeginningEditRoutedEventArgs(GridViewRow row)
        {
            Row = row;
        }

        public GridViewRow Row { get; private set; }

        public bool? Cancel { get; set; }
    }

    public class GridViewRowEditEndedEventArgs : RadRoutedEventArgs
    {
        public GridViewRowEditEndedEventArgs(object editedItem, GridViewEditAction editAction, bool inserted)
        {
            EditedItem = editedItem;
            EditAction = editAction;
            EditOperationType = inserted ? GridViewEditOperationType.Insert : GridViewEditOperationType.Edit;
        }

        public object EditedItem { get; private set; }

        public GridViewEditAction EditAction { get; private set; }

        public GridViewEditOperationType EditOperationType { get; private set; }
    }

    public class GridViewCellEditEndedEventArgs : RadRoutedEventArgs
    {
        public GridViewCellEditEndedEventArgs(GridViewCell cell, GridViewEditAction editAction, object oldData, object newData)
        {
            Cell = cell;
            EditAction = editAction;
            OldData = oldData;
            NewData = newData;
        }

        public GridViewCell Cell { get; private set; }

        public GridViewEditAction EditAction { get; private set; }

        public object OldData { get; private set; }

        public object NewData { get; private set; }
    }

    public class GridViewSortingEventArgs : RadRoutedEventArgs
    {
        public GridViewSortingEventArgs(GridViewColumn column)
        {
            Column = column;
        }

        public GridViewColumn Column { get; private set; }

        public bool Cancel { get; set; }
    }

    public class GridViewDeletingEventArgs : RadRoutedEventArgs
    {
        public GridViewDeletingEventArgs(IEnumerable<object> items)
        {
            Items = items;
        }

        public IEnumerable<object> Items { get; private set; }

        public bool Cancel { get; set; }
    }

    public class GridViewDeletedEventArgs : RadRoutedEventArgs
    {
        public GridViewDeletedEventArgs(IEnumerable<object> items)
        {
            Items = items;
        }

        public IEnumerable<object> Items { get; private set; }
    }

    public class GridViewCellClipboardEventArgs : RadRoutedEventArgs
    {
        public GridViewCellClipboardEventArgs(GridViewCellInfo cell, object value)
        {
            Cell = cell;
            Value = value;
        }

        public GridViewCellInfo Cell { get; private set; }

        public object Value { get; set; }

        public bool Cancel { get; set; }
    }

    public class GridViewElementExportingEventArgs : RadRoutedEventArgs
    {
        public GridViewElementExportingEventArgs(ExportElement element, object context, object value, ExportFormat format)
        {
            Element = element;
            Context = context;
            Value = value;
            Format = format;
        }

        public ExportElement Element { get; private set; }

        public object Context { get; private set; }

        public object Value { get; set; }

        public ExportFormat Format { get; private set; }

        public bool Cancel { get; set; }
    }

    public class GridViewColumnEventArgs : RadRoutedEventArgs
    {
        public GridViewColumnEventArgs(GridViewColumn column)
        {
            Column = column;
        }

        public GridViewColumn Column { get; private set; }

        public bool Cancel { get; set; }
    }

    public class ColumnWidthChangedEventArgs : GridViewColumnEventArgs
    {
        public ColumnWidthChangedEventArgs(GridViewColumn column, GridViewLength originalWidth, GridViewLength newWidth) : base(column)
        {
            OriginalWidth = originalWidth;
            NewWidth = newWidth;
        }

        public GridViewLength OriginalWidth { get; private set; }

        public GridViewLength NewWidth { get; private set; }
    }

    public class GridViewFilteringEventArgs : GridViewColumnEventArgs
    {
        public GridViewFilteringEventArgs(GridViewColumn column) : base(column)
        {
        }
    }

    public class GridViewDistinctValuesLoadingEventArgs : GridViewColumnEventArgs
    {
        public GridViewDistinctValuesLoadingEventArgs(GridViewColumn column, IEnumerable itemsSource) : base(column)
        {
            ItemsSource = itemsSource;
        }

        public IEnumerable ItemsSource { get; set; }
    }

    public class GridViewFilterOperatorsLoadingEventArgs : GridViewColumnEventArgs
    {
        public GridViewFilterOperatorsLoadingEventArgs(GridViewColumn column, IEnumerable<FilterOperator> operators) : base(column)
        {
            AvailableOperators = new ObservableCollection<FilterOperator>(operators);
        }

        public ObservableCollection<FilterOperator> AvailableOperators { get; private set; }
    }

    public class GridViewColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(GridViewColumn));
        public static readonly DependencyProperty UniqueNameProperty = DependencyProperty.Register("UniqueName", typeof(string), typeof(GridViewColumn));
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(GridViewColumn), new PropertyMetadata(true, (d, e) => ((GridViewColumn)d).DataControl?.Draw()));
        public static readonly DependencyProperty IsFilterableProperty = DependencyProperty.Register("IsFilterable", typeof(bool), typeof(GridViewColumn), new PropertyMetadata(true));
        public static readonly DependencyProperty IsReorderableProperty = DependencyProperty.Register("IsReorderable", typeof(bool), typeof(GridViewColumn), new PropertyMetadata(true));
        public static readonly DependencyProperty HeaderCellStyleProperty = DependencyProperty.Register("HeaderCellStyle", typeof(Style), typeof(GridViewColumn));
        public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(GridViewColumn));
        public static readonly DependencyProperty DisplayIndexProperty = DependencyProperty.Register("DisplayIndex", typeof(int), typeof(GridViewColumn), new PropertyMetadata(-1, (d, e) => ((GridViewColumn)d).OnColumnChanged(null)));
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(GridViewLength), typeof(GridViewColumn), new PropertyMetadata(GridViewLength.Auto, (d, e) => ((GridViewColumn)d).OnColumnChanged(e)));

        private ColumnFilterDescriptor filterDescriptor;

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string UniqueName
        {
            get { return (string)GetValue(UniqueNameProperty); }
            set { SetValue(UniqueNameProperty, value); }
        }

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        public bool IsFilterable
        {
            get { return (bool)GetValue(IsFilterableProperty); }
            set { SetValue(IsFilterableProperty, value); }
        }

        public bool IsReorderable
        {
            get { return (bool)GetValue(IsReorderableProperty); }
            set { SetValue(IsReorderableProperty, value); }
        }

        public Style HeaderCellStyle
        {
            get { return (Style)GetValue(HeaderCellStyleProperty); }
            set { SetValue(HeaderCellStyleProperty, value); }
        }

        public DataTemplate CellTemplate
        {
            get { return (DataTemplate)GetValue(CellTemplateProperty); }
            set { SetValue(CellTemplateProperty, value); }
        }

        public int DisplayIndex
        {
            get
            {
                int index = (int)GetValue(DisplayIndexProperty);
                return index < 0 && DataControl != null ? DataControl.Columns.IndexOf(this) : index;
            }
            set { SetValue(DisplayIndexProperty, value); }
        }

        public GridViewLength Width
        {
            get { return (GridViewLength)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public GridViewDataControl DataControl { get; internal set; }

        public IColumnFilterDescriptor ColumnFilterDescriptor
        {
            get { return filterDescriptor ?? (filterDescriptor = new ColumnFilterDescriptor(this)); }
        }

        public void ClearFilters()
        {
            if (filterDescriptor != null)
            {
                filterDescriptor.Clear();
            }
        }

        public virtual object GetValueForItem(object item)
        {
            return item;
        }

        internal virtual void SetValueForItem(object item, object value)
        {
        }

        public virtual FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            return new ContentPresenter { Content = dataItem, ContentTemplate = CellTemplate };
        }

        public virtual FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            return CreateCellElement(cell, dataItem);
        }

        public virtual void CopyPropertiesFrom(GridViewColumn source)
        {
            foreach (DependencyProperty property in new[] { HeaderProperty, UniqueNameProperty, IsVisibleProperty, IsFilterableProperty, IsReorderableProperty, HeaderCellStyleProperty, CellTemplateProperty, DisplayIndexProperty, WidthProperty })
            {
                object local = source.ReadLocalValue(property);
                if (local == DependencyProperty.UnsetValue)
                {
                    ClearValue(property);
                }
                else
                {
                    SetValue(property, local);
                }
            }
        }

        internal void FilterChanged()
        {
            if (DataControl != null)
            {
                DataControl.OnColumnFilterChanged(filterDescriptor);
            }
        }

        private void OnColumnChanged(DependencyPropertyChangedEventArgs? widthChange)
        {
            if (DataControl != null)
            {
                DataControl.OnColumnChanged(this, widthChange);
            }
        }
    }

    public class GridViewBoundColumnBase : GridViewColumn
    {
        private static readonly DependencyProperty ProbeProperty = DependencyProperty.RegisterAttached("Probe", typeof(object), typeof(GridViewBoundColumnBase));

        private Binding dataMemberBinding;

        public Binding DataMemberBinding
        {
            get { return dataMemberBinding; }
            set
            {
                dataMemberBinding = value;
                if (UniqueName == null && value != null && value.Path != null)
                {
                    UniqueName = value.Path.Path;
                }
            }
        }

        public DependencyProperty BindingTarget { get; set; }

        public override object GetValueForItem(object item)
        {
            return Probe(item, false, null);
        }

        internal override void SetValueForItem(object item, object value)
        {
            Probe(item, true, value);
        }

        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            if (CellTemplate != null)
            {
                return base.CreateCellElement(cell, dataItem);
            }
            TextBlock text = new TextBlock { DataContext = dataItem };
            BindingTarget = TextBlock.TextProperty;
            if (dataMemberBinding != null)
            {
                text.SetBinding(TextBlock.TextProperty, dataMemberBinding);
            }
            return text;
        }

        public override FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            TextBox box = new TextBox { DataContext = dataItem };
            BindingTarget = TextBox.TextProperty;
            if (dataMemberBinding != null)
            {
                box.SetBinding(TextBox.TextProperty, new Binding { Path = dataMemberBinding.Path, Converter = dataMemberBinding.Converter, ConverterParameter = dataMemberBinding.ConverterParameter, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.Explicit });
            }
            return box;
        }

        public override void CopyPropertiesFrom(GridViewColumn source)
        {
            base.CopyPropertiesFrom(source);
            GridViewBoundColumnBase bound = source as GridViewBoundColumnBase;
            if (bound != null)
            {
                DataMemberBinding = bound.DataMemberBinding;
                BindingTarget = bound.BindingTarget;
            }
        }

        internal bool CanEdit(object item)
        {
            PropertyDescriptor property = null;
            string[] names = dataMemberBinding == null || dataMemberBinding.Path == null ? new string[0] : dataMemberBinding.Path.Path.Split('.');
            foreach (string name in names)
            {
                item = property == null ? item : property.GetValue(item);
                property = item == null ? null : TypeDescriptor.GetProperties(item)[name];
                if (property == null)
                {
                    return false;
                }
            }
            return property != null && !property.IsReadOnly;
        }

        private object Probe(object item, bool write, object value)
        {
            if (dataMemberBinding == null || item == null)
            {
                return null;
            }
            DependencyObject probe = new DependencyObject();
            Binding binding = new Binding
            {
                Path = dataMemberBinding.Path,
                Source = item,
                Converter = dataMemberBinding.Converter,
                ConverterParameter = dataMemberBinding.ConverterParameter,
                ConverterCulture = dataMemberBinding.ConverterCulture,
                Mode = write ? BindingMode.TwoWay : BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit
            };
            BindingExpression expression = (BindingExpression)BindingOperations.SetBinding(probe, ProbeProperty, binding);
            if (write)
            {
                probe.SetValue(ProbeProperty, value);
                expression.UpdateSource();
            }
            return probe.GetValue(ProbeProperty);
        }
    }

    public class GridViewDataColumn : GridViewBoundColumnBase
    {
    }

    public class GridViewExpressionColumn : GridViewColumn
    {
        private Expression expression;
        private Delegate compiled;

        public Expression Expression
        {
            get { return expression; }
            set
            {
                expression = value;
                LambdaExpression lambda = value as LambdaExpression;
                compiled = lambda == null ? null : lambda.Compile();
            }
        }

        public override object GetValueForItem(object item)
        {
            if (compiled == null || item == null || !compiled.Method.GetParameters().Last().ParameterType.IsInstanceOfType(item))
            {
                return null;
            }
            return compiled.DynamicInvoke(item);
        }

        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            return CellTemplate != null ? base.CreateCellElement(cell, dataItem) : new TextBlock { Text = Convert.ToString(GetValueForItem(dataItem), CultureInfo.CurrentCulture) };
        }

        public override void CopyPropertiesFrom(GridViewColumn source)
        {
            base.CopyPropertiesFrom(source);
            GridViewExpressionColumn other = source as GridViewExpressionColumn;
            if (other != null)
            {
                Expression = other.Expression;
            }
        }
    }

    public class RadRowItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(RadRowItem), new PropertyMetadata(false, (d, e) => ((RadRowItem)d).OnIsSelectedChanged((bool)e.NewValue)));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        internal virtual void OnIsSelectedChanged(bool selected)
        {
        }
    }

    public class RadGridView : GridViewDataControl
    {
        static RadGridView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadGridView), new FrameworkPropertyMetadata(typeof(RadGridView)));
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public enum GridLinesVisibility
    {
        None,
        Horizontal,
        Vertical,
        Both
    }

    public enum GridViewEditAction
    {
        Commit,
        Cancel
    }

    public enum GridViewEditOperationType
    {
        Edit,
        Insert
    }

    public interface IDistinctValuesFilterDescriptor
    {
        IEnumerable<object> DistinctValues { get; }

        void AddDistinctValue(object value);

        void RemoveDistinctValue(object value);
    }

    public interface IFieldFilterDescriptor
    {
        OperatorValueFilterDescriptorBase Filter1 { get; }

        OperatorValueFilterDescriptorBase Filter2 { get; }

        FilterCompositionLogicalOperator LogicalOperator { get; set; }
    }

    public interface IColumnFilterDescriptor
    {
        GridViewColumn Column { get; }

        IDistinctValuesFilterDescriptor DistinctFilter { get; }

        IFieldFilterDescriptor FieldFilter { get; }

        bool IsActive { get; }
    }

    internal class ColumnFilterDescriptor : IColumnFilterDescriptor, IDistinctValuesFilterDescriptor, IFieldFilterDescriptor, IItemFilter
    {
        private readonly List<object> distinctValues = new List<object>();
        private FilterCompositionLogicalOperator logicalOperator;

        internal ColumnFilterDescriptor(GridViewColumn column)
        {
            Column = column;
            Filter1 = new OperatorValueFilterDescriptorBase();
            Filter2 = new OperatorValueFilterDescriptorBase();
            Filter1.PropertyChanged += (s, e) => column.FilterChanged();
            Filter2.PropertyChanged += (s, e) => column.FilterChanged();
        }

        public GridViewColumn Column { get; private set; }

        public IDistinctValuesFilterDescriptor DistinctFilter
        {
            get { return this; }
        }

        public IFieldFilterDescriptor FieldFilter
        {
            get { return this; }
        }

        public IEnumerable<object> DistinctValues
        {
            get { return distinctValues; }
        }

        public OperatorValueFilterDescriptorBase Filter1 { get; private set; }

        public OperatorValueFilterDescriptorBase Filter2 { get; private set; }

        public FilterCompositionLogicalOperator LogicalOperator
        {
            get { return logicalOperator; }
            set { logicalOperator = value; Column.FilterChanged(); }
        }

        public bool IsActive
        {
            get { return distinctValues.Count > 0 || Filter1.IsActive || Filter2.IsActive; }
        }

        public void AddDistinctValue(object value)
        {
            if (!distinctValues.Contains(value))
            {
                distinctValues.Add(value);
                Column.FilterChanged();
            }
        }

        public void RemoveDistinctValue(object value)
        {
            if (distinctValues.Remove(value))
            {
                Column.FilterChanged();
            }
        }

        public bool Accepts(object item)
        {
            object value = Column.GetValueForItem(item);
            if (distinctValues.Count > 0 && !distinctValues.Contains(value))
            {
                return false;
            }
            bool first = !Filter1.IsActive || Filter1.Matches(value);
            if (!Filter2.IsActive)
            {
                return first;
            }
            bool second = Filter2.Matches(value);
            return !Filter1.IsActive ? second : logicalOperator == FilterCompositionLogicalOperator.And ? first && second : first || second;
        }

        internal void Clear()
        {
            distinctValues.Clear();
            logicalOperator = FilterCompositionLogicalOperator.And;
            Filter1.Clear();
            Filter2.Clear();
        }
    }

    public class ColumnSortDescriptor : ISortDescriptor, IItemKey
    {
        public GridViewColumn Column { get; set; }

        public ListSortDirection SortDirection { get; set; }

        ListSortDirection IItemKey.Direction
        {
            get { return SortDirection; }
        }

        object IItemKey.KeyFor(object item)
        {
            return Column == null ? null : Column.GetValueForItem(item);
        }
    }

    public class ColumnGroupDescriptor : IItemKey
    {
        public GridViewColumn Column { get; set; }

        public ListSortDirection? SortDirection { get; set; }

        ListSortDirection IItemKey.Direction
        {
            get { return SortDirection ?? ListSortDirection.Ascending; }
        }

        object IItemKey.KeyFor(object item)
        {
            return Column == null ? null : Column.GetValueForItem(item);
        }
    }

    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        private readonly GridViewDataControl owner;

        internal GridViewColumnCollection(GridViewDataControl owner)
        {
            this.owner = owner;
        }

        public GridViewColumn this[string uniqueName]
        {
            get { return this.FirstOrDefault(c => c.UniqueName == uniqueName); }
        }

        protected override void InsertItem(int index, GridViewColumn item)
        {
            item.DataControl = owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, GridViewColumn item)
        {
            this[index].DataControl = null;
            item.DataControl = owner;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].DataControl = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (GridViewColumn column in this)
            {
                column.DataControl = null;
            }
            base.ClearItems();
        }
    }

    public class GridViewCellInfo
    {
        public GridViewCellInfo(object item, GridViewColumn column)
        {
            Item = item;
            Column = column;
        }

        public object Item { get; private set; }

        public GridViewColumn Column { get; private set; }
    }

    public class GridViewCellBase : ContentControl
    {
        static GridViewCellBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewCellBase), new FrameworkPropertyMetadata(typeof(GridViewCellBase)));
        }

        public GridViewColumn Column { get; internal set; }
    }

    public class GridViewCell : GridViewCellBase
    {
        public GridViewRow ParentRow { get; internal set; }

        public bool CommitEdit()
        {
            DependencyObject editor = Content as DependencyObject;
            GridViewBoundColumnBase column = Column as GridViewBoundColumnBase;
            BindingExpression expression = editor == null || column == null || column.BindingTarget == null ? null : BindingOperations.GetBindingExpression(editor, column.BindingTarget);
            if (expression == null)
            {
                return true;
            }
            object item = ParentRow == null ? DataContext : ParentRow.Item;
            object oldData = column.GetValueForItem(item);
            expression.UpdateSource();
            if (expression.HasError)
            {
                return false;
            }
            GridViewDataControl grid = this.ParentOfType<GridViewDataControl>() ?? (ParentRow == null ? null : ParentRow.GridViewDataControl);
            if (grid != null)
            {
                grid.OnCellEditEnded(new GridViewCellEditEndedEventArgs(this, GridViewEditAction.Commit, oldData, column.GetValueForItem(item)));
            }
            return true;
        }
    }

    public class GridViewRowItem : RadRowItem
    {
        public object Item
        {
            get { return DataContext; }
        }
    }

    public class GridViewRow : GridViewRowItem
    {
        static GridViewRow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewRow), new FrameworkPropertyMetadata(typeof(GridViewRow)));
        }

        public GridViewDataControl GridViewDataControl { get; internal set; }

        public bool IsValid
        {
            get
            {
                INotifyDataErrorInfo notifying = Item as INotifyDataErrorInfo;
                IDataErrorInfo info = Item as IDataErrorInfo;
                return !(notifying != null && notifying.HasErrors) && (info == null || string.IsNullOrEmpty(info.Error));
            }
        }

        public bool CommitEdit()
        {
            return GridViewDataControl == null || GridViewDataControl.CommitRowEdit(this);
        }

        internal override void OnIsSelectedChanged(bool selected)
        {
            if (GridViewDataControl != null)
            {
                GridViewDataControl.OnRowSelectionChanged(this, selected);
            }
        }
    }

    public class GridViewVirtualizingPanel : VirtualizingStackPanel
    {
    }

    public class GridViewItemContainerGenerator
    {
        private readonly Func<object, DependencyObject> lookup;

        internal GridViewItemContainerGenerator(Func<object, DependencyObject> lookup)
        {
            this.lookup = lookup;
        }

        public DependencyObject ContainerFromItem(object item)
        {
            return lookup(item);
        }
    }

    public class DataControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(DataControl), new PropertyMetadata(null, (d, e) => ((DataControl)d).OnItemsSourceChanged()));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(DataControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DataControl)d).OnSelectedItemChanged(e.NewValue)));

        private readonly DataItemCollection items;

        public DataControl()
        {
            SortDescriptors = new SortDescriptorCollection();
            GroupDescriptors = new GroupDescriptorCollection();
            FilterDescriptors = new CompositeFilterDescriptorCollection();
            items = new DataItemCollection(SortDescriptors, GroupDescriptors, FilterDescriptors);
        }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataItemCollection Items
        {
            get { return items; }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public object CurrentItem
        {
            get { return items.CurrentItem; }
        }

        public SortDescriptorCollection SortDescriptors { get; private set; }

        public GroupDescriptorCollection GroupDescriptors { get; private set; }

        public CompositeFilterDescriptorCollection FilterDescriptors { get; private set; }

        public bool IsGrouping
        {
            get { return GroupDescriptors.Count > 0; }
        }

        protected virtual void OnItemsSourceChanged()
        {
            items.Source = ItemsSource as IEnumerable;
        }

        protected virtual void OnSelectedItemChanged(object item)
        {
            if (item != null)
            {
                items.CurrentItem = item;
            }
        }
    }

    public class BaseItemsControl : DataControl
    {
        private readonly Dictionary<object, GridViewRow> rows = new Dictionary<object, GridViewRow>();

        public bool HasItems
        {
            get { return Items.Count > 0; }
        }

        public GridViewItemContainerGenerator ItemContainerGenerator
        {
            get { return new GridViewItemContainerGenerator(item => item != null && rows.ContainsKey(item) ? rows[item] : null); }
        }

        internal GridViewRow RowFor(object item, bool create)
        {
            GridViewRow row;
            if (item == null || !Items.Contains(item))
            {
                return null;
            }
            if (!rows.TryGetValue(item, out row) && create)
            {
                row = new GridViewRow { DataContext = item, GridViewDataControl = this as GridViewDataControl };
                rows[item] = row;
                PrepareRow(row);
            }
            return row;
        }

        internal IEnumerable<GridViewRow> Rows
        {
            get { return rows.Values; }
        }

        internal virtual void PrepareRow(GridViewRow row)
        {
        }

        protected override void OnItemsSourceChanged()
        {
            rows.Clear();
            base.OnItemsSourceChanged();
        }
    }

    public class GridViewGroupRow : BaseItemsControl
    {
    }

    public class GridViewDataControl : BaseItemsControl
    {
        /// <summary>
        /// No code in this stub reads AutoGenerateColumns, so columns are never generated from the
        /// items' properties. Telerik creates a column for each property when this is true.
        /// </summary>
        public static readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register("AutoGenerateColumns", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(true));
        public static readonly DependencyProperty CanUserInsertRowsProperty = DependencyProperty.Register("CanUserInsertRows", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(true));
        /// <summary>
        /// ShowGroupPanel, IsBusy, RowHeight and GridLinesVisibility are stored but never read in
        /// this stub. No group panel or busy indicator is drawn, row heights are not set and no
        /// grid lines are drawn. In Telerik these properties control those parts of the display.
        /// </summary>
        public static readonly DependencyProperty ShowGroupPanelProperty = DependencyProperty.Register("ShowGroupPanel", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(true));
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(GridViewDataControl));
        public static readonly DependencyProperty RowHeightProperty = DependencyProperty.Register("RowHeight", typeof(double), typeof(GridViewDataControl), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty GridLinesVisibilityProperty = DependencyProperty.Register("GridLinesVisibility", typeof(GridLinesVisibility), typeof(GridViewDataControl), new PropertyMetadata(GridLinesVisibility.Both));
        public static readonly DependencyProperty CurrentColumnProperty = DependencyProperty.Register("CurrentColumn", typeof(GridViewColumn), typeof(GridViewDataControl));
        public static readonly DependencyProperty RowStyleSelectorProperty = DependencyProperty.Register("RowStyleSelector", typeof(StyleSelector), typeof(GridViewDataControl), new PropertyMetadata(null, (d, e) => ((GridViewDataControl)d).Rows.ToList().ForEach(((GridViewDataControl)d).PrepareRow)));

        private Decorator headerHost;
        private ItemsControl rowsHost;
        private GridViewCell editedCell;
        private GridViewColumn pressedColumn;
        private bool drawPending;

        public GridViewDataControl()
        {
            Columns = new GridViewColumnCollection(this);
            Columns.CollectionChanged += (s, e) => Items.Refresh();
            Items.CollectionChanged += (s, e) => Rows.ToList().ForEach(PrepareRow);
            Items.CollectionChanged += (s, e) => Draw();
            CommandBindings.Add(new CommandBinding(RadGridViewCommands.Delete, (s, e) => DeleteSelected(), (s, e) => e.CanExecute = SelectedItem != null || Rows.Any(r => r.IsSelected)));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, (s, e) => Paste(Clipboard.GetText()), (s, e) => e.CanExecute = Clipboard.ContainsText()));
            InputBindings.Add(new KeyBinding(RadGridViewCommands.Delete, Key.Delete, ModifierKeys.None));
        }

        public event EventHandler<GridViewBeginningEditRoutedEventArgs> BeginningEdit;
        public event EventHandler<GridViewCellEditEndedEventArgs> CellEditEnded;
        public event EventHandler<GridViewRowEditEndedEventArgs> RowEditEnded;
        public event EventHandler<GridViewColumnEventArgs> ColumnDisplayIndexChanged;
        public event EventHandler<GridViewColumnEventArgs> ColumnReordering;
        public event EventHandler<ColumnWidthChangedEventArgs> ColumnWidthChanged;
        public event EventHandler<EventArgs> DataLoaded;
        public event EventHandler<GridViewDeletingEventArgs> Deleting;
        public event EventHandler<GridViewDeletedEventArgs> Deleted;
        public event EventHandler<GridViewDistinctValuesLoadingEventArgs> DistinctValuesLoading;
        public event EventHandler<GridViewElementExportingEventArgs> ElementExporting;
        public event EventHandler<GridViewFilteringEventArgs> Filtering;
        public event EventHandler<GridViewFilterOperatorsLoadingEventArgs> FilterOperatorsLoading;
        public event EventHandler<RadRoutedEventArgs> Pasted;
        public event EventHandler<GridViewCellClipboardEventArgs> PastingCellClipboardContent;
        public event EventHandler<GridViewSortingEventArgs> Sorting;

        public GridViewColumnCollection Columns { get; private set; }

        public GridViewRow RowInEditMode { get; private set; }

        public bool AutoGenerateColumns
        {
            get { return (bool)GetValue(AutoGenerateColumnsProperty); }
            set { SetValue(AutoGenerateColumnsProperty, value); }
        }

        public bool CanUserInsertRows
        {
            get { return (bool)GetValue(CanUserInsertRowsProperty); }
            set { SetValue(CanUserInsertRowsProperty, value); }
        }

        public bool ShowGroupPanel
        {
            get { return (bool)GetValue(ShowGroupPanelProperty); }
            set { SetValue(ShowGroupPanelProperty, value); }
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        public GridLinesVisibility GridLinesVisibility
        {
            get { return (GridLinesVisibility)GetValue(GridLinesVisibilityProperty); }
            set { SetValue(GridLinesVisibilityProperty, value); }
        }

        public GridViewColumn CurrentColumn
        {
            get { return (GridViewColumn)GetValue(CurrentColumnProperty); }
            set { SetValue(CurrentColumnProperty, value); }
        }

        public StyleSelector RowStyleSelector
        {
            get { return (StyleSelector)GetValue(RowStyleSelectorProperty); }
            set { SetValue(RowStyleSelectorProperty, value); }
        }

        internal override void PrepareRow(GridViewRow row)
        {
            row.Style = RowStyleSelector == null ? null : RowStyleSelector.SelectStyle(row.Item, row);
        }

        public GridViewRow GetRowForItem(object item)
        {
            return RowFor(item, true);
        }

        public void ScrollIntoViewAsync(object item, Action<FrameworkElement> scrollFinishedCallback)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                GridViewRow row = GetRowForItem(item);
                if (row != null)
                {
                    row.BringIntoView();
                }
                if (scrollFinishedCallback != null)
                {
                    scrollFinishedCallback(row);
                }
            }));
        }

        public bool BeginInsert()
        {
            if (!CanUserInsertRows || !(ItemsSource is IList) || !CommitEdit())
            {
                return false;
            }
            object item = Items.AddNew();
            SelectedItem = item;
            if (!BeginEdit())
            {
                Items.CancelNew();
                return false;
            }
            return true;
        }

        public bool BeginEdit()
        {
            object item = Items.CurrentAddItem ?? SelectedItem ?? CurrentItem;
            GridViewRow row = GetRowForItem(item);
            if (row == null)
            {
                return false;
            }
            if (row == RowInEditMode)
            {
                return true;
            }
            if (!CommitEdit())
            {
                return false;
            }
            GridViewBeginningEditRoutedEventArgs args = new GridViewBeginningEditRoutedEventArgs(row);
            BeginningEdit?.Invoke(this, args);
            if (args.Cancel == true)
            {
                return false;
            }
            Items.EditItem(item);
            RowInEditMode = row;
            return true;
        }

        public bool CommitEdit()
        {
            return RowInEditMode == null || CommitRowEdit(RowInEditMode);
        }

        public bool CommitRowEdit(GridViewRow row)
        {
            if (row == null || row != RowInEditMode || !CommitCell())
            {
                return false;
            }
            object item = row.Item;
            bool inserted = Items.CurrentAddItem == item;
            if (inserted)
            {
                Items.CommitNew();
            }
            else
            {
                Items.CommitEdit();
            }
            RowInEditMode = null;
            RowEditEnded?.Invoke(this, new GridViewRowEditEndedEventArgs(item, GridViewEditAction.Commit, inserted));
            return true;
        }

        public bool CancelEdit()
        {
            GridViewRow row = RowInEditMode;
            if (row == null)
            {
                return false;
            }
            EndCellEdit();
            bool inserted = Items.CurrentAddItem == row.Item;
            if (inserted)
            {
                Items.CancelNew();
            }
            else
            {
                Items.CancelEdit();
            }
            RowInEditMode = null;
            RowEditEnded?.Invoke(this, new GridViewRowEditEndedEventArgs(row.Item, GridViewEditAction.Cancel, inserted));
            return true;
        }

        public void Export(Stream stream, GridViewExportOptions options)
        {
            List<GridViewColumn> columns = Columns.Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
            List<List<string>> table = new List<List<string>>();
            if (options.ShowColumnHeaders)
            {
                table.Add(columns.Select(c => ExportValue(ExportElement.HeaderCell, c, c.Header, options.Format)).ToList());
            }
            foreach (object item in Items)
            {
                table.Add(columns.Select(c => ExportValue(ExportElement.Cell, c, c.GetValueForItem(item), options.Format)).ToList());
            }
            using (StreamWriter writer = new StreamWriter(stream, options.Encoding ?? Encoding.UTF8, 1024, true))
            {
                switch (options.Format)
                {
                    case ExportFormat.Csv:
                        table.ForEach(r => writer.WriteLine(string.Join(",", r.Select(v => v.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + v.Replace("\"", "\"\"") + "\"" : v))));
                        break;
                    case ExportFormat.Text:
                        table.ForEach(r => writer.WriteLine(string.Join("\t", r)));
                        break;
                    case ExportFormat.ExcelML:
                        writer.WriteLine("<?xml version=\"1.0\"?><Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Worksheet ss:Name=\"Sheet1\"><Table>");
                        table.ForEach(r => writer.WriteLine("<Row>" + string.Concat(r.Select(v => "<Cell><Data ss:Type=\"String\">" + WebUtility.HtmlEncode(v) + "</Data></Cell>")) + "</Row>"));
                        writer.WriteLine("</Table></Worksheet></Workbook>");
                        break;
                    default:
                        writer.WriteLine("<table>");
                        table.ForEach(r => writer.WriteLine("<tr>" + string.Concat(r.Select(v => "<td>" + WebUtility.HtmlEncode(v) + "</td>")) + "</tr>"));
                        writer.WriteLine("</table>");
                        break;
                }
            }
        }

        internal void OnColumnChanged(GridViewColumn column, DependencyPropertyChangedEventArgs? widthChange)
        {
            Draw();
            if (widthChange.HasValue)
            {
                ColumnWidthChanged?.Invoke(this, new ColumnWidthChangedEventArgs(column, (GridViewLength)widthChange.Value.OldValue, (GridViewLength)widthChange.Value.NewValue));
            }
            else
            {
                ColumnDisplayIndexChanged?.Invoke(this, new GridViewColumnEventArgs(column));
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            headerHost = GetTemplateChild("PART_Header") as Decorator;
            rowsHost = GetTemplateChild("PART_Rows") as ItemsControl;
            Draw();
        }

        internal void Draw()
        {
            if (rowsHost != null && !drawPending)
            {
                drawPending = true;
                Dispatcher.BeginInvoke(new Action(DrawRows), DispatcherPriority.DataBind);
            }
        }

        internal void OnCellEditEnded(GridViewCellEditEndedEventArgs args)
        {
            CellEditEnded?.Invoke(this, args);
        }

        internal void OnColumnFilterChanged(IColumnFilterDescriptor descriptor)
        {
            GridViewFilteringEventArgs args = new GridViewFilteringEventArgs(descriptor.Column);
            Filtering?.Invoke(this, args);
            if (descriptor.IsActive && !FilterDescriptors.Contains(descriptor))
            {
                FilterDescriptors.Add(descriptor);
            }
            else if (!descriptor.IsActive && FilterDescriptors.Contains(descriptor))
            {
                FilterDescriptors.Remove(descriptor);
            }
            else
            {
                FilterDescriptors.Touch();
            }
        }

        internal void OnRowSelectionChanged(GridViewRow row, bool selected)
        {
            if (selected)
            {
                SelectedItem = row.Item;
            }
            else if (SelectedItem == row.Item)
            {
                SelectedItem = Rows.Where(r => r.IsSelected).Select(r => r.Item).FirstOrDefault();
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            GridViewCell cell = (e.OriginalSource as DependencyObject).ParentOfType<GridViewCell>();
            if (cell != null && (RowInEditMode == null || RowInEditMode == cell.ParentRow || RowInEditMode.CommitEdit()))
            {
                cell.ParentRow.IsSelected = true;
                CurrentColumn = cell.Column;
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            BeginCellEdit((e.OriginalSource as DependencyObject).ParentOfType<GridViewCell>());
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.F2)
            {
                BeginCellEdit(this.ChildrenOfType<GridViewCell>().FirstOrDefault(c => c.ParentRow.Item == SelectedItem && c.Column == CurrentColumn));
            }
            else if (e.Key == Key.Enter && RowInEditMode != null)
            {
                e.Handled = RowInEditMode.CommitEdit();
            }
        }

        protected override void OnItemsSourceChanged()
        {
            RowInEditMode = null;
            base.OnItemsSourceChanged();
            DataLoaded?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnSelectedItemChanged(object item)
        {
            base.OnSelectedItemChanged(item);
            foreach (GridViewRow row in Rows.Where(r => r.IsSelected && r.Item != item).ToList())
            {
                row.IsSelected = false;
            }
            GridViewRow selectedRow = item == null ? null : RowFor(item, false);
            if (selectedRow != null)
            {
                selectedRow.IsSelected = true;
            }
        }

        private static Grid CellsGrid(List<GridViewColumn> columns, Func<GridViewColumn, FrameworkElement> createCell)
        {
            Grid grid = new Grid();
            foreach (GridViewColumn column in columns)
            {
                FrameworkElement cell = createCell(column);
                Grid.SetColumn(cell, grid.ColumnDefinitions.Count);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = column.Width.IsAbsolute ? new GridLength(column.Width.Value) : GridLength.Auto, SharedSizeGroup = "Column" + grid.ColumnDefinitions.Count });
                grid.Children.Add(cell);
            }
            return grid;
        }

        private void DrawRows()
        {
            drawPending = false;
            editedCell = null;
            List<GridViewColumn> columns = Columns.Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
            headerHost.Child = CellsGrid(columns, column =>
            {
                GridViewCellBase header = new GridViewCellBase { Column = column, Style = column.HeaderCellStyle, Content = HeaderContent(column) };
                header.MouseLeftButtonDown += (s, e) => pressedColumn = column;
                header.MouseLeftButtonUp += (s, e) => OnHeaderReleased(column);
                Grid edge = new Grid();
                Thumb grip = new Thumb { Width = 5, HorizontalAlignment = HorizontalAlignment.Right, Cursor = Cursors.SizeWE, Opacity = 0 };
                grip.DragCompleted += (s, e) =>
                {
                    if (e.HorizontalChange != 0)
                    {
                        column.Width = new GridViewLength(Math.Max(10, edge.ActualWidth + e.HorizontalChange));
                    }
                };
                edge.Children.Add(header);
                edge.Children.Add(grip);
                return edge;
            });
            List<FrameworkElement> shown = new List<FrameworkElement>();
            IEnumerable<QueryableCollectionViewGroup> groups = Items.Groups == null ? new[] { new QueryableCollectionViewGroup(null, Items.Cast<object>().ToList()) } : Items.Groups.Cast<QueryableCollectionViewGroup>();
            foreach (QueryableCollectionViewGroup group in groups)
            {
                if (Items.Groups != null)
                {
                    shown.Add(new Border { Background = SystemColors.ControlBrush, Padding = new Thickness(4, 2, 4, 2), Child = new TextBlock { Text = Convert.ToString(group.Key, CultureInfo.CurrentCulture), FontWeight = FontWeights.Bold } });
                }
                foreach (object item in group.Items)
                {
                    GridViewRow row = RowFor(item, true);
                    row.Content = CellsGrid(columns, column =>
                    {
                        GridViewCell cell = new GridViewCell { Column = column, ParentRow = row };
                        cell.Content = column.CreateCellElement(cell, row.Item);
                        return cell;
                    });
                    shown.Add(row);
                }
            }
            rowsHost.ItemsSource = shown;
        }

        private StackPanel HeaderContent(GridViewColumn column)
        {
            ColumnSortDescriptor sort = SortDescriptors.OfType<ColumnSortDescriptor>().FirstOrDefault(d => d.Column == column);
            ContentPresenter title = new ContentPresenter();
            title.SetBinding(ContentPresenter.ContentProperty, new Binding("Header") { Source = column });
            StackPanel content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(title);
            content.Children.Add(new TextBlock { Text = sort == null ? string.Empty : sort.SortDirection == ListSortDirection.Ascending ? " \u25B2" : " \u25BC" });
            if (column.IsFilterable)
            {
                Button filter = new Button { Content = "\uE71C", FontFamily = new FontFamily("Segoe MDL2 Assets"), Margin = new Thickness(4, 0, 0, 0), Focusable = false };
                filter.Click += (s, e) => OpenFilter(column, filter);
                content.Children.Add(filter);
            }
            return content;
        }

        private void OnHeaderReleased(GridViewColumn column)
        {
            GridViewColumn pressed = pressedColumn;
            pressedColumn = null;
            if (pressed == column)
            {
                SortBy(column);
            }
            else if (pressed != null && pressed.IsReorderable && column.IsReorderable)
            {
                MoveColumn(pressed, column);
            }
        }

        private void SortBy(GridViewColumn column)
        {
            GridViewSortingEventArgs args = new GridViewSortingEventArgs(column);
            Sorting?.Invoke(this, args);
            if (args.Cancel)
            {
                return;
            }
            ColumnSortDescriptor current = SortDescriptors.OfType<ColumnSortDescriptor>().FirstOrDefault(d => d.Column == column);
            SortDescriptors.Clear();
            if (current == null || current.SortDirection == ListSortDirection.Ascending)
            {
                SortDescriptors.Add(new ColumnSortDescriptor { Column = column, SortDirection = current == null ? ListSortDirection.Ascending : ListSortDirection.Descending });
            }
        }

        private void MoveColumn(GridViewColumn moved, GridViewColumn target)
        {
            GridViewColumnEventArgs args = new GridViewColumnEventArgs(moved);
            ColumnReordering?.Invoke(this, args);
            if (args.Cancel)
            {
                return;
            }
            List<GridViewColumn> order = Columns.OrderBy(c => c.DisplayIndex).ToList();
            int index = order.IndexOf(target);
            order.Remove(moved);
            order.Insert(index, moved);
            for (int i = 0; i < order.Count; i++)
            {
                if (order[i].DisplayIndex != i)
                {
                    order[i].SetCurrentValue(GridViewColumn.DisplayIndexProperty, i);
                }
            }
        }

        private void OpenFilter(GridViewColumn column, Button button)
        {
            IColumnFilterDescriptor descriptor = column.ColumnFilterDescriptor;
            GridViewDistinctValuesLoadingEventArgs distinct = new GridViewDistinctValuesLoadingEventArgs(column, (ItemsSource as IEnumerable ?? new object[0]).Cast<object>().Select(column.GetValueForItem).Distinct().ToList());
            DistinctValuesLoading?.Invoke(this, distinct);
            GridViewFilterOperatorsLoadingEventArgs operators = new GridViewFilterOperatorsLoadingEventArgs(column, Enum.GetValues(typeof(FilterOperator)).Cast<FilterOperator>());
            FilterOperatorsLoading?.Invoke(this, operators);
            List<CheckBox> boxes = (distinct.ItemsSource ?? new object[0]).Cast<object>().Select(v => new CheckBox { Content = new TextBlock { Text = Convert.ToString(v, CultureInfo.CurrentCulture) }, Tag = v, IsChecked = descriptor.DistinctFilter.DistinctValues.Contains(v) }).ToList();
            // The popup edits only Filter1 and the distinct values, so Filter2 and LogicalOperator
            // can be set only from code here. Telerik's filtering control shows both operator and
            // value pairs, joined by And or Or.
            OperatorValueFilterDescriptorBase field = descriptor.FieldFilter.Filter1;
            ComboBox operatorBox = new ComboBox { ItemsSource = operators.AvailableOperators, SelectedItem = field.Operator, Margin = new Thickness(0, 6, 0, 2) };
            TextBox valueBox = new TextBox { Text = field.Value == OperatorValueFilterDescriptorBase.UnsetValue ? string.Empty : Convert.ToString(field.Value, CultureInfo.CurrentCulture) };
            Button apply = new Button { Content = "Filter", MinWidth = 60, Margin = new Thickness(0, 6, 6, 0) };
            Button clear = new Button { Content = "Clear", MinWidth = 60, Margin = new Thickness(0, 6, 0, 0) };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, Children = { apply, clear } };
            StackPanel panel = new StackPanel { Margin = new Thickness(6), Children = { new ScrollViewer { MaxHeight = 200, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = new ItemsControl { ItemsSource = boxes } }, operatorBox, valueBox, buttons } };
            Popup popup = new Popup { PlacementTarget = button, StaysOpen = false, Child = new Border { Background = SystemColors.WindowBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1), Child = panel } };
            apply.Click += (s, e) =>
            {
                popup.IsOpen = false;
                FilterDescriptors.SuspendNotifications();
                foreach (CheckBox box in boxes)
                {
                    if (box.IsChecked == true)
                    {
                        descriptor.DistinctFilter.AddDistinctValue(box.Tag);
                    }
                    else
                    {
                        descriptor.DistinctFilter.RemoveDistinctValue(box.Tag);
                    }
                }
                if (operatorBox.SelectedItem != null)
                {
                    field.Operator = (FilterOperator)operatorBox.SelectedItem;
                }
                field.Value = valueBox.Text.Length == 0 ? OperatorValueFilterDescriptorBase.UnsetValue : valueBox.Text;
                FilterDescriptors.ResumeNotifications();
            };
            clear.Click += (s, e) =>
            {
                popup.IsOpen = false;
                column.ClearFilters();
            };
            popup.IsOpen = true;
        }

        private void BeginCellEdit(GridViewCell cell)
        {
            GridViewBoundColumnBase column = cell == null ? null : cell.Column as GridViewBoundColumnBase;
            if (column == null || cell == editedCell || !column.CanEdit(cell.ParentRow.Item) || !CommitCell())
            {
                return;
            }
            SelectedItem = cell.ParentRow.Item;
            if (BeginEdit())
            {
                editedCell = cell;
                cell.Content = column.CreateCellEditElement(cell, cell.ParentRow.Item);
                Dispatcher.BeginInvoke(new Action(() => ((UIElement)cell.Content).Focus()), DispatcherPriority.Loaded);
            }
        }

        private bool CommitCell()
        {
            if (editedCell != null && !editedCell.CommitEdit())
            {
                return false;
            }
            EndCellEdit();
            return true;
        }

        private void EndCellEdit()
        {
            if (editedCell != null)
            {
                editedCell.Content = editedCell.Column.CreateCellElement(editedCell, editedCell.ParentRow.Item);
                editedCell = null;
            }
        }

        private string ExportValue(ExportElement element, GridViewColumn column, object value, ExportFormat format)
        {
            GridViewElementExportingEventArgs args = new GridViewElementExportingEventArgs(element, column, value, format);
            ElementExporting?.Invoke(this, args);
            return args.Cancel || args.Value == null ? string.Empty : Convert.ToString(args.Value, CultureInfo.CurrentCulture);
        }

        private void DeleteSelected()
        {
            List<object> doomed = Rows.Where(r => r.IsSelected).Select(r => r.Item).ToList();
            if (doomed.Count == 0 && SelectedItem != null)
            {
                doomed.Add(SelectedItem);
            }
            GridViewDeletingEventArgs args = new GridViewDeletingEventArgs(doomed);
            Deleting?.Invoke(this, args);
            if (args.Cancel || doomed.Count == 0)
            {
                return;
            }
            CancelEdit();
            doomed.ForEach(Items.Remove);
            SelectedItem = null;
            Deleted?.Invoke(this, new GridViewDeletedEventArgs(doomed));
        }

        private void Paste(string text)
        {
            List<GridViewColumn> columns = Columns.Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
            int firstColumn = Math.Max(0, columns.IndexOf(CurrentColumn));
            int rowIndex = CurrentItem == null ? Items.Count : Math.Max(0, Items.IndexOf(CurrentItem));
            foreach (string line in text.TrimEnd('\r', '\n').Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                object item = rowIndex < Items.Count ? Items[rowIndex] : CanUserInsertRows && ItemsSource is IList ? Items.AddNew() : null;
                if (item == null)
                {
                    break;
                }
                string[] values = line.Split('\t');
                for (int i = 0; i < values.Length && firstColumn + i < columns.Count; i++)
                {
                    GridViewCellClipboardEventArgs args = new GridViewCellClipboardEventArgs(new GridViewCellInfo(item, columns[firstColumn + i]), values[i]);
                    PastingCellClipboardContent?.Invoke(this, args);
                    if (!args.Cancel)
                    {
                        columns[firstColumn + i].SetValueForItem(item, args.Value);
                    }
                }
                Items.CommitNew();
                rowIndex = Items.IndexOf(item) + 1;
            }
            Pasted?.Invoke(this, new RadRoutedEventArgs());
        }
    }
}
