/*
 * Gives each program row a new style based on GridViewRowStyleBase, with a light gray background
 * for rows whose SortOrder is odd while program groups are enabled in the global settings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GARLALIX
{
    /// <summary>
    /// This selector selects the gridview row style for a given item.
    /// </summary>
    public class ProgramRowStyleSelector :
          StyleSelector
    {
        private Style gridViewRowStyleBase;

        public Style GridViewRowStyleBase
        {
            get { return this.gridViewRowStyleBase; }
            set { this.gridViewRowStyleBase = value; }
        }

        public override Style SelectStyle(object item,
            DependencyObject container)
        {
            BRADEVAN.Program prg = (BRADEVAN.Program)item;
            // A null item gets the base style unchanged; a non-null item that is not a Program
            // throws at the cast.
            if (prg == null)
            {
                return this.GridViewRowStyleBase;
            }

            Style generatedStyle = new Style(typeof(Telerik.Windows.Controls.GridView.GridViewRow), this.GridViewRowStyleBase);

            // The C# remainder keeps the sign, so SortOrder 3 gives 1 and is shaded, while -3
            // gives -1 and is not.
            if ((BRADEVAN.Repository.Instance.GlobalSettings.EnableProgramGroups) && 
                ((prg.SortOrder % 2) == 1)) // Shading if Group # is odd (1,3,5,...)
            {
                generatedStyle.Setters.Add(
                    new Setter(Control.BackgroundProperty, 
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF0F0F0"))));
            }

            return generatedStyle;          
        }
    }
}
