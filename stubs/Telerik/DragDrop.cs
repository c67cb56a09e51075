// Stands in for Telerik UI for WPF (RadDragAndDropManager, the list box drag-drop behavior and TouchManager), carried on WPF drag-drop and manipulation events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop.Behaviors;

namespace Telerik.Windows.Controls.DragDrop
{
    public enum DragStatus
    {
        None,
        DragQuery,
        DragInProgress,
        DragComplete,
        DragCancel,
        DropDestinationQuery,
        DropSourceQuery,
        DropPossible,
        DropImpossible,
        DropComplete,
        DropCancel
    }

    public class DragDropOptions
    {
        public FrameworkElement Source { get; internal set; }

        public FrameworkElement Destination { get; internal set; }

        public DragStatus Status { get; internal set; }

        public Point CurrentDragPoint { get; internal set; }

        public object Payload { get; set; }

        /// <summary>
        /// The stub stores DragCue but never draws it while a drag runs, unlike Telerik's
        /// RadDragAndDropManager, which shows the cue next to the pointer during the drag.
        /// </summary>
        public object DragCue { get; set; }
    }

    public class DragDropEventArgs : RadRoutedEventArgs
    {
        public DragDropEventArgs(RoutedEvent routedEvent, object source, DragDropOptions options) : base(routedEvent, source)
        {
            Options = options;
        }

        public DragDropOptions Options { get; private set; }
    }

    public class DragDropQueryEventArgs : DragDropEventArgs
    {
        public DragDropQueryEventArgs(RoutedEvent routedEvent, object source, DragDropOptions options) : base(routedEvent, source, options)
        {
        }

        public bool? QueryResult { get; set; }
    }

    public class DragVisualCue : ContentControl
    {
    }

    public static class RadDragAndDropManager
    {
        public static readonly RoutedEvent DragQueryEvent = EventManager.RegisterRoutedEvent("DragQuery", RoutingStrategy.Bubble, typeof(EventHandler<DragDropQueryEventArgs>), typeof(RadDragAndDropManager));
        public static readonly RoutedEvent DragInfoEvent = EventManager.RegisterRoutedEvent("DragInfo", RoutingStrategy.Bubble, typeof(EventHandler<DragDropEventArgs>), typeof(RadDragAndDropManager));
        public static readonly RoutedEvent DropQueryEvent = EventManager.RegisterRoutedEvent("DropQuery", RoutingStrategy.Bubble, typeof(EventHandler<DragDropQueryEventArgs>), typeof(RadDragAndDropManager));
        public static readonly RoutedEvent DropInfoEvent = EventManager.RegisterRoutedEvent("DropInfo", RoutingStrategy.Bubble, typeof(EventHandler<DragDropEventArgs>), typeof(RadDragAndDropManager));
        public static readonly DependencyProperty AllowDragProperty = DependencyProperty.RegisterAttached("AllowDrag", typeof(bool), typeof(RadDragAndDropManager), new PropertyMetadata(false, OnAllowDragChanged));
        public static readonly DependencyProperty AllowDropProperty = DependencyProperty.RegisterAttached("AllowDrop", typeof(bool), typeof(RadDragAndDropManager), new PropertyMetadata(false, OnAllowDropChanged));

        private static Point? pressPoint;
        private static DragDropOptions current;

        public static bool GetAllowDrag(DependencyObject element)
        {
            return (bool)element.GetValue(AllowDragProperty);
        }

        public static void SetAllowDrag(DependencyObject element, bool value)
        {
            element.SetValue(AllowDragProperty, value);
        }

        public static bool GetAllowDrop(DependencyObject element)
        {
            return (bool)element.GetValue(AllowDropProperty);
        }

        public static void SetAllowDrop(DependencyObject element, bool value)
        {
            element.SetValue(AllowDropProperty, value);
        }

        public static DragVisualCue GenerateVisualCue(FrameworkElement source)
        {
            return new DragVisualCue { Width = source.ActualWidth, Height = source.ActualHeight, DataContext = source.DataContext };
        }

