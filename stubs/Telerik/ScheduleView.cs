// Stands in for Telerik UI for WPF (RadScheduleView and its appointments). It draws the visible month as a grid of days
// (template in Themes/Generic.xaml), each with its day number and its appointments' subjects; a click selects the day or
// the appointment, a double-click opens the edit dialog of an appointment or creates one on the day, and the previous
// and next buttons move the month.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls.ScheduleView;

namespace Telerik.Windows.Controls.ScheduleView
{
    public interface IOccurrence
    {
        DateTime Start { get; set; }
        DateTime End { get; set; }
    }

    [Serializable]
    public class Appointment : ViewModelBase, IOccurrence
    {
        private DateTime start;
        private DateTime end;
        private string subject;

        public DateTime Start
        {
            get { return start; }
            set
            {
                if (start != value)
                {
                    start = value;
                    OnPropertyChanged("Start");
                }
            }
        }

        public DateTime End
        {
            get { return end; }
            set
            {
                if (end != value)
                {
                    end = value;
                    OnPropertyChanged("End");
                }
            }
        }

        public string Subject
        {
            get { return subject; }
            set
            {
                if (subject != value)
                {
                    subject = value;
                    OnPropertyChanged("Subject");
                }
            }
        }

        public override string ToString()
        {
            return subject;
        }
    }

    public class Slot
    {
        public Slot(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }

    public class TimerRulerItemProxy
    {
        public TimerRulerItemProxy(DateTime dateTime)
        {
            DateTime = dateTime;
        }

        public DateTime DateTime { get; private set; }

        public override string ToString()
        {
            return DateTime.Day.ToString(CultureInfo.CurrentCulture);
        }
    }

    public enum DialogType
    {
        AppointmentDialog,
        ConfirmationDialog
    }

    public interface IScheduleViewDialogHost
    {
        bool? DialogResult { get; }

        void Show(bool isModal);

        void Close();
    }

    public interface IScheduleViewDialogHostFactory
    {
        IScheduleViewDialogHost CreateNew(ScheduleViewBase scheduleView, DialogType dialogType);
    }

    public class ScheduleViewDialogHostFactory : IScheduleViewDialogHostFactory
    {
        protected virtual IScheduleViewDialogHost CreateNew(ScheduleViewBase scheduleView, DialogType dialogType)
        {
            return new SchedulerWindow { Content = new SchedulerDialog { DataContext = scheduleView.EditedAppointment } };
        }

        IScheduleViewDialogHost IScheduleViewDialogHostFactory.CreateNew(ScheduleViewBase scheduleView, DialogType dialogType)
        {
            return CreateNew(scheduleView, dialogType);
        }
    }

    public class SchedulerWindow : RadWindow, IScheduleViewDialogHost
    {
    }

    public class AppointmentEventArgs : RadRoutedEventArgs
    {
        public AppointmentEventArgs(object appointment)
        {
            Appointment = appointment;
        }

        public object Appointment { get; private set; }

        public bool Cancel { get; set; }
    }

    public class AppointmentCreatingEventArgs : AppointmentEventArgs
    {
        public AppointmentCreatingEventArgs(object appointment) : base(appointment)
        {
        }
    }

    public class AppointmentCreatedEventArgs : AppointmentEventArgs
    {
        public AppointmentCreatedEventArgs(object appointment) : base(appointment)
        {
        }
    }

    public class AppointmentDeletingEventArgs : AppointmentEventArgs
    {
        public AppointmentDeletingEventArgs(object appointment) : base(appointment)
        {
        }
    }

    public class AppointmentEditingEventArgs : AppointmentEventArgs
    {
        public AppointmentEditingEventArgs(object appointment) : base(appointment)
        {
        }
    }

    public class AppointmentSavingEventArgs : AppointmentEventArgs
    {
        public AppointmentSavingEventArgs(object appointment) : base(appointment)
        {
        }
    }

    public class ShowDialogEventArgs : AppointmentEventArgs
    {
        public ShowDialogEventArgs(object appointment, DialogType dialogType) : base(appointment)
        {
            DialogType = dialogType;
        }

        public DialogType DialogType { get; private set; }
    }

