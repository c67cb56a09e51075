namespace GARLALIX
{
    /// <summary>
    /// Base of the dialogs that build an ordered list of element IDs (program elements, checklist
    /// questions); ElementsArray holds the IDs in and out.
    /// </summary>
    public class SubElementsDialog : DialogWindowBase
    {
        public short[] ElementsArray { get; set; }
    }
}
