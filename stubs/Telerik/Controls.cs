// Stands in for Telerik UI for WPF (the simple Rad* controls, each over the WPF control that does the same work).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls.AutoSuggestBox;
using Telerik.Windows.Controls.Data.DataForm;

namespace Telerik.Windows.Controls.AutoSuggestBox
{
    public enum TextChangeReason
    {
        UserInput,
        ProgrammaticChange,
        SuggestionChosen
    }

    public class TextChangedEventArgs : RadRoutedEventArgs
    {
        public TextChangedEventArgs(TextChangeReason reason)
        {
            Reason = reason;
        }

        public TextChangeReason Reason { get; private set; }
    }
}

namespace Telerik.Windows.Controls.Data.DataForm
{
    public class DataFormCommandProvider
    {
        public DataFormCommandProvider(RadDataForm dataForm)
        {
            DataForm = dataForm;
        }

        public RadDataForm DataForm { get; set; }

        public virtual List<DelegateCommandWrapper> ProvideCommandsForKey(KeyEventArgs args)
        {
            List<DelegateCommandWrapper> commands = new List<DelegateCommandWrapper>();
            if (args.Key == Key.Return)
            {
                commands.Add(new DelegateCommandWrapper(new DelegateCommand(o => CommitEdit()), null));
            }
            else if (args.Key == Key.Escape)
            {
                commands.Add(new DelegateCommandWrapper(new DelegateCommand(o => CancelEdit()), null));
            }
            else if (args.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Control)
            {
                commands.Add(new DelegateCommandWrapper(new DelegateCommand(o => Delete()), null));
            }
            return commands;
        }

        protected virtual void CommitEdit()
        {
            DataForm.CommitEdit();
        }

        protected virtual void CancelEdit()
        {
            DataForm.CancelEdit();
        }

        protected virtual void Delete()
        {
            DataForm.DeleteItem();
        }

        protected virtual void AddNew()
        {
            IList list = DataForm.ItemsSource as IList;
            Type itemType = list == null ? null : list.GetType().GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
                .Select(i => i.GetGenericArguments()[0]).FirstOrDefault();
            if (itemType == null || list.IsReadOnly || list.IsFixedSize)
            {
                return;
            }
            DataForm.CommitEdit();
            int index = DataForm.CurrentIndex + 1;
            list.Insert(index, Activator.CreateInstance(itemType));
            DataForm.CurrentIndex = index;
            DataForm.BeginEdit();
        }

        protected virtual void MoveCurrentToNext()
        {
            if (DataForm.CurrentIndex < DataForm.Count - 1)
            {
                DataForm.CurrentIndex++;
            }
        }

        protected virtual void MoveCurrentToPrevious()
        {
            if (DataForm.CurrentIndex > 0)
            {
                DataForm.CurrentIndex--;
            }
        }

        internal void Execute(ICommand command)
        {
            if (command == RadDataFormCommands.CommitEdit)
            {
                CommitEdit();
            }
            else if (command == RadDataFormCommands.CancelEdit)
            {
                CancelEdit();
            }
            else if (command == RadDataFormCommands.Delete)
            {
                Delete();
            }
            else if (command == RadDataFormCommands.AddNew)
            {
                AddNew();
            }
            else if (command == RadDataFormCommands.MoveCurrentToNext)
            {
                MoveCurrentToNext();
            }
            else if (command == RadDataFormCommands.MoveCurrentToPrevious)
            {
                MoveCurrentToPrevious();
            }
        }
    }
}