        private static void OnAllowDragChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null)
            {
                return;
            }
            element.PreviewMouseLeftButtonDown -= OnPress;
            element.PreviewMouseMove -= OnMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += OnPress;
                element.PreviewMouseMove += OnMove;
            }
        }

        private static void OnAllowDropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null)
            {
                return;
            }
            element.AllowDrop = (bool)e.NewValue;
            element.DragOver -= OnDragOver;
            element.Drop -= OnDrop;
            if ((bool)e.NewValue)
            {
                element.DragOver += OnDragOver;
                element.Drop += OnDrop;
            }
        }

        private static void OnPress(object sender, MouseButtonEventArgs e)
        {
            pressPoint = e.GetPosition(null);
        }

        private static void OnMove(object sender, MouseEventArgs e)
        {
            FrameworkElement source = sender as FrameworkElement;
            if (source == null || current != null || pressPoint == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Vector moved = e.GetPosition(null) - pressPoint.Value;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            pressPoint = null;
            e.Handled = true;
            DragDropOptions options = new DragDropOptions { Source = source, Status = DragStatus.DragQuery, CurrentDragPoint = e.GetPosition(Window.GetWindow(source)) };
            DragDropQueryEventArgs query = new DragDropQueryEventArgs(DragQueryEvent, source, options);
            source.RaiseEvent(query);
            if (query.QueryResult != true)
            {
                return;
            }
            current = options;
            options.Status = DragStatus.DragInProgress;
            source.RaiseEvent(new DragDropEventArgs(DragInfoEvent, source, options));
            try
            {
                DragDropEffects result = System.Windows.DragDrop.DoDragDrop(source, new DataObject(typeof(DragDropOptions), options), DragDropEffects.Move);
                if (result == DragDropEffects.None && options.Destination != null)
                {
                    options.Status = DragStatus.DropCancel;
                    options.Destination.RaiseEvent(new DragDropEventArgs(DropInfoEvent, options.Destination, options));
                }
                options.Status = result == DragDropEffects.None ? DragStatus.DragCancel : DragStatus.DragComplete;
                source.RaiseEvent(new DragDropEventArgs(DragInfoEvent, source, options));
            }
            finally
            {
                current = null;
            }
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            FrameworkElement destination = sender as FrameworkElement;
            if (e.Handled || current == null || destination == null)
            {
                return;
            }
            e.Handled = true;
            DragDropOptions options = current;
            options.CurrentDragPoint = e.GetPosition(Window.GetWindow(destination));
            if (options.Destination != null && options.Destination != destination && options.Status == DragStatus.DropPossible)
            {
                options.Status = DragStatus.DropImpossible;
                options.Destination.RaiseEvent(new DragDropEventArgs(DropInfoEvent, options.Destination, options));
            }
            options.Destination = destination;
            options.Status = DragStatus.DropDestinationQuery;
            DragDropQueryEventArgs query = new DragDropQueryEventArgs(DropQueryEvent, destination, options);
            destination.RaiseEvent(query);
            options.Status = query.QueryResult == true ? DragStatus.DropPossible : DragStatus.DropImpossible;
            destination.RaiseEvent(new DragDropEventArgs(DropInfoEvent, destination, options));
            e.Effects = query.QueryResult == true ? DragDropEffects.Move : DragDropEffects.None;
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            FrameworkElement destination = sender as FrameworkElement;
            if (e.Handled || current == null || destination == null)
            {
                return;
            }
            e.Handled = true;
            DragDropOptions options = current;
            if (options.Status != DragStatus.DropPossible || options.Destination != destination)
            {
                e.Effects = DragDropEffects.None;
                return;
            }
            options.Status = DragStatus.DropComplete;
            destination.RaiseEvent(new DragDropEventArgs(DropInfoEvent, destination, options));
            e.Effects = DragDropEffects.Move;
        }
    }
}

namespace Telerik.Windows.DragDrop.Behaviors
{
    public class DragDropState
    {
        public IEnumerable DraggedItems { get; set; }

        public IList SourceItemsSource { get; set; }

        public IList DestinationItemsSource { get; set; }

        public int InsertIndex { get; set; }

        public bool IsSameControl
        {
            get { return SourceItemsSource == DestinationItemsSource; }
        }
    }

