/*
 * Base window for dialogs that adds owner-centred showing and handlers for a custom window frame:
 * dragging from a toolbar, hover colours on glyph icons, a toggle that stretches the window to the
 * primary screen's full height and back, and closing. The toggle handler keeps its state in three
 * fields, saving height and top before stretching and restoring them on the next press.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace GARLALIX
{
    public class DialogWindowBase : Window
    {
        private bool isMaximized = false;
        private double topCoordinate;
        private double prevHeight;

        /// <summary>
        /// If the owner is a MyMessageBox, Owner is left unset, but the startup location is still
        /// set to CenterOwner.
        /// </summary>
        public bool? ShowDialog(Window owner, params bool[] optionalValues)
        {
            if (!(owner is MyMessageBox))
            {
                this.Owner = owner;
            }
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return this.ShowDialog();
        }

        public void Show(Window owner)
        {
            if (!(owner is MyMessageBox))
            {
                this.Owner = owner;
            }
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Show();
        }

        protected void brdToolBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which this event ensures.
            this.DragMove();
        }

        protected void icon_MouseEnter(object sender, MouseEventArgs e)
        {
            RadGlyph radGlyph = sender as RadGlyph;
            if (radGlyph != null)
            {
                radGlyph.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0066A4"));
            }
        }

        protected void icon_MouseLeave(object sender, MouseEventArgs e)
        {
            RadGlyph radGlyph = sender as RadGlyph;
            if (radGlyph != null)
            {
                // This sets a fixed RGB colour rather than restoring the brush that was there
                // before the hover.
                radGlyph.Foreground = new SolidColorBrush(Color.FromRgb(192, 181, 162));
            }
        }

        protected void iconMinMax_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            RadGlyph iconMinMax = sender as RadGlyph;
            if (iconMinMax != null)
            {
                // Only Height and Top change; Width stays as it is.
                if (!isMaximized)
                {
                    isMaximized = true;
                    prevHeight = this.Height;
                    this.Height = SystemParameters.FullPrimaryScreenHeight;
                    topCoordinate = this.Top;
                    this.Top = 5;
                    iconMinMax.Glyph = "\ue138";
                }
                else
                {
                    isMaximized = false;
                    // These are the values saved on the previous press, so each restore undoes
                    // exactly one stretch.
                    this.Height = prevHeight;
                    this.Top = topCoordinate;
                    iconMinMax.Glyph = "\ue137";
                }
            }
        }

        protected void iconClose_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        protected void DialogWindowBase_Closing(object sender, EventArgs e)
        {
        }
    }
}
