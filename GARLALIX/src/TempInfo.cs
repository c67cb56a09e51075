namespace GARLALIX
{
    /// <summary>
    /// One product's morning and evening reading on a franchise log page.
    /// </summary>
    public class TempInfo
    {
        public string AmTemp { get; set; }
        public string PmTemp { get; set; }
        public bool AmInRange { get; set; }
        public bool PmInRange { get; set; }
        public long AmEventNum { get; set; }
        public long PmEventNum { get; set; }
    }
}