    public class ScheduleViewBase : Control
    {
        public static readonly DependencyProperty AppointmentsSourceProperty = DependencyProperty.Register("AppointmentsSource", typeof(IEnumerable), typeof(ScheduleViewBase), new PropertyMetadata(null, (d, e) => ((ScheduleViewBase)d).OnAppointmentsSourceChanged(e.OldValue as INotifyCollectionChanged, e.NewValue as INotifyCollectionChanged)));
        public static readonly DependencyProperty SelectedSlotProperty = DependencyProperty.Register("SelectedSlot", typeof(Slot), typeof(ScheduleViewBase));
        /// <summary>
        /// The stub only stores ActiveViewDefinition for ScheduleViewStyleSelector to read and
        /// always draws a month grid, unlike Telerik's RadScheduleView, whose layout follows the
        /// active view definition.
        /// </summary>
        public static readonly DependencyProperty ActiveViewDefinitionProperty = DependencyProperty.Register("ActiveViewDefinition", typeof(ViewDefinitionBase), typeof(ScheduleViewBase));
        public static readonly DependencyProperty DialogHostFactoryProperty = DependencyProperty.Register("DialogHostFactory", typeof(IScheduleViewDialogHostFactory), typeof(ScheduleViewBase));

        private readonly List<IOccurrence> selectedAppointments = new List<IOccurrence>();
        private bool editingNew;
        private DateTime visibleStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        private Panel daysHost;
        private TextBlock monthTitle;

        public event EventHandler<AppointmentCreatingEventArgs> AppointmentCreating;
        public event EventHandler<AppointmentCreatedEventArgs> AppointmentCreated;
        public event EventHandler<AppointmentDeletingEventArgs> AppointmentDeleting;
        public event EventHandler<AppointmentEditingEventArgs> AppointmentEditing;
        public event EventHandler<AppointmentSavingEventArgs> AppointmentSaving;
        public event EventHandler<ShowDialogEventArgs> ShowDialog;
        public event EventHandler VisibleRangeChanged;

        public IEnumerable AppointmentsSource
        {
            get { return (IEnumerable)GetValue(AppointmentsSourceProperty); }
            set { SetValue(AppointmentsSourceProperty, value); }
        }

        public Slot SelectedSlot
        {
            get { return (Slot)GetValue(SelectedSlotProperty); }
            set
            {
                SetValue(SelectedSlotProperty, value);
                ShowMonth(value == null ? visibleStart : new DateTime(value.Start.Year, value.Start.Month, 1));
                MarkSelectedDay();
            }
        }

        public ViewDefinitionBase ActiveViewDefinition
        {
            get { return (ViewDefinitionBase)GetValue(ActiveViewDefinitionProperty); }
            set { SetValue(ActiveViewDefinitionProperty, value); }
        }

        public IScheduleViewDialogHostFactory DialogHostFactory
        {
            get { return (IScheduleViewDialogHostFactory)GetValue(DialogHostFactoryProperty); }
            set { SetValue(DialogHostFactoryProperty, value); }
        }

        public IList<IOccurrence> SelectedAppointments
        {
            get { return selectedAppointments; }
        }

        internal object EditedAppointment { get; private set; }

        public object CreateNew()
        {
            Type itemType = AppointmentsSource == null ? null : AppointmentsSource.GetType().GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GetGenericArguments()[0]).FirstOrDefault(t => !t.IsAbstract && !t.IsInterface);
            IOccurrence appointment = (IOccurrence)Activator.CreateInstance(itemType ?? typeof(Appointment));
            if (SelectedSlot != null)
            {
                appointment.Start = SelectedSlot.Start;
                appointment.End = SelectedSlot.End;
            }
            AppointmentCreatingEventArgs args = new AppointmentCreatingEventArgs(appointment);
            AppointmentCreating?.Invoke(this, args);
            if (args.Cancel)
            {
                return null;
            }
            EditedAppointment = appointment;
            editingNew = true;
            return appointment;
        }

        public bool BeginEdit(object appointment)
        {
            if (EditedAppointment != null && !Commit())
            {
                return false;
            }
            AppointmentEditingEventArgs args = new AppointmentEditingEventArgs(appointment);
            AppointmentEditing?.Invoke(this, args);
            if (args.Cancel)
            {
                return false;
            }
            EditedAppointment = appointment;
            editingNew = false;
            return true;
        }

