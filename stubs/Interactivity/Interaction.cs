// Stands in for System.Windows.Interactivity (Blend SDK): Interaction.Behaviors attached collection and its XAML namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            BehaviorCollection behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
