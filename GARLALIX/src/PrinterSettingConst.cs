namespace TTConsts
{
    /// <summary>
    /// Text pieces of printer setting commands.
    /// </summary>
    public static class PrinterSettingConst
    {
        public const string sZero = "0";
        public const string sCOMMA = ",";
        public const string sZero_WComma = "0,";
    }
}