        public bool Commit()
        {
            object appointment = EditedAppointment;
            if (appointment == null)
            {
                return false;
            }
            AppointmentSavingEventArgs args = new AppointmentSavingEventArgs(appointment);
            AppointmentSaving?.Invoke(this, args);
            if (args.Cancel)
            {
                return false;
            }
            EditedAppointment = null;
            if (editingNew)
            {
                editingNew = false;
                IList list = AppointmentsSource as IList;
                if (list != null)
                {
                    list.Add(appointment);
                }
                AppointmentCreated?.Invoke(this, new AppointmentCreatedEventArgs(appointment));
            }
            return true;
        }

        public bool Cancel()
        {
            bool wasEditing = EditedAppointment != null;
            EditedAppointment = null;
            editingNew = false;
            return wasEditing;
        }

        public bool Delete(object appointment)
        {
            AppointmentDeletingEventArgs args = new AppointmentDeletingEventArgs(appointment);
            AppointmentDeleting?.Invoke(this, args);
            IList list = AppointmentsSource as IList;
            if (args.Cancel || list == null || !list.Contains(appointment))
            {
                return false;
            }
            list.Remove(appointment);
            selectedAppointments.Remove(appointment as IOccurrence);
            return true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            daysHost = GetTemplateChild("PART_Days") as Panel;
            monthTitle = GetTemplateChild("PART_Title") as TextBlock;
            ((ButtonBase)GetTemplateChild("PART_Previous")).Click += (s, e) => ShowMonth(visibleStart.AddMonths(-1));
            ((ButtonBase)GetTemplateChild("PART_Next")).Click += (s, e) => ShowMonth(visibleStart.AddMonths(1));
            ShowAppointments();
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            AppointmentItem item = (e.OriginalSource as DependencyObject).ParentOfType<AppointmentItem>();
            selectedAppointments.Clear();
            if (item != null && item.Appointment is IOccurrence)
            {
                selectedAppointments.Add((IOccurrence)item.Appointment);
            }
            TimerRulerItemProxy day = DayAt(e.OriginalSource);
            if (day != null)
            {
                SelectedSlot = new Slot(day.DateTime, day.DateTime.AddDays(1));
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            AppointmentItem item = (e.OriginalSource as DependencyObject).ParentOfType<AppointmentItem>();
            object appointment = item == null ? (DayAt(e.OriginalSource) == null ? null : CreateNew()) : BeginEdit(item.Appointment) ? item.Appointment : null;
            if (appointment == null)
            {
                return;
            }
            ShowDialogEventArgs args = new ShowDialogEventArgs(appointment, DialogType.AppointmentDialog);
            ShowDialog?.Invoke(this, args);
            if (args.Cancel)
            {
                Cancel();
                return;
            }
            IScheduleViewDialogHost host = (DialogHostFactory ?? new ScheduleViewDialogHostFactory()).CreateNew(this, DialogType.AppointmentDialog);
            host.Show(true);
            if (host.DialogResult != true || !Commit())
            {
                Cancel();
            }
        }

        private static TimerRulerItemProxy DayAt(object source)
        {
            FrameworkElement element = source as FrameworkElement ?? (source as DependencyObject).ParentOfType<FrameworkElement>();
            return element == null ? null : element.DataContext as TimerRulerItemProxy;
        }

        private void OnAppointmentsSourceChanged(INotifyCollectionChanged old, INotifyCollectionChanged current)
        {
            if (old != null)
            {
                old.CollectionChanged -= OnAppointmentsChanged;
            }
            if (current != null)
            {
                current.CollectionChanged += OnAppointmentsChanged;
            }
            ShowAppointments();
        }

        private void OnAppointmentsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowAppointments();
        }