    public class ListBoxDragDropBehavior
    {
        public virtual bool CanDrop(DragDropState state)
        {
            return state.DestinationItemsSource != null && !state.DestinationItemsSource.IsReadOnly && !state.DestinationItemsSource.IsFixedSize;
        }

        public virtual void Drop(DragDropState state)
        {
            int index = Math.Max(0, Math.Min(state.InsertIndex, state.DestinationItemsSource.Count));
            foreach (object item in state.DraggedItems.Cast<object>().ToList())
            {
                int oldIndex = state.DestinationItemsSource.IndexOf(item);
                if (oldIndex >= 0)
                {
                    state.DestinationItemsSource.RemoveAt(oldIndex);
                    if (oldIndex < index)
                    {
                        index--;
                    }
                }
                state.DestinationItemsSource.Insert(index++, item);
            }
        }

        public virtual void DragDropCompleted(DragDropState state)
        {
            if (!state.IsSameControl && state.SourceItemsSource != null)
            {
                foreach (object item in state.DraggedItems.Cast<object>().ToList())
                {
                    state.SourceItemsSource.Remove(item);
                }
            }
        }
    }
}

namespace Telerik.Windows.Controls
{
    public partial class RadListBox
    {
        public static readonly DependencyProperty DragDropBehaviorProperty = DependencyProperty.Register("DragDropBehavior", typeof(ListBoxDragDropBehavior), typeof(RadListBox), new PropertyMetadata(null, (d, e) => ((RadListBox)d).AllowDrop = e.NewValue != null));

        private Point? dragStart;

