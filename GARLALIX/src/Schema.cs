namespace GARLALIX
{
    /// <summary>Column layouts of the temperature exports and imports.</summary>
    public enum Schema
    {
        Product,
        Single,
        TTDB,
        WebApi3p1,
        ImportTempTakerData,
        FULL_TEMP_V
    }
}
