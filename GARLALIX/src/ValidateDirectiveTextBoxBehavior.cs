/*
 * Keeps a text box's text within six rows of 128 pixels, laid out word by word. Each edit splits
 * the text at spaces, drops empty pieces, and filters each word to codes 32 through 127, the
 * degree sign, ≤ and ≥. The text is then rebuilt with one space after each word while under
 * MaxLength (135 unless set), so untruncated text ends in a space. Rows one to five wrap whole
 * words, and the sixth row cuts a word at the first character that overflows. ValidatePaste lays
 * out any string the same way with a fixed 135-character limit.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Controls;
using System.Text;

namespace GARLALIX
{
    public class ValidateDirectiveTextBoxBehavior : Behavior<TextBox>
    {
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength",
                typeof(int), typeof(ValidateDirectiveTextBoxBehavior),
                    new FrameworkPropertyMetadata(-1));

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.TextChanged += OnTextChanged;
            if (MaxLength < 0)
                MaxLength = 135;
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox AssociatedObject = sender as TextBox;
            int selectionStart = AssociatedObject.SelectionStart;

            StringBuilder builder = new StringBuilder(MaxLength);

            const byte maxRowPixel = 128;
            const byte maxRowCount = 6;
            // rowIndex counts rows from 1, and rowPixelSum starts at -1 so a row's width leaves
            // out the spacing after its last character.
            byte rowIndex = 1;
            short rowPixelSum = -1;

            // Set when the sixth row overflows mid-word, so the next word's turn ends the loop.
            bool shorter = false;

            foreach (var word in AssociatedObject.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // On stopping, the final character is dropped; after a sixth-row cut, that is the
                // space appended behind the cut word when there was room for it.
                if ((builder.Length >= MaxLength) || shorter)
                {
                    builder.Remove(builder.Length - 1, 1);
                    break;
                }

                // On rows one to five the whole word is appended first, and then its width decides
                // whether it stays on this row or opens the next.
                if (rowIndex < maxRowCount)
                {
                    short wordPixelSum = 0;

                    foreach (var ch in word.ToCharArray())
                    {
                        if (builder.Length >= MaxLength)
                        {
                            break;
                        }

                        // ≤ and ≥ count 4 pixels including spacing, and every other kept character
                        // uses its table width plus one; ch >= '≤' catches both, because '≥'
                        // follows '≤' and the degree sign sorts below them.
                        if ((ch >= ' ' && ch <= 127) || ch == '°' || ch == '≤' || ch == '≥')
                        {
                            builder.Append(ch);
                            wordPixelSum +=
                                (short)(ch >= '≤' ? 4 : App.CHAR_PIXELS[ch] + 1);
                        }
                    }

                    if (rowPixelSum + wordPixelSum <= maxRowPixel)
                        rowPixelSum += wordPixelSum;
                    else
                    {
                        // rowPixelSum is -1 only before the first word, so this branch handles a
                        // first word wider than a whole row: the row count advances and the total
                        // stays -1, plus the space added below.
                        if (rowPixelSum == -1)
                            rowIndex++;
                        else
                        {
                            rowIndex++;
                            // The word opens the new row, and subtracting 1 drops its final
                            // spacing pixel: "abcd" at 5 pixels a letter adds 24, so a row at 120
                            // would reach 144 and the new row starts at 23.
                            rowPixelSum = (short)(wordPixelSum - 1);
                        }
                    }
                        
                }
                else
                {
                    // On the sixth row, characters go one at a time straight into the row total,
                    // so the word is cut at the first character that would pass 128 pixels.
                    foreach (var ch in word.ToCharArray())
                    {
                        if (builder.Length >= MaxLength)
                        {
                            break;
                        }

                        if ((ch >= ' ' && ch <= 127) || ch == '°' || ch == '≤' || ch == '≥')
                        {
                            rowPixelSum +=
                                (short)(ch >= '≤' ? 4 : App.CHAR_PIXELS[ch] + 1);

                            if (rowPixelSum <= maxRowPixel)
                                builder.Append(ch);
                            else
                            {
                                shorter = true;
                                break;
                            }   
                        }
                    }
                }

                // The separator is appended only under MaxLength, but its width is always counted.
                if (builder.Length < MaxLength)
                    builder.Append(Convert.ToChar(32));

                rowPixelSum += (short)(App.CHAR_PIXELS[' '] + 1);
            }

            // Unhooked while writing back, because setting Text raises TextChanged and would
            // re-enter this handler; the caret is then put back, clamped to the new length.
            AssociatedObject.TextChanged -= OnTextChanged;
            AssociatedObject.Text = builder.ToString();
            AssociatedObject.SelectionStart = 
                (selectionStart <= AssociatedObject.Text.Length) ? selectionStart : AssociatedObject.Text.Length;
            AssociatedObject.TextChanged += OnTextChanged;
        }

        /// <summary>
        /// Lays out a string the same way, with 135 fixed in place of MaxLength.
        /// </summary>
        public static string ValidatePaste(string value)
        {
            StringBuilder builder = new StringBuilder(135);

            const byte maxRowPixel = 128;
            const byte maxRowCount = 6;
            byte rowIndex = 1;
            short rowPixelSum = -1;

            bool shorter = false;

            foreach (var word in value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if ((builder.Length >= 135) || shorter)
                {
                    builder.Remove(builder.Length - 1, 1);
                    break;
                }

                if (rowIndex < maxRowCount)
                {
                    short wordPixelSum = 0;

                    foreach (var ch in word.ToCharArray())
                    {
                        if (builder.Length >= 135)
                        {
                            break;
                        }

                        if ((ch >= ' ' && ch <= 127) || ch == '°' || ch == '≤' || ch == '≥')
                        {
                            builder.Append(ch);
                            wordPixelSum +=
                                (short)(ch >= '≤' ? 4 : App.CHAR_PIXELS[ch] + 1);
                        }
                    }

                    if (rowPixelSum + wordPixelSum <= maxRowPixel)
                        rowPixelSum += wordPixelSum;
                    else
                    {
                        if (rowPixelSum == -1)
                            rowIndex++;
                        else
                        {
                            rowIndex++;
                            // Unlike the typing path, the new row's total keeps the word's final
                            // spacing pixel.
                            rowPixelSum = wordPixelSum;
                        }
                    }

                }
                else
                {
                    foreach (var ch in word.ToCharArray())
                    {
                        if (builder.Length >= 135)
                        {
                            break;
                        }

                        if ((ch >= ' ' && ch <= 127) || ch == '°' || ch == '≤' || ch == '≥')
                        {
                            rowPixelSum +=
                                (short)(ch >= '≤' ? 4 : App.CHAR_PIXELS[ch] + 1);

                            if (rowPixelSum <= maxRowPixel)
                                builder.Append(ch);
                            else
                            {
                                shorter = true;
                                break;
                            }
                        }
                    }
                }

                // Appended with no length check, so a final word that fills 135 characters leaves
                // a result of 136.
                builder.Append(Convert.ToChar(32));
                rowPixelSum += (short)(App.CHAR_PIXELS[' '] + 1);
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
