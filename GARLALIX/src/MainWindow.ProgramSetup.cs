using System.Collections.Generic;

namespace GARLALIX
{
    public partial class MainWindow
    {
        /// <summary>
        /// Most rows a settings grid may hold, keyed by the grid's Tag.
        /// </summary>
        public static Dictionary<string, int> RowLimits => ProgramSetup.RowLimits;
    }
}
