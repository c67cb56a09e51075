/*
 * Keeps the Telerik numeric up-down's inner text box from taking keyboard focus until it is
 * clicked, and makes it unfocusable again once the control loses focus.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace GARLALIX
{
    public class CustomNumericUpDown : RadNumericUpDown
    {
        TextBox textBox;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must hold a TextBox named "textbox"; otherwise the cast or the next
            // line throws.
            this.textBox = (TextBox)base.GetTemplateChild("textbox");

            this.textBox.Focusable = false;
            this.textBox.IsHitTestVisible = true;

            // Passing true delivers the click even when the template has already marked it
            // handled.
            this.textBox.AddHandler(TextBox.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(this.OnPreviewTextBoxMouseLeftButtonDown), true);
        }

        private void OnPreviewTextBoxMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.textBox.Focusable = true;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            this.textBox.Focusable = false;
        }
    }
}
