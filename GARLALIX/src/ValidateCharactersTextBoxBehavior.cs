/*
 * Keeps a text box's text to one line of 128 pixels. Each edit is filtered to character codes 32
 * through 127 and the degree sign, cut at MaxLength characters or at the pixel limit, whichever
 * comes first, and written back. Widths come from App.CHAR_PIXELS plus one pixel of spacing per
 * character, and ValidatePaste applies the same rules to any string with a fixed 29-character
 * limit.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace GARLALIX
{
    public class ValidateCharactersTextBoxBehavior : Behavior<TextBox>
    {
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        /// <summary>
        /// The -1 default marks MaxLength as unset; OnAttached replaces any negative value with 29.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength",
                typeof(int), typeof(ValidateCharactersTextBoxBehavior),
                    new FrameworkPropertyMetadata(-1));

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.TextChanged += OnTextChanged;
            if (MaxLength < 0)
                MaxLength = 29;
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox AssociatedObject = sender as TextBox;
            int selectionStart = AssociatedObject.SelectionStart;

            StringBuilder builder = new StringBuilder(MaxLength);
            const byte maxPixel = 128;
            // Starting at -1 leaves out the spacing after the last character: widths 5 and 5 give
            // -1 + 6 + 6 = 11, that is 5 + 1 + 5.
            short pixelSum = -1;

            foreach (var ch in AssociatedObject.Text.ToCharArray())
            {
                if (builder.Length >= MaxLength)
                {
                    break;
                }

                if ((ch >= ' ' && ch <= 127) || ch == '°')
                {
                    // The width table must have entries up to the degree sign's code, 176.
                    pixelSum += (short)(App.CHAR_PIXELS[ch] + 1);
                    // The first character that overflows ends the text, and any narrower
                    // characters after it are dropped too.
                    if (pixelSum > maxPixel)
                        break;
                    builder.Append(ch);
                }
            }

            // Unhooked while writing back, since setting Text raises TextChanged again and would
            // re-enter this handler.
            AssociatedObject.TextChanged -= OnTextChanged;
            AssociatedObject.Text = builder.ToString();
            // The caret returns to its old index, clamped to the new length.
            AssociatedObject.SelectionStart =
                (selectionStart <= AssociatedObject.Text.Length) ? selectionStart : AssociatedObject.Text.Length;
            AssociatedObject.TextChanged += OnTextChanged;
        }

        public static string ValidatePaste(string value)
        {
            StringBuilder builder = new StringBuilder(29);
            const byte maxPixel = 128;
            short pixelSum = -1;

            foreach (var ch in value.ToCharArray())
            {
                if (builder.Length >= 29)
                {
                    break;
                }

                if ((ch >= ' ' && ch <= 127) || ch == '°')
                {
                    pixelSum += (short)(App.CHAR_PIXELS[ch] + 1);
                    if (pixelSum > maxPixel)
                        break;
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.TextChanged -= OnTextChanged;
        }
    }
}
