/*
 * Picks a row style for the report grid from each event's OutcomeID. Every call derives a fresh
 * style from the base style and may make the row height automatic. It then sets the foreground to
 * one of the colour strings in the user settings. Outcome IDs that match no branch get no
 * foreground setter and keep whatever the base style gives.
 */
using System;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using BRADEVAN;



namespace GARLALIX
{
    public class ReportViewStyleSelector : StyleSelector
    {
        /// <summary>
        /// Base style that every generated row style derives from; it is returned unchanged for a
        /// null item.
        /// </summary>
        private Style gridViewRowStyleBase;

        public Style GridViewRowStyleBase
        {
            get { return this.gridViewRowStyleBase; }
            set { this.gridViewRowStyleBase = value; }
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Null passes through the cast, but any item that is not a TTEvent makes the cast
            // throw.
            TTEvent e = (TTEvent)item;

            if (e == null)
            {
                return this.GridViewRowStyleBase;
            }

            ViewSettings myUserSettings = Repository.Instance.UserSettings;

            Style style;
            // A new derived style per call, so setters added here never alter the shared base
            // style.
            style = new Style(typeof(GridViewRow), GridViewRowStyleBase);

            if (Repository.Instance.UseDoubleRowHeight)
            {
                // A NaN height lets WPF size the row to its content instead of using a fixed
                // height.
                style.Setters.Add(new Setter(GridViewRow.HeightProperty, Double.NaN));
            }

            // Order matters: the explicit lists are tested before the ranges, and the first match
            // wins. Thus 140 gets the admin colour, not the 110 to 170 range colour, and 212, 214,
            // 215 and 217 bypass the 209 to 218 range.
            if (e.OutcomeID == 70 ||
                e.OutcomeID == 206 ||
                e.OutcomeID == 219 ||
                e.OutcomeID == 212 ||
                e.OutcomeID == 214 
                
                )
            {
                // ColorConverter parses the stored string, such as "#FF008000" or a named colour,
                // and throws if the string is not a valid colour.
                style.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString(myUserSettings.InRangeColor))));
            }

            else if (e.OutcomeID == 90 ||
                     e.OutcomeID == 100 ||
                     e.OutcomeID == 180 ||
                     e.OutcomeID == 190 
                   )
            {
                style.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString(myUserSettings.RemeasureUndoColor))));
            }

            else if (e.OutcomeID == 10 ||
                     e.OutcomeID == 20 ||
                     e.OutcomeID == 215 ||
                     e.OutcomeID == 16 ||
                     e.OutcomeID == 17 ||
                     e.OutcomeID == 13 
                   )
            {
                style.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString(myUserSettings.CustomCorrOptionsColor))));
            }
            

            else if (e.OutcomeID == 50 ||
                     e.OutcomeID == 30 ||
                     e.OutcomeID == 40 ||
                     e.OutcomeID == 105 ||
                         e.OutcomeID == 65 
                )
            {
                style.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString(myUserSettings.CorrSessionEventsColor))));
            }

            else if (e.OutcomeID == 45 ||
                     e.OutcomeID == 75 ||
                     e.OutcomeID == 80 ||
                     e.OutcomeID == 60 ||
                     e.OutcomeID == 140 ||
                     e.OutcomeID == 106 ||
                     e.OutcomeID == 217
                )
            {
                style.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString(myUserSettings.AdminAlertsColor))));
            }

            else if (e.OutcomeID == 85)
            {
                style.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString(myUserSettings.ProgramCompleteColor))));
            }

            else if (e.OutcomeID == 14 ||
                                 e.OutcomeID == 15 ||
                     e.OutcomeID == 12)
            {
                style.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString(myUserSettings.ChecklistEventsColor))));
            }


            else if (e.OutcomeID >= 110 && e.OutcomeID <= 170)
            {
                style.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString(myUserSettings.TiltEventsColor))));
            }

            else if (e.OutcomeID >= 200 && e.OutcomeID <= 204)
            {
                style.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString(myUserSettings.CookingEventsColor))));
            }

            else if (e.OutcomeID >= 209 && e.OutcomeID <= 218)
            {
                style.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString(myUserSettings.CoolingEventsColor))));
            }


            // Returned even when no colour setter was added, in which case it matches the base
            // style apart from a possible height setter.
            return style;

        }
    }
}
