// Stands in for Telerik UI for WPF (Telerik.Windows.Data: the grid's item view and its descriptors).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Telerik.Windows.Data
{
    public enum FilterOperator
    {
        IsLessThan,
        IsLessThanOrEqualTo,
        IsEqualTo,
        IsNotEqualTo,
        IsGreaterThanOrEqualTo,
        IsGreaterThan,
        StartsWith,
        EndsWith,
        Contains,
        DoesNotContain,
        IsContainedIn,
        IsNotContainedIn,
        IsNull,
        IsNotNull,
        IsEmpty,
        IsNotEmpty
    }

    public enum FilterCompositionLogicalOperator
    {
        And,
        Or
    }

    internal interface IItemKey
    {
        object KeyFor(object item);

        ListSortDirection Direction { get; }
    }

    internal interface IItemFilter
    {
        bool Accepts(object item);
    }

    public interface ISortDescriptor
    {
        ListSortDirection SortDirection { get; set; }
    }

    public class SortDescriptorCollection : ObservableCollection<ISortDescriptor>
    {
    }

    public class GroupDescriptorCollection : ObservableCollection<object>
    {
    }

    public class CompositeFilterDescriptorCollection : ObservableCollection<object>
    {
        private int suspended;
        private bool pending;

        public void SuspendNotifications()
        {
            suspended++;
        }

        public void ResumeNotifications()
        {
            if (suspended > 0 && --suspended == 0 && pending)
            {
                pending = false;
                base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        internal void Touch()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (suspended > 0)
            {
                pending = true;
                return;
            }
            base.OnCollectionChanged(e);
        }
    }

    public class OperatorValueFilterDescriptorBase : INotifyPropertyChanged
    {
        public static readonly object UnsetValue = new object();

        private FilterOperator filterOperator = FilterOperator.IsEqualTo;
        private object value = UnsetValue;
        private bool isCaseSensitive;

        public event PropertyChangedEventHandler PropertyChanged;

        public FilterOperator Operator
        {
            get { return filterOperator; }
            set { filterOperator = value; Changed("Operator"); }
        }

        public object Value
        {
            get { return value; }
            set { this.value = value; Changed("Value"); }
        }

        public bool IsCaseSensitive
        {
            get { return isCaseSensitive; }
            set { isCaseSensitive = value; Changed("IsCaseSensitive"); }
        }

        public bool IsActive
        {
            get
            {
                return value != UnsetValue || filterOperator == FilterOperator.IsNull || filterOperator == FilterOperator.IsNotNull
                    || filterOperator == FilterOperator.IsEmpty || filterOperator == FilterOperator.IsNotEmpty;
            }
        }

        internal void Clear()
        {
            filterOperator = FilterOperator.IsEqualTo;
            isCaseSensitive = false;
            Value = UnsetValue;
        }

        internal bool Matches(object itemValue)
        {
            string text = itemValue == null ? null : Convert.ToString(itemValue, CultureInfo.CurrentCulture);
            string wanted = value == null || value == UnsetValue ? null : Convert.ToString(value, CultureInfo.CurrentCulture);
            StringComparison comparison = isCaseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;
            switch (filterOperator)
            {
                case FilterOperator.IsNull:
                    return itemValue == null;
                case FilterOperator.IsNotNull:
                    return itemValue != null;
                case FilterOperator.IsEmpty:
                    return text == string.Empty;
                case FilterOperator.IsNotEmpty:
                    return text != string.Empty;
                case FilterOperator.StartsWith:
                    return text != null && wanted != null && text.StartsWith(wanted, comparison);
                case FilterOperator.EndsWith:
                    return text != null && wanted != null && text.EndsWith(wanted, comparison);
                case FilterOperator.Contains:
                    return text != null && wanted != null && text.IndexOf(wanted, comparison) >= 0;
                case FilterOperator.DoesNotContain:
                    return text == null || wanted == null || text.IndexOf(wanted, comparison) < 0;
                case FilterOperator.IsContainedIn:
                    return text != null && wanted != null && wanted.IndexOf(text, comparison) >= 0;
                case FilterOperator.IsNotContainedIn:
                    return text == null || wanted == null || wanted.IndexOf(text, comparison) < 0;
            }
            int order = Compare(itemValue, comparison);
            switch (filterOperator)
            {
                case FilterOperator.IsEqualTo:
                    return order == 0;
                case FilterOperator.IsNotEqualTo:
                    return order != 0;
                case FilterOperator.IsLessThan:
                    return order < 0;
                case FilterOperator.IsLessThanOrEqualTo:
                    return order <= 0;
                case FilterOperator.IsGreaterThan:
                    return order > 0;
                default:
                    return order >= 0;
            }
        }

        private int Compare(object itemValue, StringComparison comparison)
        {
            object wanted = value == UnsetValue ? null : value;
            if (itemValue == null || wanted == null)
            {
                return itemValue == null ? (wanted == null ? 0 : -1) : 1;
            }
            if (itemValue is string || wanted is string && !(itemValue is IConvertible))
            {
                return string.Compare(itemValue.ToString(), wanted.ToString(), comparison);
            }
            try
            {
                Type type = Nullable.GetUnderlyingType(itemValue.GetType()) ?? itemValue.GetType();
                object converted = type.IsEnum ? Enum.Parse(type, wanted.ToString()) : Convert.ChangeType(wanted, type, CultureInfo.CurrentCulture);
                return Comparer.Default.Compare(itemValue, converted);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is ArgumentException || ex is OverflowException)
            {
                return string.Compare(itemValue.ToString(), wanted.ToString(), comparison);
            }
        }

        private void Changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class QueryableCollectionViewGroup
    {
        internal QueryableCollectionViewGroup(object key, IList<object> items)
        {
            Key = key;
            Items = new ReadOnlyObservableCollection<object>(new ObservableCollection<object>(items));
        }

        public object Key { get; private set; }

        public ReadOnlyObservableCollection<object> Items { get; private set; }

        public int ItemCount
        {
            get { return Items.Count; }
        }
    }

    public class DataItemCollection : IEnumerable, INotifyCollectionChanged
    {
        private readonly SortDescriptorCollection sortDescriptors;
        private readonly GroupDescriptorCollection groupDescriptors;
        private readonly CompositeFilterDescriptorCollection filterDescriptors;
        private List<object> view = new List<object>();
        private IEnumerable source;

        internal DataItemCollection(SortDescriptorCollection sorts, GroupDescriptorCollection groups, CompositeFilterDescriptorCollection filters)
        {
            sortDescriptors = sorts;
            groupDescriptors = groups;
            filterDescriptors = filters;
            sorts.CollectionChanged += (s, e) => Refresh();
            groups.CollectionChanged += (s, e) => Refresh();
            filters.CollectionChanged += (s, e) => Refresh();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count
        {
            get { return view.Count; }
        }

        public object this[int index]
        {
            get { return view[index]; }
        }

        public object CurrentItem { get; internal set; }

        public object CurrentAddItem { get; private set; }

        public object CurrentEditItem { get; private set; }

        public bool IsAddingNew
        {
            get { return CurrentAddItem != null; }
        }

        public bool IsEditingItem
        {
            get { return CurrentEditItem != null; }
        }

        public ReadOnlyObservableCollection<object> Groups { get; private set; }

        internal IEnumerable Source
        {
            get { return source; }
            set
            {
                INotifyCollectionChanged old = source as INotifyCollectionChanged;
                if (old != null)
                {
                    old.CollectionChanged -= OnSourceChanged;
                }
                source = value;
                INotifyCollectionChanged current = source as INotifyCollectionChanged;
                if (current != null)
                {
                    current.CollectionChanged += OnSourceChanged;
                }
                Refresh();
            }
        }

        public int IndexOf(object item)
        {
            return view.IndexOf(item);
        }

        public bool Contains(object item)
        {
            return view.Contains(item);
        }

        public IEnumerator GetEnumerator()
        {
            return view.GetEnumerator();
        }

        public object AddNew()
        {
            IList list = source as IList;
            if (list == null)
            {
                throw new InvalidOperationException("The items source does not allow adding items.");
            }
            CommitNew();
            Type itemType = list.GetType().GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
                .Select(i => i.GetGenericArguments()[0]).FirstOrDefault() ?? typeof(object);
            object item = Activator.CreateInstance(itemType);
            CurrentAddItem = item;
            list.Add(item);
            if (!(source is INotifyCollectionChanged))
            {
                Refresh();
            }
            CurrentItem = item;
            (item as IEditableObject)?.BeginEdit();
            return item;
        }

        public void CommitNew()
        {
            object item = CurrentAddItem;
            if (item != null)
            {
                CurrentAddItem = null;
                (item as IEditableObject)?.EndEdit();
                Refresh();
            }
        }

        public void CancelNew()
        {
            object item = CurrentAddItem;
            if (item != null)
            {
                CurrentAddItem = null;
                (item as IEditableObject)?.CancelEdit();
                Remove(item);
            }
        }

        public void EditItem(object item)
        {
            if (item != CurrentEditItem && item != CurrentAddItem)
            {
                CommitEdit();
                CurrentEditItem = item;
                (item as IEditableObject)?.BeginEdit();
            }
        }

        public void CommitEdit()
        {
            object item = CurrentEditItem;
            if (item != null)
            {
                CurrentEditItem = null;
                (item as IEditableObject)?.EndEdit();
                Refresh();
            }
        }

        public void CancelEdit()
        {
            object item = CurrentEditItem;
            if (item != null)
            {
                CurrentEditItem = null;
                (item as IEditableObject)?.CancelEdit();
            }
        }

        public void Remove(object item)
        {
            IList list = source as IList;
            if (list != null && list.Contains(item))
            {
                list.Remove(item);
                if (!(source is INotifyCollectionChanged))
                {
                    Refresh();
                }
            }
        }

        public void RemoveAt(int index)
        {
            Remove(view[index]);
        }

        internal void Refresh()
        {
            IEnumerable<object> items = source == null ? Enumerable.Empty<object>() : source.Cast<object>();
            List<IItemFilter> filters = filterDescriptors.OfType<IItemFilter>().ToList();
            items = items.Where(item => item == CurrentAddItem || filters.All(f => f.Accepts(item)));
            IOrderedEnumerable<object> ordered = null;
            foreach (IItemKey key in groupDescriptors.OfType<IItemKey>().Concat(sortDescriptors.OfType<IItemKey>()))
            {
                IItemKey k = key;
                bool descending = k.Direction == ListSortDirection.Descending;
                ordered = ordered == null
                    ? (descending ? items.OrderByDescending(k.KeyFor, Comparer<object>.Default) : items.OrderBy(k.KeyFor, Comparer<object>.Default))
                    : (descending ? ordered.ThenByDescending(k.KeyFor, Comparer<object>.Default) : ordered.ThenBy(k.KeyFor, Comparer<object>.Default));
            }
            view = (ordered ?? items).ToList();
            // Only the first group descriptor builds Groups, so groups here are always one level
            // deep. Telerik's view nests subgroups when there are several group descriptors. Here
            // the other group descriptors only add to the sort order.
            IItemKey groupKey = groupDescriptors.OfType<IItemKey>().FirstOrDefault();
            Groups = groupKey == null ? null : new ReadOnlyObservableCollection<object>(new ObservableCollection<object>(
                view.GroupBy(groupKey.KeyFor).Select(g => (object)new QueryableCollectionViewGroup(g.Key, g.ToList()))));
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }
    }
}
