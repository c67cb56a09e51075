namespace GARLALIX
{
    public partial class MainWindow
    {
        /// <summary>
        /// Set while a VELTADOR technician runs the program; deletions then skip the plain
        /// confirmation and new-item notices are not shown.
        /// </summary>
        public static bool IsVELTADOR { get; set; }
    }
}