        public ListBoxDragDropBehavior DragDropBehavior
        {
            get { return (ListBoxDragDropBehavior)GetValue(DragDropBehaviorProperty); }
            set { SetValue(DragDropBehaviorProperty, value); }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            dragStart = e.GetPosition(this);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            ListBoxItem container = (e.OriginalSource as DependencyObject).ParentOfType<ListBoxItem>();
            if (DragDropBehavior == null || dragStart == null || e.LeftButton != MouseButtonState.Pressed || container == null
                || (e.GetPosition(this) - dragStart.Value).Length < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            dragStart = null;
            List<object> dragged = SelectedItems.Cast<object>().ToList();
            object under = ItemContainerGenerator.ItemFromContainer(container);
            if (!dragged.Contains(under))
            {
                dragged = new List<object> { under };
            }
            DragDropState state = new DragDropState { DraggedItems = dragged, SourceItemsSource = ItemsSource as IList ?? Items };
            if (System.Windows.DragDrop.DoDragDrop(this, new DataObject(typeof(DragDropState), state), DragDropEffects.Move) != DragDropEffects.None)
            {
                DragDropBehavior.DragDropCompleted(state);
            }
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            DragDropState state = Prepare(e);
            e.Effects = state != null && DragDropBehavior.CanDrop(state) ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            DragDropState state = Prepare(e);
            if (state != null && DragDropBehavior.CanDrop(state))
            {
                DragDropBehavior.Drop(state);
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private DragDropState Prepare(DragEventArgs e)
        {
            DragDropState state = e.Data.GetData(typeof(DragDropState)) as DragDropState;
            if (state == null || DragDropBehavior == null)
            {
                return null;
            }
            ListBoxItem container = (e.OriginalSource as DependencyObject).ParentOfType<ListBoxItem>();
            state.DestinationItemsSource = ItemsSource as IList ?? Items;
            state.InsertIndex = container == null ? Items.Count : ItemContainerGenerator.IndexFromContainer(container);
            return state;
        }
    }
}

namespace Telerik.Windows.Input.Touch
{
    public delegate void TouchEventHandler(object sender, TouchEventArgs args);

    public delegate void SwipeEventHandler(object sender, SwipeEventArgs args);

    public delegate void SwipeInertiaEventHandler(object sender, SwipeInertiaEventArgs args);

    public class TouchEventArgs : RadRoutedEventArgs
    {
        public TouchEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }

    public class SwipeEventArgs : TouchEventArgs
    {
        public SwipeEventArgs(RoutedEvent routedEvent, object source, Vector change) : base(routedEvent, source)
        {
            HorizontalChange = change.X;
            VerticalChange = change.Y;
        }

        public double HorizontalChange { get; private set; }

        public double VerticalChange { get; private set; }
    }

    public class SwipeInertiaEventArgs : SwipeEventArgs
    {
        public SwipeInertiaEventArgs(RoutedEvent routedEvent, object source, Vector change) : base(routedEvent, source, change)
        {
        }
    }

    public static class TouchManager
    {
        public static readonly RoutedEvent SwipeStartedEvent = Register("SwipeStarted", typeof(TouchEventHandler));
        public static readonly RoutedEvent SwipeEvent = Register("Swipe", typeof(SwipeEventHandler));
        public static readonly RoutedEvent SwipeFinishedEvent = Register("SwipeFinished", typeof(TouchEventHandler));
        public static readonly RoutedEvent SwipeInertiaStartedEvent = Register("SwipeInertiaStarted", typeof(TouchEventHandler));
        public static readonly RoutedEvent SwipeInertiaEvent = Register("SwipeInertia", typeof(SwipeInertiaEventHandler));
        public static readonly RoutedEvent SwipeInertiaFinishedEvent = Register("SwipeInertiaFinished", typeof(TouchEventHandler));

        private static readonly DependencyProperty IsTrackedProperty = DependencyProperty.RegisterAttached("IsTracked", typeof(bool), typeof(TouchManager));

        public static void AddSwipeStartedEventHandler(UIElement element, TouchEventHandler handler, bool handledEventsToo)
        {
            Add(element, SwipeStartedEvent, handler, handledEventsToo);
        }

        public static void AddSwipeEventHandler(UIElement element, SwipeEventHandler handler, bool handledEventsToo)
        {
            Add(element, SwipeEvent, handler, handledEventsToo);
        }

        public static void AddSwipeFinishedEventHandler(UIElement element, TouchEventHandler handler, bool handledEventsToo)
        {
            Add(element, SwipeFinishedEvent, handler, handledEventsToo);
        }

        public static void AddSwipeInertiaStartedEventHandler(UIElement element, TouchEventHandler handler, bool handledEventsToo)
        {
            Add(element, SwipeInertiaStartedEvent, handler, handledEventsToo);
        }

        public static void AddSwipeInertiaEventHandler(UIElement element, SwipeInertiaEventHandler handler, bool handledEventsToo)
        {
            Add(element, SwipeInertiaEvent, handler, handledEventsToo);
        }

        public static void AddSwipeInertiaFinishedEventHandler(UIElement element, TouchEventHandler handler, bool handledEventsToo)
        {
            Add(element, SwipeInertiaFinishedEvent, handler, handledEventsToo);
        }

        private static RoutedEvent Register(string name, Type handlerType)
        {
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, handlerType, typeof(TouchManager));
        }

        private static void Add(UIElement element, RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            element.AddHandler(routedEvent, handler, handledEventsToo);
            if ((bool)element.GetValue(IsTrackedProperty))
            {
                return;
            }
            element.SetValue(IsTrackedProperty, true);
            element.IsManipulationEnabled = true;
            bool inertial = false;
            element.ManipulationStarted += (s, e) =>
            {
                inertial = false;
                element.RaiseEvent(new TouchEventArgs(SwipeStartedEvent, element));
            };
            element.ManipulationDelta += (s, e) =>
            {
                element.RaiseEvent(e.IsInertial
                    ? new SwipeInertiaEventArgs(SwipeInertiaEvent, element, e.DeltaManipulation.Translation)
                    : new SwipeEventArgs(SwipeEvent, element, e.DeltaManipulation.Translation));
            };
            element.ManipulationInertiaStarting += (s, e) =>
            {
                inertial = true;
                e.TranslationBehavior.DesiredDeceleration = 0.001;
                element.RaiseEvent(new TouchEventArgs(SwipeFinishedEvent, element));
                element.RaiseEvent(new TouchEventArgs(SwipeInertiaStartedEvent, element));
            };
            element.ManipulationCompleted += (s, e) =>
            {
                element.RaiseEvent(new TouchEventArgs(inertial ? SwipeInertiaFinishedEvent : SwipeFinishedEvent, element));
            };
        }
    }
}
