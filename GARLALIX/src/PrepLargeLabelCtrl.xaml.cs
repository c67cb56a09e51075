/*
 * Extends the print label with footnote, highlighting, tag, SKU and price fields. It adds a
 * duplicate check that also compares these fields, and a method that copies the label.
 */
using System.Windows;
using System.Windows.Controls;
using BRADEVAN;

namespace GARLALIX {
  internal class PrepLargeLabel : PntLabel {
    public string Footnote { get; set; }
    public TextAlign FootnoteAlign { get; set; }
    public bool HighlightUseBy { get; set; }
    public bool InclLocAddress { get; set; }
    public string PrepByTag { get; set; }
    public bool PrepByLgFont { get; set; }
    public string UseByTag { get; set; }
    public string SKU { get; set; }
    public string Price { get; set; }

    public PrepLargeLabel() {
    }

    /// <summary>
    /// Returns false for null or for any label that is not a PrepLargeLabel. Otherwise the base
    /// time-window and field checks must pass, and every extra field must match exactly, with
    /// strings compared by value.
    /// </summary>
    public override bool IsCopyOf(PntLabel lbl) {
      if (lbl != null) {
        if (lbl is PrepLargeLabel) {
          if (base.IsCopyOf(lbl)) {
            PrepLargeLabel pl = lbl as PrepLargeLabel;
            if (this.Footnote == pl.Footnote && this.FootnoteAlign == pl.FootnoteAlign && this.HighlightUseBy == pl.HighlightUseBy && this.InclLocAddress == pl.InclLocAddress && this.PrepByTag == pl.PrepByTag && this.PrepByLgFont == pl.PrepByLgFont && this.UseByTag == pl.UseByTag && this.SKU == pl.SKU && this.Price == pl.Price) {
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Copies every property one to one into a new label, and TargetPrinter is the same object in
    /// both. The copy keeps PreppedOn and all compared fields, so it passes IsCopyOf against the
    /// original.
    /// </summary>
    public PrepLargeLabel Clone() {
      return new PrepLargeLabel {
        Title = this.Title
        ,
        PreppedBy = this.PreppedBy
        ,
        PreppedOn = this.PreppedOn
        ,
        LifeMonths = this.LifeMonths
        ,
        LifeDays = this.LifeDays
        ,
        LifeHours = this.LifeHours
        ,
        UseByFocus = this.UseByFocus
        ,
        TargetPaper = this.TargetPaper
        ,
        TargetPrinter = this.TargetPrinter
        ,
        Footnote = this.Footnote
        ,
        FootnoteAlign = this.FootnoteAlign
        ,
        HighlightUseBy = this.HighlightUseBy
        ,
        InclLocAddress = this.InclLocAddress
        ,
        PrepByTag = this.PrepByTag
        ,
        PrepByLgFont = this.PrepByLgFont
        ,
        UseByTag = this.UseByTag
        ,
        SKU = this.SKU
        ,
        Price = this.Price
      };
    }
  }
}
