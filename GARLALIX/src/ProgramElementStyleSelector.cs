/*
 * Chooses the list item style for program elements: each item gets a new style based on the
 * DraggableItem resource of an open ProgramElementsDialog, with a text color set by the element's
 * type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using BRADEVAN;

namespace GARLALIX
{
    public class ProgramElementStyleSelector :
              StyleSelector
    {
        public override Style SelectStyle(object item,
            DependencyObject container)
        {
            // Items must implement IProgramElement or this cast throws.
            IProgramElement element = (IProgramElement)item;

            // With no such dialog open, null is returned and the list uses its default item style.
            Window window = Application.Current.Windows.OfType<ProgramElementsDialog>().FirstOrDefault();
            if (window == null)
                return null;

            // FindResource throws if the dialog has no DraggableItem resource.
            Style generatedStyle = new Style(typeof(ListBoxItem), (Style)window.FindResource("DraggableItem"));

            // The type checks run in this order and the first match wins; any other element type
            // keeps the base colors.
            if (element is Equipment)
            {
                generatedStyle.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(Color.FromRgb(44, 44, 44))));
            }
            else if (element is TiltSet)
            {
                generatedStyle.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(Color.FromRgb(0, 99, 0))));
            }
            else if (element is Checklist)
            {
                generatedStyle.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.Purple));
            }
            else if (element is CookingGroup)
            {
                generatedStyle.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.Firebrick));
            }
            else if (element is CoolingGroup)
            {
                generatedStyle.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.SteelBlue));
            }

            return generatedStyle;
        }
    }
}
