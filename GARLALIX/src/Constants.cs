namespace GARLALIX
{
    public static class Constants
    {
        /// <summary>Share of the main progress bar the program-group download fills (it then stands at 50).</summary>
        public const double progressBarPhantomSegWidth = 50;
    }
}
