namespace GARLALIX
{
    /// <summary>
    /// Command language a label printer reports with its firmware version; NotTsc is a printer that
    /// answered with no language this program drives.
    /// </summary>
    internal enum PrinterModel
    {
        NotTsc,
        Ezpl
    }
}
