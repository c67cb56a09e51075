/*
 * Restricts what a WPF TextBox can hold: on every text change the handler rebuilds the text,
 * keeping only characters from space to 127 and character 176, and stops once either the character
 * cap MaxLength or a summed pixel width of 122 would be exceeded. Each kept character adds its
 * width from App.CHAR_PIXELS plus one gap pixel. ValidatePaste applies the same filter to a given
 * string with a fixed cap of 28. Attaching subscribes the handler and, when MaxLength is still at
 * its -1 default, picks 28 or 29 from a global setting; detaching unsubscribes.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

using BRADEVAN;
namespace GARLALIX
{
    public class ValidateMultiAnswerTextBoxBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// A default of -1 marks the cap as unset so OnAttached can choose it; any value of zero or
        /// more set by the caller is kept.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(ValidateMultiAnswerTextBoxBehavior), new FrameworkPropertyMetadata(-1));

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.TextChanged += OnTextChanged;
            if (MaxLength < 0)
            {
                if (Repository.Instance.GlobalSettings.DownloadProcSymbols)
                {
                    MaxLength = 28;
                }
                else
                {
                    MaxLength = 29;
                }
            }
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            int selectionStart = textBox.SelectionStart;
            var sb = new StringBuilder(MaxLength);
            byte MAX_TEXT_LENGTH = 122; //5 pix per caratter + 1 pix spatiu intre caractere
            Int16 pixLength = -1;  //-1 => nu exista spatiu dupa ultimul caracter
            // Disallowed characters are skipped, but the first character that would push the width
            // past the limit ends the scan, dropping everything after it. For example, three
            // characters of width 5 give -1 + 3×6 = 17.
            foreach (char c in textBox.Text.ToCharArray())
            {
                if (sb.Length >= MaxLength) break;
                if ((c >= ' ' && c <= 127) || c == 176)
                {
                    pixLength += (Int16)(App.CHAR_PIXELS[c] + 1);
                    if (pixLength > MAX_TEXT_LENGTH) break;
                    sb.Append(c);
                }
            }
            // Unsubscribing while assigning Text keeps the assignment from re-entering this
            // handler; the caret is then clamped because the text may have shrunk.
            textBox.TextChanged -= OnTextChanged;
            textBox.Text = sb.ToString();
            textBox.SelectionStart = selectionStart <= textBox.Text.Length ? selectionStart : textBox.Text.Length;

            textBox.TextChanged += OnTextChanged;
        }

        public static string ValidatePaste(string value)
        {
            byte MaxLength = 28;
            var sb = new StringBuilder(MaxLength);
            byte MAX_TEXT_LENGTH = 122; //5 pix per caratter + 1 pix spatiu intre caractere
            Int16 pixLength = -1;  //-1 => nu exista spatiu dupa ultimul caracter
            foreach (char c in value.ToCharArray())
            {
                if (sb.Length >= MaxLength) break;
                if ((c >= ' ' && c <= 127) || c == 176)
                {
                    pixLength += (Int16)(App.CHAR_PIXELS[c] + 1);
                    if (pixLength > MAX_TEXT_LENGTH) break;
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.TextChanged -= OnTextChanged;
        }
    }
}
