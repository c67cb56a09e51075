/*
 * Attached property that lets a Behaviors list be assigned to an element, then adds each of its
 * behaviors to that element's Interaction behavior collection.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace GARLALIX
{
    public static class SupplementaryInteraction
    {
        public static readonly DependencyProperty BehaviorsProperty =
                                 DependencyProperty.RegisterAttached("Behaviors",
                                 typeof(Behaviors), typeof(SupplementaryInteraction),
                                 new UIPropertyMetadata(null, OnPropertyBehaviorsChanged));

        public static Behaviors GetBehaviors(DependencyObject obj)
        {
            return (Behaviors)obj.GetValue(BehaviorsProperty);
        }

        public static void SetBehaviors(DependencyObject obj, Behaviors value)
        {
            obj.SetValue(BehaviorsProperty, value);
        }

        private static void OnPropertyBehaviorsChanged(DependencyObject d,
                     DependencyPropertyChangedEventArgs e)
        {
            var newValue = e.NewValue;
            // Setting null does nothing, and assigning another list adds its behaviors without
            // removing the earlier ones.
            if (newValue == null) return;
            var behaviors = Interaction.GetBehaviors(d);

            Behaviors collection = newValue as Behaviors;
            foreach (Behavior item in collection)
            {
                // If Interaction returns no collection, the behavior is skipped.
                behaviors?.Add(item);
            }
        }
    }
}