namespace Telerik.Windows.Controls
{
    public static class RadDataFormCommands
    {
        public static readonly RoutedUICommand CommitEdit = new RoutedUICommand("Save", "CommitEdit", typeof(RadDataFormCommands));
        public static readonly RoutedUICommand CancelEdit = new RoutedUICommand("Cancel", "CancelEdit", typeof(RadDataFormCommands));
        public static readonly RoutedUICommand Delete = new RoutedUICommand("Delete", "Delete", typeof(RadDataFormCommands));
        public static readonly RoutedUICommand AddNew = new RoutedUICommand("Add", "AddNew", typeof(RadDataFormCommands));
        public static readonly RoutedUICommand MoveCurrentToNext = new RoutedUICommand("Next", "MoveCurrentToNext", typeof(RadDataFormCommands));
        public static readonly RoutedUICommand MoveCurrentToPrevious = new RoutedUICommand("Previous", "MoveCurrentToPrevious", typeof(RadDataFormCommands));
    }

    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Color ? new SolidColorBrush((Color)value) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SolidColorBrush brush = value as SolidColorBrush;
            return brush == null ? DependencyProperty.UnsetValue : brush.Color;
        }
    }

    public class RadComboBox : ComboBox
    {
    }

    public partial class RadListBox : ListBox
    {
    }

    public class RadTabControl : TabControl
    {
        // Loads the selected tab's content afresh, as the Telerik control does: WPF's TabControl
        // keeps the shown content of a shared template and only swaps its data.
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            ContentPresenter host = GetTemplateChild("PART_SelectedContentHost") as ContentPresenter;
            host?.SetCurrentValue(ContentPresenter.ContentTemplateProperty, null);
            base.OnSelectionChanged(e);
            host?.SetCurrentValue(ContentPresenter.ContentTemplateProperty, SelectedContentTemplate);
        }
    }

    public class RadTabItem : TabItem
    {
    }

    public class RadRadialMenu : ItemsControl
    {
    }

    public class RadToggleSwitchButton : ToggleButton
    {
    }

    public class RadButton : Button
    {
    }

    /// <summary>
    /// Unlike Telerik's control, this stub has no WatermarkContent property. In Telerik's control,
    /// that text shows while the box is empty.
    /// </summary>
    public class RadWatermarkTextBox : TextBox
    {
    }

    public class RadDropDownButton : RadButton
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(RadDropDownButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register("DropDownContent", typeof(object), typeof(RadDropDownButton), new PropertyMetadata(null, (d, e) => ((RadDropDownButton)d).popup.Child = e.NewValue as UIElement ?? new ContentPresenter { Content = e.NewValue }));

        private readonly Popup popup;

        public RadDropDownButton()
        {
            popup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsOpen") { Source = this, Mode = BindingMode.TwoWay });
            popup.Opened += (s, e) => IsHitTestVisible = false;
            popup.Closed += (s, e) => IsHitTestVisible = true;
            AddLogicalChild(popup);
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return new object[] { Content, popup }.Where(c => c != null).GetEnumerator(); }
        }

        protected override void OnClick()
        {
            IsOpen = !IsOpen;
            base.OnClick();
        }
    }

    public class RadGlyph : TextBlock
    {
        public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register("Glyph", typeof(string), typeof(RadGlyph), new PropertyMetadata(null, (d, e) => ((RadGlyph)d).Text = (string)e.NewValue));

        public string Glyph
        {
            get { return (string)GetValue(GlyphProperty); }
            set { SetValue(GlyphProperty, value); }
        }
    }

    public class RadMenuItem : MenuItem
    {
        /// <summary>
        /// This is a plain CLR event, raised after the base MenuItem click handling. Only handlers
        /// attached on the item itself run. Telerik's RadMenuItem.Click is a routed event, so
        /// handlers on a parent element can also receive it there.
        /// </summary>
        public new event EventHandler<RadRoutedEventArgs> Click;

        protected override void OnClick()
        {
            base.OnClick();
            Click?.Invoke(this, new RadRoutedEventArgs(MenuItem.ClickEvent, this));
        }
    }

    public class RadContextMenu : ContextMenu
    {
        public static readonly new DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu), new PropertyMetadata(null, OnContextMenuChanged));

        private DependencyObject clickedSource;

        public new event EventHandler<RadRoutedEventArgs> Opened;
        public event EventHandler<RadRoutedEventArgs> Opening;

        public static RadContextMenu GetContextMenu(UIElement element)
        {
            return (RadContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(UIElement element, RadContextMenu menu)
        {
            element.SetValue(ContextMenuProperty, menu);
        }

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            ContextMenuService.SetContextMenu(element, (ContextMenu)e.NewValue);
            element.RemoveHandler(ContextMenuService.ContextMenuOpeningEvent, new ContextMenuEventHandler(OnElementContextMenuOpening));
            if (e.NewValue != null)
            {
                element.AddHandler(ContextMenuService.ContextMenuOpeningEvent, new ContextMenuEventHandler(OnElementContextMenuOpening));
            }
        }

        private static void OnElementContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            RadContextMenu menu = GetContextMenu((UIElement)sender);
            menu.clickedSource = e.OriginalSource as DependencyObject;
            RadRoutedEventArgs args = new RadRoutedEventArgs(ContextMenuService.ContextMenuOpeningEvent, menu);
            menu.Opening?.Invoke(menu, args);
            e.Handled = args.Handled;
        }

        public T GetClickedElement<T>() where T : DependencyObject
        {
            return clickedSource as T ?? clickedSource.ParentOfType<T>();
        }

        protected override void OnOpened(RoutedEventArgs e)
        {
            base.OnOpened(e);
            Opened?.Invoke(this, new RadRoutedEventArgs(ContextMenu.OpenedEvent, this));
        }
    }

    /// <summary>
    /// Only a date can be picked here, because this stub is a WPF DatePicker with a SelectedDate.
    /// Telerik's RadDateTimePicker also lets the user pick the time of day.
    /// </summary>
    public class RadDateTimePicker : DatePicker
    {
        public event SelectionChangedEventHandler SelectionChanged;

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            SelectionChanged?.Invoke(this, e);
        }
    }

    public class RadNumericUpDown : RangeBase
    {
        static RadNumericUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(typeof(RadNumericUpDown)));
            MaximumProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(double.MaxValue));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Value += e.Key == Key.Up ? SmallChange : -SmallChange;
                e.Handled = true;
            }
        }
    }

    public class RadAutoSuggestBox : ComboBox
    {
        public RadAutoSuggestBox()
        {
            IsEditable = true;
        }

        public event EventHandler<Telerik.Windows.Controls.AutoSuggestBox.TextChangedEventArgs> TextChanged;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TextProperty)
            {
                // The reason is inferred from focus. A change made while focus is outside the
                // control counts as programmatic. A change made with focus inside counts as
                // SuggestionChosen only when the text equals the selected item's string, and as
                // UserInput otherwise. So code that sets Text while the box has focus is reported
                // as UserInput, whereas Telerik reports ProgrammaticChange for text set from code.
                TextChangeReason reason = IsKeyboardFocusWithin ? (SelectedItem != null && Equals(Text, Convert.ToString(SelectedItem)) ? TextChangeReason.SuggestionChosen : TextChangeReason.UserInput) : TextChangeReason.ProgrammaticChange;
                TextChanged?.Invoke(this, new Telerik.Windows.Controls.AutoSuggestBox.TextChangedEventArgs(reason));
            }
        }
    }

    public class RadColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(RadColorPicker), new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadColorPicker)d).OnSelectedColorChanged()));
        public static readonly DependencyProperty MainPaletteProperty = DependencyProperty.Register("MainPalette", typeof(ColorPreset), typeof(RadColorPicker), new PropertyMetadata(ColorPreset.Office, (d, e) => ((RadColorPicker)d).FillPalette()));
        public static readonly DependencyProperty HeaderPaletteProperty = DependencyProperty.Register("HeaderPalette", typeof(ColorPreset), typeof(RadColorPicker), new PropertyMetadata(ColorPreset.Grayscale, (d, e) => ((RadColorPicker)d).FillPalette()));
        public static readonly DependencyProperty StandardPaletteProperty = DependencyProperty.Register("StandardPalette", typeof(ColorPreset), typeof(RadColorPicker), new PropertyMetadata(ColorPreset.Standard, (d, e) => ((RadColorPicker)d).FillPalette()));

        private static readonly Dictionary<ColorPreset, string[]> Palettes = new Dictionary<ColorPreset, string[]>
        {
            { ColorPreset.Office, new[] { "#FFFFFF", "#000000", "#EEECE1", "#1F497D", "#4F81BD", "#C0504D", "#9BBB59", "#8064A2", "#4BACC6", "#F79646" } },
            { ColorPreset.Standard, new[] { "#C00000", "#FF0000", "#FFC000", "#FFFF00", "#92D050", "#00B050", "#00B0F0", "#0070C0", "#002060", "#7030A0" } },
            { ColorPreset.Grayscale, new[] { "#000000", "#262626", "#404040", "#595959", "#7F7F7F", "#A6A6A6", "#BFBFBF", "#D9D9D9", "#F2F2F2", "#FFFFFF" } }
        };

        public RadColorPicker()
        {
            FillPalette();
        }

        public event EventHandler SelectedColorChanged;

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public ColorPreset MainPalette
        {
            get { return (ColorPreset)GetValue(MainPaletteProperty); }
            set { SetValue(MainPaletteProperty, value); }
        }

        public ColorPreset HeaderPalette
        {
            get { return (ColorPreset)GetValue(HeaderPaletteProperty); }
            set { SetValue(HeaderPaletteProperty, value); }
        }

        public ColorPreset StandardPalette
        {
            get { return (ColorPreset)GetValue(StandardPaletteProperty); }
            set { SetValue(StandardPaletteProperty, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is Color)
            {
                SelectedColor = (Color)SelectedItem;
            }
        }

        private void OnSelectedColorChanged()
        {
            if (!Equals(SelectedItem, SelectedColor))
            {
                SelectedItem = Items.Contains(SelectedColor) ? (object)SelectedColor : null;
            }
            SelectedColorChanged?.Invoke(this, EventArgs.Empty);
        }

        private void FillPalette()
        {
            // The three presets are merged, header palette first, into one flat list of items,
            // with duplicate colors dropped. Telerik's picker instead shows them as separate
            // palette sections.
            ItemsSource = new[] { HeaderPalette, MainPalette, StandardPalette }.SelectMany(p => Palettes[p])
                .Select(c => (Color)ColorConverter.ConvertFromString(c)).Distinct().ToList();
        }
    }

    public class RadDataForm : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(RadDataForm), new PropertyMetadata(null, (d, e) => ((RadDataForm)d).CurrentIndex = ((RadDataForm)d).Count > 0 ? 0 : -1));
        public static readonly DependencyProperty CurrentIndexProperty = DependencyProperty.Register("CurrentIndex", typeof(int), typeof(RadDataForm), new PropertyMetadata(-1, (d, e) => ((RadDataForm)d).OnCurrentIndexChanged()));
        /// <summary>
        /// This stub never reads this property and builds no field editors. Telerik's RadDataForm
        /// generates an editor for each of the item's properties when it is true.
        /// </summary>
        public static readonly DependencyProperty AutoGenerateFieldsProperty = DependencyProperty.Register("AutoGenerateFields", typeof(bool), typeof(RadDataForm), new PropertyMetadata(true));
        public static readonly DependencyProperty EditTemplateProperty = DependencyProperty.Register("EditTemplate", typeof(DataTemplate), typeof(RadDataForm), new PropertyMetadata(null, (d, e) => ((RadDataForm)d).OnCurrentIndexChanged()));
        /// <summary>
        /// This stub never reads this template. A newly added item is shown with EditTemplate, or
        /// ReadOnlyTemplate if that is null. Telerik's form uses this template for new items.
        /// </summary>
        public static readonly DependencyProperty NewItemTemplateProperty = DependencyProperty.Register("NewItemTemplate", typeof(DataTemplate), typeof(RadDataForm));
        public static readonly DependencyProperty ReadOnlyTemplateProperty = DependencyProperty.Register("ReadOnlyTemplate", typeof(DataTemplate), typeof(RadDataForm), new PropertyMetadata(null, (d, e) => ((RadDataForm)d).OnCurrentIndexChanged()));

        private object editedItem;
        private DataFormCommandProvider commandProvider;

        public RadDataForm()
        {
            foreach (RoutedUICommand command in new[] { RadDataFormCommands.CommitEdit, RadDataFormCommands.CancelEdit, RadDataFormCommands.Delete, RadDataFormCommands.AddNew, RadDataFormCommands.MoveCurrentToNext, RadDataFormCommands.MoveCurrentToPrevious })
            {
                CommandBindings.Add(new CommandBinding(command, (s, e) => (CommandProvider ?? new DataFormCommandProvider(this)).Execute(e.Command)));
            }
        }

        public event EventHandler<EventArgs> CurrentItemChanged;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int CurrentIndex
        {
            get { return (int)GetValue(CurrentIndexProperty); }
            set { SetValue(CurrentIndexProperty, value); }
        }

        public object CurrentItem
        {
            get { return Content; }
        }

        public bool AutoGenerateFields
        {
            get { return (bool)GetValue(AutoGenerateFieldsProperty); }
            set { SetValue(AutoGenerateFieldsProperty, value); }
        }

        public DataTemplate EditTemplate
        {
            get { return (DataTemplate)GetValue(EditTemplateProperty); }
            set { SetValue(EditTemplateProperty, value); }
        }

        public DataTemplate NewItemTemplate
        {
            get { return (DataTemplate)GetValue(NewItemTemplateProperty); }
            set { SetValue(NewItemTemplateProperty, value); }
        }

        public DataTemplate ReadOnlyTemplate
        {
            get { return (DataTemplate)GetValue(ReadOnlyTemplateProperty); }
            set { SetValue(ReadOnlyTemplateProperty, value); }
        }

        public DataFormCommandProvider CommandProvider
        {
            get { return commandProvider; }
            set
            {
                commandProvider = value;
                if (value != null)
                {
                    value.DataForm = this;
                }
            }
        }

        internal int Count
        {
            get { return ItemsSource == null ? 0 : ItemsSource.Cast<object>().Count(); }
        }

        public bool BeginEdit()
        {
            if (CurrentItem == null)
            {
                return false;
            }
            if (editedItem != CurrentItem)
            {
                editedItem = CurrentItem;
                (editedItem as IEditableObject)?.BeginEdit();
                ContentTemplate = EditTemplate ?? ReadOnlyTemplate;
            }
            return true;
        }

        /// <summary>
        /// This stub runs no validation, so the method always returns true. Telerik's form returns
        /// false when the item fails validation.
        /// </summary>
        public bool CommitEdit()
        {
            if (editedItem != null)
            {
                (editedItem as IEditableObject)?.EndEdit();
                editedItem = null;
            }
            return true;
        }

        public void CancelEdit()
        {
            if (editedItem != null)
            {
                (editedItem as IEditableObject)?.CancelEdit();
                editedItem = null;
            }
        }

        public void DeleteItem()
        {
            IList list = ItemsSource as IList;
            object item = CurrentItem;
            if (list == null || item == null)
            {
                return;
            }
            int index = CurrentIndex;
            editedItem = null;
            list.Remove(item);
            CurrentIndex = Math.Min(index, list.Count - 1);
            OnCurrentIndexChanged();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            foreach (DelegateCommandWrapper wrapper in (CommandProvider ?? new DataFormCommandProvider(this)).ProvideCommandsForKey(e))
            {
                if (wrapper.Command.CanExecute(wrapper.CommandParameter))
                {
                    wrapper.Command.Execute(wrapper.CommandParameter);
                    e.Handled = true;
                }
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            BeginEdit();
        }

        private void OnCurrentIndexChanged()
        {
            int index = CurrentIndex;
            object item = index >= 0 && index < Count ? ItemsSource.Cast<object>().ElementAt(index) : null;
            if (editedItem != null && editedItem != item)
            {
                CommitEdit();
            }
            ContentTemplate = editedItem != null ? EditTemplate ?? ReadOnlyTemplate : ReadOnlyTemplate ?? EditTemplate;
            if (!Equals(Content, item))
            {
                Content = item;
                CurrentItemChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