        private void ShowMonth(DateTime start)
        {
            if (start != visibleStart)
            {
                visibleStart = start;
                ShowAppointments();
                VisibleRangeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ShowAppointments()
        {
            if (daysHost == null)
            {
                return;
            }
            DateTime visibleEnd = visibleStart.AddMonths(1);
            List<IOccurrence> shown = AppointmentsSource == null ? new List<IOccurrence>() : AppointmentsSource.OfType<IOccurrence>().Where(o => o.Start < visibleEnd && o.End >= visibleStart).OrderBy(o => o.Start).ToList();
            DateTimeFormatInfo format = CultureInfo.CurrentCulture.DateTimeFormat;
            monthTitle.Text = visibleStart.ToString("Y", format);
            daysHost.Children.Clear();
            for (int i = 0; i < 7; i++)
            {
                daysHost.Children.Add(new TextBlock { Text = format.AbbreviatedDayNames[((int)format.FirstDayOfWeek + i) % 7], HorizontalAlignment = HorizontalAlignment.Center });
            }
            for (DateTime day = visibleStart.AddDays(-(((int)visibleStart.DayOfWeek - (int)format.FirstDayOfWeek + 7) % 7)); day < visibleEnd; day = day.AddDays(1))
            {
                if (day < visibleStart)
                {
                    daysHost.Children.Add(new Border());
                    continue;
                }
                TimerRulerItemProxy proxy = new TimerRulerItemProxy(day);
                StackPanel content = new StackPanel();
                content.Children.Add(new TimeRulerMonthViewItem { Content = proxy, FontWeight = FontWeights.Bold });
                foreach (IOccurrence occurrence in shown.Where(o => o.Start < day.AddDays(1) && (o.End > day || o.Start >= day)))
                {
                    AppointmentItem item = new AppointmentItem { DataContext = occurrence };
                    item.SetBinding(ContentControl.ContentProperty, "Subject");
                    content.Children.Add(item);
                }
                daysHost.Children.Add(new Border { Child = content, DataContext = proxy, MinHeight = 60, BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 0, 1, 1) });
            }
            MarkSelectedDay();
        }

        private void MarkSelectedDay()
        {
            foreach (Border cell in daysHost == null ? new Border[0] : daysHost.Children.OfType<Border>())
            {
                TimerRulerItemProxy day = cell.DataContext as TimerRulerItemProxy;
                cell.Background = day != null && SelectedSlot != null && day.DateTime == SelectedSlot.Start.Date ? Brushes.LightBlue : Brushes.White;
            }
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadScheduleView : ScheduleViewBase
    {
        static RadScheduleView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadScheduleView), new FrameworkPropertyMetadata(typeof(RadScheduleView)));
        }
    }

    /// <summary>
    /// Empty in this stub, unlike Telerik's ViewDefinitionBase, which carries view settings such as
    /// the number of visible days.
    /// </summary>
    public class ViewDefinitionBase : DependencyObject
    {
    }

    public class ScheduleViewStyleSelector : StyleSelector
    {
        public virtual Style SelectStyle(object item, DependencyObject container, ViewDefinitionBase activeViewDefinition)
        {
            return base.SelectStyle(item, container);
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            ScheduleViewBase view = container.ParentOfType<ScheduleViewBase>();
            return SelectStyle(item, container, view == null ? null : view.ActiveViewDefinition);
        }
    }

    public class AppointmentItem : ContentControl
    {
        public object Appointment
        {
            get { return DataContext; }
        }
    }

    public class TimeRulerMonthViewItem : ContentControl
    {
    }

    public class SchedulerDialog : ContentControl
    {
        static SchedulerDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SchedulerDialog), new FrameworkPropertyMetadata(typeof(SchedulerDialog)));
        }

        public SchedulerDialog()
        {
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) => Close(((Button)e.OriginalSource).IsDefault)));
        }

        private void Close(bool save)
        {
            if (save)
            {
                this.ChildrenOfType<TextBox>().ToList().ForEach(box => box.GetBindingExpression(TextBox.TextProperty).UpdateSource());
            }
            RadWindow window = this.ParentOfType<RadWindow>();
            window.DialogResult = save;
            window.Close();
        }
    }

    public class RadWindow : ContentControl
    {
        private Window host;

        public bool? DialogResult { get; set; }

        public void Show(bool isModal)
        {
            host = new Window { Content = this, SizeToContent = SizeToContent.WidthAndHeight };
            host.Closed += (s, e) => host.Content = null;
            if (isModal)
            {
                host.ShowDialog();
            }
            else
            {
                host.Show();
            }
        }

        public void Close()
        {
            if (host != null)
            {
                host.Close();
            }
        }
    }
}
