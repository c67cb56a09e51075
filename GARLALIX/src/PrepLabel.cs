/*
 * Holds a preparation label: the shared PntLabel data plus footnote text, its alignment and two
 * flags, with IsCopyOf extending the base comparison to these four properties.
 */
using BRADEVAN;

namespace GARLALIX
{
    class PrepLabel: PntLabel
    {
        public string Footnote { get; set; }
        public TextAlign FootnoteAlign { get; set; }
        public bool HighlightUseBy { get; set; }
        public bool InclLocAddress { get; set; }

        public PrepLabel()
            : base()
        {
        }

        /// <summary>
        /// Gives true only for another PrepLabel whose base part and four own properties match. A
        /// ComboLabel never matches, since it does not derive from PrepLabel.
        /// </summary>
        public override bool IsCopyOf(PntLabel lbl)
        {
            if (lbl != null && lbl is PrepLabel &&
                base.IsCopyOf(lbl) &&
                Footnote == (lbl as PrepLabel).Footnote &&
                FootnoteAlign == (lbl as PrepLabel).FootnoteAlign &&
                HighlightUseBy == (lbl as PrepLabel).HighlightUseBy &&
                InclLocAddress == (lbl as PrepLabel).InclLocAddress
                )
            {
                return true;
            }
            return false;
        }

    }
}
