/*
 * Holds the label-printer helpers for one part of LabelPrinterMgr: a per-paper-type cache of
 * printer state, layout measurements for labels, and the commands that set up a printer. The
 * layout helpers work in printer dots. They take fonts from the CONST font fields, wrap the header
 * through BldStrMultiLine, measure words with SumOfDots and read the shop's location and address
 * from Repository. The printer routines share one connection pattern: ConnectPrinter opens the
 * connection, then Printer.Command.Send calls run, then DisconnectPrinter closes it.
 * ConfigurePrinter first resets the cached PrinterVars for the printer's paper type and marks it
 * configured only after all commands have gone out. PrintFont derives a line height and a space
 * width from a font code and size, taking the widths from static tables such as AaWidth and
 * AbWidth.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Printing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EzioDll;
using NLog;
using Telerik.Windows.Data;
using BRADEVAN;

namespace GARLALIX
{
  internal partial class LabelPrinterMgr
  {
    /// <summary>
    /// Per-paper-type printer state, cached in PrinterVarsDict; ConfigurePrinter resets each of
    /// these flags and counters before sending any commands.
    /// </summary>
    internal class PrinterVars
    {
      /// <summary>
      /// False from the start of ConfigurePrinter until its last command has been sent, so it stays
      /// false if an exception interrupts configuration.
      /// </summary>
      public bool IsPrtConfigured { get; set; }
      public bool IsPrevLabelGngPort { get; set; }
      public int PrevPerfSegCnt { get; set; }
      public bool IsRotationEn { get; set; }
      public bool IsAcrossgapEn { get; set; }
      public PntLabel PrevLabel { get; set; }
    }
    /// <summary>
    /// Every listed paper type starts with a null entry; GetPrinterVars fills an entry on first use
    /// and RemovePrinterVars sets it back to null. Reading a paper type that is not listed throws
    /// KeyNotFoundException, because the dictionary indexer is used directly.
    /// </summary>
    public static Dictionary<PaperType, PrinterVars> PrinterVarsDict = new Dictionary<PaperType, PrinterVars>()
    {
      { PaperType.PFIntegrated, null },
      { PaperType.PFUtilLrg1, null },
      { PaperType.PFUtilLrg2, null },
      { PaperType.PFUtilLrg3, null },
      { PaperType.PFScaleLrg1, null },
      { PaperType.PFScaleLrg2, null },
      { PaperType.PFScaleLrg3, null },
      { PaperType.PFScaleSm1, null },
      { PaperType.PFScaleSm2, null },
      { PaperType.PFScaleSm3, null },
      { PaperType.DirectThermal, null },
      { PaperType.DirectThermalRp40, null },
      { PaperType.DirectThermalRp50, null },
      { PaperType.Perforated, null },
      { PaperType.PerforatedRp40, null },
      { PaperType.PerforatedRp50, null },
      { PaperType.Continuous, null },
      { PaperType.ContinuousRp40, null },
      { PaperType.ContinuousRp50, null },
      { PaperType.ContinuousRoll, null },
      { PaperType.SplitLabelContRoll, null },
      { PaperType.UrlPaperPreCapturedCont, null },
      { PaperType.Landscape2Wide5InCut, null },
      { PaperType.GngLandscape2Wide5InCut, null },
      { PaperType.UrlPrimaryGngLandscape2Wide5InCut, null },
      { PaperType.EeLabelSplitPort, null },
      { PaperType.GngLabelSplitPort, null },
      { PaperType.UrlPrimaryGngLabelSplitPort, null },
      { PaperType._2_x_2, null },
      { PaperType._2nd_Continuous, null },
      { PaperType._3rd_Continuous, null },
    };

    /// <summary>
    /// Returns the spacing adjustment between the tail section named by currProp and the next
    /// non-empty section below it. Sections are checked in the order Ingredients, Warning, Weight,
    /// Instructions, Footnote, then location/address. GetLineAdj receives the current section's
    /// font and the next section's font. If nothing follows, or currProp is another value, the
    /// result is 0. For example, Warning with a blank Weight and non-empty Instructions pairs the
    /// warning font with the instructions font.
    /// </summary>
    private static int GetLineHeightAdj(ComboLabel label, GngFontProp currProp)
    {
      int adj = 0;
      switch (currProp)
      {
        // The Ingredients case does not check that Ingredients itself has text; it only looks for
        // the next section below it.
        case GngFontProp.Ingredients:
          if (!string.IsNullOrWhiteSpace(label.Warning))
          {
            adj = GetLineAdj(label.IngLgFont ? CONST.FONT_AB : CONST.FONT_AA, label.WarningBold ? CONST.FONT_ATD22 : CONST.FONT_AB);
          }
          else if (!string.IsNullOrWhiteSpace(label.Weight))
          {
            adj = GetLineAdj(label.IngLgFont ? CONST.FONT_AB : CONST.FONT_AA, label.WeightBold ? CONST.FONT_ATD22 : CONST.FONT_AB);
          }
          else if (!string.IsNullOrWhiteSpace(label.Instructions))
          {
            adj = GetLineAdj(label.IngLgFont ? CONST.FONT_AB : CONST.FONT_AA, label.InstLgFont ? CONST.FONT_AB : CONST.FONT_AA);
          }
          else if (!string.IsNullOrWhiteSpace(label.Footnote))
          {
            adj = GetLineAdj(label.IngLgFont ? CONST.FONT_AB : CONST.FONT_AA, CONST.FONT_AB);
          }
          else if (label.InclLocAddress)
          {
            // The location block counts as a following section only when InclLocAddress is set and
            // at least one of Location, Address1 or Address2 is non-blank. Otherwise adj stays 0.
            if (!string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Location) || !string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Address1) || !string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Address2))
            {
              // TR and CA nutrition formats print the location in the small FONT_AA; every other
              // format uses FONT_AB. GetGngTailWidestElemDots makes the same choice.
              if (label.NutriFormat == NutriFactsFormat.TR || label.NutriFormat == NutriFactsFormat.CA)
              {
                adj = GetLineAdj(label.IngLgFont ? CONST.FONT_AB : CONST.FONT_AA, CONST.FONT_AA);
              }
              else
              {
                adj = GetLineAdj(label.IngLgFont ? CONST.FONT_AB : CONST.FONT_AA, CONST.FONT_AB);
              }
            }
          }
          break;
        case GngFontProp.Warning:
          if (!string.IsNullOrWhiteSpace(label.Weight))
          {
            adj = GetLineAdj(label.WarningBold ? CONST.FONT_ATD22 : CONST.FONT_AB, label.WeightBold ? CONST.FONT_ATD22 : CONST.FONT_AB);
          }
          else if (!string.IsNullOrWhiteSpace(label.Instructions))
          {
            adj = GetLineAdj(label.WarningBold ? CONST.FONT_ATD22 : CONST.FONT_AB, label.InstLgFont ? CONST.FONT_AB : CONST.FONT_AA);
          }
          else if (!string.IsNullOrWhiteSpace(label.Footnote))
          {
            adj = GetLineAdj(label.WarningBold ? CONST.FONT_ATD22 : CONST.FONT_AB, CONST.FONT_AB);
          }
          else if (label.InclLocAddress)
          {
            if (!string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Location) || !string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Address1) || !string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Address2))
            {
              if (label.NutriFormat == NutriFactsFormat.TR || label.NutriFormat == NutriFactsFormat.CA)
              {
                adj = GetLineAdj(label.WarningBold ? CONST.FONT_ATD22 : CONST.FONT_AB, CONST.FONT_AA);
              }
              else
              {
                adj = GetLineAdj(label.WarningBold ? CONST.FONT_ATD22 : CONST.FONT_AB, CONST.FONT_AB);
              }
            }
          }
          break;
        case GngFontProp.Weight:
          if (!string.IsNullOrWhiteSpace(label.Instructions))
          {
            adj = GetLineAdj(label.WeightBold ? CONST.FONT_ATD22 : CONST.FONT_AB, label.InstLgFont ? CONST.FONT_AB : CONST.FONT_AA);
          }
          else if (!string.IsNullOrWhiteSpace(label.Footnote))
          {
            adj = GetLineAdj(label.WeightBold ? CONST.FONT_ATD22 : CONST.FONT_AB, CONST.FONT_AB);
          }
          else if (label.InclLocAddress)
          {
            if (!string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Location) || !string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Address1) || !string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Address2))
            {
              if (label.NutriFormat == NutriFactsFormat.TR || label.NutriFormat == NutriFactsFormat.CA)
              {
                adj = GetLineAdj(label.WeightBold ? CONST.FONT_ATD22 : CONST.FONT_AB, CONST.FONT_AA);
              }
              else
              {
                adj = GetLineAdj(label.WeightBold ? CONST.FONT_ATD22 : CONST.FONT_AB, CONST.FONT_AB);
              }
            }
          }
          break;
        case GngFontProp.Instructions:
          if (!string.IsNullOrWhiteSpace(label.Footnote))
          {
            adj = GetLineAdj(label.InstLgFont ? CONST.FONT_AB : CONST.FONT_AA, CONST.FONT_AB);
          }
          else if (label.InclLocAddress)
          {
            if (!string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Location) || !string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Address1) || !string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Address2))
            {
              if (label.NutriFormat == NutriFactsFormat.TR || label.NutriFormat == NutriFactsFormat.CA)
              {
                adj = GetLineAdj(label.InstLgFont ? CONST.FONT_AB : CONST.FONT_AA, CONST.FONT_AA);
              }
              else
              {
                adj = GetLineAdj(label.InstLgFont ? CONST.FONT_AB : CONST.FONT_AA, CONST.FONT_AB);
              }
            }
          }
          break;
        // The footnote is always measured in FONT_AB, so only the location font varies here.
        case GngFontProp.Footnote:
          if (label.InclLocAddress)
          {
            if (!string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Location) || !string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Address1) || !string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Address2))
            {
              if (label.NutriFormat == NutriFactsFormat.TR || label.NutriFormat == NutriFactsFormat.CA)
              {
                adj = GetLineAdj(CONST.FONT_AB, CONST.FONT_AA);
              }
              else
              {
                adj = GetLineAdj(CONST.FONT_AB, CONST.FONT_AB);
              }
            }
          }
          break;
      }
      return adj;
    }


    /// <summary>
    /// Returns the vertical size of the label header. It starts from the value BldStrMultiLine
    /// returns for the title wrapped in FONT_ATB40B, then adds fixed amounts for each element
    /// present. Trace: price set +51, a 12-digit numeric SKU +87, no PreppedBy, no highlight +23, a
    /// shelf life in days with a non-manufacture focus +23, final +24. That gives the title value
    /// plus 208.
    /// </summary>
    private static int CalcGngHeadVertSpan(ComboLabel label)
    {
      int lineCnt = 1;
      // The three "3" paper variants allow two perforation segments plus one dot for the title
      // width; every other paper allows 399 dots.
      int availHeadDots = label.TargetPaper == PaperType.PFUtilLrg3 || label.TargetPaper == PaperType.PFScaleLrg3 || label.TargetPaper == PaperType.PFScaleSm3 ? (CONST.PERF_SEG_DOTS * 2) + 1 : 399;
      int initDots = 0, firstDots = 0, currDots = 0, spaceDots = 0;

      if (string.IsNullOrWhiteSpace(label.Title))
      {
        StringBuilder prt = new StringBuilder(128);
        // A blank title is measured with a placeholder header, chosen for landscape or portrait,
        // so the header space is reserved even without a title.
        string exTitle = label.IsLandscape ? CONST.EMPTY_HEADER_LAND : CONST.EMPTY_HEADER_PORT;
        // The starting lineCnt of 1 is passed in and then replaced by the return value; from here
        // on the fixed dot amounts are added to it.
        lineCnt = BldStrMultiLine(prt, TextAlign.Right, CONST.FONT_ATB40B, 0, availHeadDots, lineCnt, exTitle, ref initDots, ref firstDots, ref currDots, ref spaceDots, out int firstPos);
      }
      else
      {
        StringBuilder prt = new StringBuilder(128);
        lineCnt = BldStrMultiLine(prt, TextAlign.Right, CONST.FONT_ATB40B, 0, availHeadDots, lineCnt, label.Title, ref initDots, ref firstDots, ref currDots, ref spaceDots, out int firstPos);
      }


      if (!string.IsNullOrWhiteSpace(label.Price))
      {
        lineCnt += 51;
      }
      else
      {
        lineCnt += 45;
      }

      if (!string.IsNullOrWhiteSpace(label.SKU))
      {
        // Only an all-digit value of 11 or 12 characters gets the taller 87 allowance; any other
        // non-blank SKU gets 59.
        if (long.TryParse(label.SKU, out long sku) && (label.SKU.Length >= 11 && label.SKU.Length <= 12))
        {
          lineCnt += 87;
        }
        else
        {
          // if SKU field not intended for UPC-A only, must stay compatible with legacy arbitrary use
          lineCnt += 59;
        }
      }

      if (!string.IsNullOrWhiteSpace(label.PreppedBy))
      {
        lineCnt += 23;
      }

      // A highlighted use-by line takes 38 instead of 23, and it also enlarges the EnjoyThru or
      // fresh allowances below and the final margin.
      if (label.HighlightUseBy)
      {
        lineCnt += 38;
      }
      else
      {
        lineCnt += 23;
      }

      // EnjoyThru takes priority: when it is set, the shelf-life fields are not examined at all.
      if (label.EnjoyThru)
      {
        if (label.HighlightUseBy)
        {
          lineCnt += 9;
        }
        else
        {
          lineCnt += 6;
        }
      }
      else if (label.LifeMonths > 0 || label.LifeDays > 0 || label.LifeHours > 0)     // special case for fresh
      {
        UseByFocus focus = ResolvePrepFocus(label);

        // These three manufacture-focused modes add one more 23-dot line, on top of the use-by
        // line added just below.
        if (focus == UseByFocus.ManufacJustNow || focus == UseByFocus.ManufacOnOrg || focus == UseByFocus.ManufacDayTime)
        {
          lineCnt += 23;
        }

        if (label.HighlightUseBy)
        {
          lineCnt += 26;
        }
        else
        {
          lineCnt += 23;
        }
      }

      // The closing 24 is always added; a highlighted use-by adds 12 more.
      if (label.HighlightUseBy)
      {
        return lineCnt + 24 + 12;
      }

      return lineCnt + 24;
    }


    /// <summary>
    /// Returns the width in dots of the widest single word in any tail section. Each section is
    /// measured in the font it prints with. Words are split on spaces and on "\r\n" only, so a lone
    /// "\n" stays inside a word. The result is 0 when every section is blank. The caller can use it
    /// as the narrowest width that avoids breaking any word.
    /// </summary>
    private static int GetGngTailWidestElemDots(ComboLabel label)
    {
      int maxDots = 0, dots = 0;

      if (!string.IsNullOrWhiteSpace(label.Ingredients))
      {
        PrintFont ingFont = label.IngLgFont ? CONST.FONT_AB : CONST.FONT_AA;
        string[] words = label.Ingredients.Split(new string[] { " ", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var word in words)
        {
          dots = SumOfDots(ingFont, word);
          if (dots > maxDots)
          {
            maxDots = dots;
          }
        }
      }
      if (!string.IsNullOrWhiteSpace(label.Warning))
      {
        PrintFont warnFont = label.WarningBold ? CONST.FONT_ATD22 : CONST.FONT_AB;
        string[] words = label.Warning.Split(new string[] { " ", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var word in words)
        {
          dots = SumOfDots(warnFont, word);
          if (dots > maxDots)
          {
            maxDots = dots;
          }
        }
      }
      if (!string.IsNullOrWhiteSpace(label.Weight))
      {
        PrintFont wgtFont = label.WeightBold ? CONST.FONT_ATD22 : CONST.FONT_AB;
        string[] words = label.Weight.Split(new string[] { " ", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var word in words)
        {
          dots = SumOfDots(wgtFont, word);
          if (dots > maxDots)
          {
            maxDots = dots;
          }
        }
      }
      if (!string.IsNullOrWhiteSpace(label.Instructions))
      {
        PrintFont instFont = label.InstLgFont ? CONST.FONT_AB : CONST.FONT_AA;
        string[] words = label.Instructions.Split(new string[] { " ", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var word in words)
        {
          dots = SumOfDots(instFont, word);
          if (dots > maxDots)
          {
            maxDots = dots;
          }
        }
      }
      if (!string.IsNullOrWhiteSpace(label.Footnote))
      {
        string[] words = label.Footnote.Split(new string[] { " ", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var word in words)
        {
          dots = SumOfDots(CONST.FONT_AB, word);
          if (dots > maxDots)
          {
            maxDots = dots;
          }
        }
      }
      // The location lines are measured whenever InclLocAddress is set; each line is still skipped
      // individually when blank after ToAscii("?").
      if (label.InclLocAddress)
      {
        PrintFont locFont = CONST.FONT_AB;
        if (label.NutriFormat == NutriFactsFormat.TR || label.NutriFormat == NutriFactsFormat.CA)
        {
          locFont = CONST.FONT_AA;
        }
        string loc = Repository.Instance.Configuration.Location.ToAscii("?");
        string add1 = Repository.Instance.Configuration.Address1.ToAscii("?");
        string add2 = Repository.Instance.Configuration.Address2.ToAscii("?");
        if (!string.IsNullOrWhiteSpace(loc))
        {
          string[] words = loc.Split(new string[] { " ", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
          foreach (var word in words)
          {
            dots = SumOfDots(locFont, word);
            if (dots > maxDots)
            {
              maxDots = dots;
            }
          }
        }
        if (!string.IsNullOrWhiteSpace(add1))
        {
          string[] words = add1.Split(new string[] { " ", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
          foreach (var word in words)
          {
            dots = SumOfDots(locFont, word);
            if (dots > maxDots)
            {
              maxDots = dots;
            }
          }
        }
        if (!string.IsNullOrWhiteSpace(add2))
        {
          string[] words = add2.Split(new string[] { " ", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
          foreach (var word in words)
          {
            dots = SumOfDots(locFont, word);
            if (dots > maxDots)
            {
              maxDots = dots;
            }
          }
        }
      }


      return maxDots;
    }


    /// <summary>
    /// Asks the printer for its MAC address through the given connection id and returns the last
    /// line of the reply. With a null id nothing is sent and null is returned. If the reply has no
    /// newline, LastIndexOf gives -1, the +1 makes it 0, and the whole trimmed reply is kept; for
    /// "A\nB" only "B" remains.
    /// </summary>
    internal static async Task<string> GetMacAddr(string usbId)
    {
      string resp = null;

      if (usbId != null)
      {
        ConnectPrinter(usbId);
        
        Printer.Command.Send(string.Format("^NMACADDR"));
        // The null-conditional operators pass a null reply through as null instead of throwing on
        // Trim or Remove.
        resp = Printer.Command.Read()?.Trim();
        resp = resp?.Remove(0, resp.LastIndexOf("\n") + 1);

        DisconnectPrinter();
      }

      await Task.Delay(0);
      return resp;
    }
    /// <summary>
    /// Spreads yDots2Stretch over four adjustments, filling each up to adjCnt in turn. For 25 dots
    /// with adjCnt 10 the result is 10, 10, 5, 0. The fourth slot takes the whole remainder and is
    /// not capped: 50 gives 10, 10, 10, 20. A total equal to adjCnt goes entirely to yAdj1, because
    /// the tests are strict greater-than.
    /// </summary>
    internal static void GetFinalYAdjs(int yDots2Stretch, int adjCnt, out int yAdj1, out int yAdj2, out int yAdj3, out int yAdj4)
    {
      if (yDots2Stretch > adjCnt)
      {
        yAdj1 = adjCnt;
        yDots2Stretch -= adjCnt;
        if (yDots2Stretch > adjCnt)
        {
          yAdj2 = adjCnt;
          yDots2Stretch -= adjCnt;
          if (yDots2Stretch > adjCnt)
          {
            yAdj3 = adjCnt;
            yDots2Stretch -= adjCnt;
            yAdj4 = yDots2Stretch;
          }
          else
          {
            yAdj3 = yDots2Stretch;
            yAdj4 = 0;
          }
        }
        else
        {
          yAdj2 = yDots2Stretch;
          yAdj3 = 0;
          yAdj4 = 0;
        }
      }
      else
      {
        yAdj1 = yDots2Stretch;
        yAdj2 = 0;
        yAdj3 = 0;
        yAdj4 = 0;
      }
    }

    /// <summary>
    /// Lazily creates the state object for a paper type, so every caller for that type shares the
    /// same instance until RemovePrinterVars clears it.
    /// </summary>
    internal static PrinterVars GetPrinterVars(PaperType paperType)
    {
      if (PrinterVarsDict[paperType] == null)
      {
        PrinterVarsDict[paperType] = new PrinterVars();
      }
      return PrinterVarsDict[paperType];
    }

    internal static void RemovePrinterVars(PaperType paperType)
    {
      PrinterVarsDict[paperType] = null;
    }


    /// <summary>
    /// Sends only darkness (^H) and speed (^S), in its own connection. It does nothing for a null
    /// printer or for PFIntegrated paper.
    /// </summary>
    internal static void ConfigureQuality(Printer prtr)
    {
      if (prtr != null && prtr.PaperType != PaperType.PFIntegrated)
      {
        ConnectPrinter(prtr.Name);
        Printer.Command.Send($"^H{prtr.Darkness}");
        Printer.Command.Send($"^S{prtr.Speed}");
        DisconnectPrinter();
      }
    }


    /// <summary>
    /// Fully sets up a non-integrated printer. It resets the cached state, may update the firmware,
    /// sends a fixed command sequence and marks the state configured. The commands depend on the
    /// paper group: "Lrg2" types, "Lrg1" types, or all others. The other group also gets two
    /// print-job commands and a final ConfigureQuality call. That call runs after the connection
    /// used here is closed.
    /// </summary>
    internal static void ConfigurePrinter(Printer prtr, bool IsCutSuppressed = false, bool checkFW = true)
    {
      if (prtr != null && prtr.PaperType != PaperType.PFIntegrated)
      {
        // The flags are reset before any printer I/O, so a failure midway leaves IsPrtConfigured
        // false and the previous-label tracking cleared.
        PrinterVars prtrVars = GetPrinterVars(prtr.PaperType);
        prtrVars.IsPrtConfigured = false;
        prtrVars.PrevPerfSegCnt = 0;
        prtrVars.IsPrevLabelGngPort = false;
        prtrVars.IsAcrossgapEn = false;
        prtrVars.IsRotationEn = false;

        bool success = true;
        PrinterModel currModel = PrinterModel.Ezpl;
        string currVer = "1.140";
        if (success)
        {
          if (currModel != PrinterModel.NotTsc)
          {
            if (currModel == PrinterModel.Ezpl)
            {
              string fwTargetVer = "1.140";
              // A firmware download is attempted only when checkFW is true and the version differs
              // from the target string. The update uses the most recently written .BIN file in the
              // Godex\FW folder under the common data path.
              if (checkFW && currVer != fwTargetVer)
              {
                // BusyText is set through the dispatcher because this method blocks its own thread
                // for a long time below; the text is cleared again after the update attempt,
                // whether or not it succeeded.
                Application.Current.Dispatcher.InvokeAsync(() => MainWindow.BusyText = "Updating Printer Firmware\n\nPlease stand by...");

                var dir = new DirectoryInfo(Path.Combine(App.CommonDataPath, @"Godex\FW"));
                if (dir.Exists)
                {
                  FileInfo file = (from f in dir.GetFiles("*.BIN") orderby f.LastWriteTime descending select f).FirstOrDefault();
                  if (file != null)
                  {
                    try
                    {
                      App.Logger.Log(LogLevel.Trace, App.CurrentVersionNum + "  –  Attempting Godex FW update to: " + fwTargetVer);
                      ConnectPrinter(null);
                      Printer.Download_FW(file.FullName);
                      DisconnectPrinter();

                      int cnt = 0;
                      bool confirmed = false;
                      // After the download the thread sleeps 41 seconds, then polls the version up
                      // to 1000 times with 120 ms between tries, about two more minutes at most.
                      // Success is only logged; an unconfirmed update is not logged here.
                      Thread.Sleep(41000);
                      while (confirmed == false && cnt++ < 1000)
                      {
                        GetPrinterFwVer(prtr, out success, out currModel, out currVer);
                        if (success && currModel == PrinterModel.Ezpl && currVer == fwTargetVer)
                        {
                          confirmed = true;
                        }
                        else
                        {
                          Thread.Sleep(120);
                        }
                      }
                      if (confirmed)
                      {
                        App.Logger.Log(LogLevel.Trace, App.CurrentVersionNum + "  –  Godex FW update successfull.");
                      }
                    }
                    catch (Exception ex)
                    {
                      App.Logger.Log(LogLevel.Trace, string.Format("{0}  –  Error downloading Godex FW: {1}", App.CurrentVersionNum, ex));
                    }
                  }
                }

                Application.Current.Dispatcher.InvokeAsync(() => MainWindow.BusyText = "");
              }
            }

            // A negative horizontal alignment is clamped to 0 before it is sent as ^R.
            int horzOption = prtr.HorizontalAlign >= 0 ? prtr.HorizontalAlign : 0;
            bool isLrg2 = prtr.PaperType == PaperType.PFUtilLrg2 || prtr.PaperType == PaperType.PFScaleLrg2 || prtr.PaperType == PaperType.PFScaleSm2;
            bool isLrg1 = prtr.PaperType == PaperType.PFUtilLrg1 || prtr.PaperType == PaperType.PFScaleLrg1 || prtr.PaperType == PaperType.PFScaleSm1;

            ConnectPrinter(prtr.Name);

            // Every group gets the same base settings first. Group-specific alignment and media
            // commands follow, then the common ^C1, ^O0 and ~R200.
            Printer.Command.Send("^AD");

            Printer.Command.Send("^XSET,BUZZER,0");
            Printer.Command.Send("^XSET,REALLENGTHPRINT,0");
            Printer.Command.Send("^XSET,TEXTBLOCK,0");
            Printer.Command.Send("^XSETCUT,MODE,0");
            Printer.Command.Send("^XSET,ACROSSGAP,0");
            Printer.Command.Send("^XSET,ROTATION,0");
            Printer.Command.Send("^XSETCUT,DOUBLECUT,0");
            Printer.Command.Send("^W50");

            Printer.Command.Send($"^H{prtr.Darkness}");
            // Only the Lrg1 and Lrg2 groups send the configured speed here. The other group sends
            // 6 now and gets the configured speed later through ConfigureQuality.
            if (isLrg2 || isLrg1)
            {
              Printer.Command.Send($"^S{prtr.Speed}");
            }
            else
            {
              Printer.Command.Send($"^S{6}");
            }
            Printer.Command.Send($"^R{horzOption}");

            if (isLrg2)
            {
              Printer.Command.Send($"^G0");
              // Vertical alignment is in tenths: VerticalAlign 15 sends "^E27.5". InvariantCulture
              // keeps the decimal point a '.' whatever the machine's locale.
              Printer.Command.Send(string.Format(System.Globalization.CultureInfo.InvariantCulture, "^E{0:F1}", 29 - (prtr.VerticalAlign / 10.0)));
              Printer.Command.Send($"^D1");

              Printer.Command.Send("~Q+0");
            }
            else
            {
              // The offset is always sent with an explicit sign: -5 becomes "~Q-5", and 5 or 0
              // become "~Q+5" and "~Q+0".
              if (prtr.VerticalAlign < 0)
              {
                Printer.Command.Send($"~Q-{Math.Abs(prtr.VerticalAlign)}");
              }
              else
              {
                Printer.Command.Send($"~Q+{prtr.VerticalAlign}");
              }

              if (isLrg1)
              {
                Printer.Command.Send($"^G1");
                Printer.Command.Send(string.Format(System.Globalization.CultureInfo.InvariantCulture, "^Q{0:F1},3", 50.9));
              }
              else
              {
                Printer.Command.Send($"^G0");
              }

              Printer.Command.Send("^D0");
              Printer.Command.Send("^E20");
            }

            Printer.Command.Send("^C1");
            Printer.Command.Send("^O0");
            Printer.Command.Send("~R200");

            DisconnectPrinter();

            if (!isLrg2 && !isLrg1)
            {
              // These jobs go through SendPrtCmd by printer name after the direct connection has
              // been closed. Each command string ends with "E" and CRLF line breaks.
              SendPrtCmd(string.Format(System.Globalization.CultureInfo.InvariantCulture, "^Q{0:F1},{1:F1},2+\r\n^P1\r\n^L\r\nE\r\n",
                CONST.PERF_SEG_MM, CONST.PERF_BLACK_MM), prtr.Name);

              // Math.Round defaults to banker's rounding. The added 0.001 makes an exact .5 round
              // up, so a hypothetical 24.5 would send ^B25 rather than ^B24.
              SendPrtCmd($"^B{(int)Math.Round(CONST.PERF_SEG_MM + 0.001)}\r\nE\r\n", prtr.Name);

              // Resending darkness and speed last leaves the configured speed in effect, replacing
              // the 6 sent earlier for this group.
              ConfigureQuality(prtr);
            }

            prtrVars.IsPrtConfigured = true;
          }
        }
        else
        {
          App.Logger.Log(LogLevel.Trace, App.CurrentVersionNum + "  –  Unable to get FW version; printer unresponsive: " + prtr.MacAddr);
        }
      }
    }
  }



  /// <summary>
  /// Describes a printer font by code, size and format. Its line height and space width are
  /// computed once, in the constructors, from that description.
  /// </summary>
  public class PrintFont
  {
    public string code { get; set; }
    public string size { get; set; }
    public string format { get; set; }
    /// <summary>
    /// Get-only, so it is set only by the two parameterised constructors. The parameterless
    /// constructor leaves it and spaceDots at 0.
    /// </summary>
    public int lineHeight { get; }
    public int spaceDots { get; }

    public PrintFont() { }
    public PrintFont(string code)
    {
      this.code = code;
      this.size = "";
      this.format = "";
      // code and size must be assigned before these calls, because both lookups read them from
      // this instance.
      this.lineHeight = GetLineHeight(this);
      this.spaceDots = GetSpaceDots(this);
    }
    /// <summary>
    /// For ATB, ATD and ATC fonts the size string must match one of the listed pairs exactly, e.g.
    /// "22,22"; otherwise both derived values stay 0.
    /// </summary>
    public PrintFont(string code, string size, string format)
    {
      this.code = code;
      this.size = size;
      this.format = format;
      this.lineHeight = GetLineHeight(this);
      this.spaceDots = GetSpaceDots(this);
    }

    /// <summary>
    /// Returns the width of a space in the font's width table: 4 dots for AA and 6 for AB. Unknown
    /// codes or sizes return 0. ATA ignores size and always uses the 18 table.
    /// </summary>
    private int GetSpaceDots(PrintFont font)
    {
      int width = 0;

      if (font.code == "AA")
      {
        width = AaWidth.Width[' '];
      }
      else if (font.code == "AB")
      {
        width = AbWidth.Width[' '];
      }
      else if (font.code == "AD")
      {
        width = AdWidth.Width[' '];
      }
      else if (font.code == "ATB")
      {
        if (font.size == "40,40")
        {
          width = Atb40bWidth.Width[' '];
        }
        else if (font.size == "19,19")
        {
          width = Atb19Width.Width[' '];
        }
      }
      else if (font.code == "ATD")
      {
        if (font.size == "25,29")
        {
          width = Atd2529Width.Width[' '];
        }
        else if (font.size == "22,22")
        {
          width = Atd22Width.Width[' '];
        }
        else if (font.size == "27,27")
        {
          width = Atd27Width.Width[' '];
        }
        else if (font.size == "60,60")
        {
          width = Atd60Width.Width[' '];
        }
        else if (font.size == "20,20")
        {
          width = Atd20Width.Width[' '];
        }
      }
      else if (font.code == "ATC")
      {
        if (font.size == "22,22")
        {
          width = Atc22Width.Width[' '];
        }
        else if (font.size == "27,27")
        {
          width = Atc27Width.Width[' '];
        }
        else if (font.size == "20,20")
        {
          width = Atc20Width.Width[' '];
        }
      }
      else if (font.code == "ATA")
      {
        width = Ata18Width.Width[' '];
      }

      return width;
    }

    /// <summary>
    /// Returns the line height in dots, despite the local being named width. For sized fonts it
    /// equals the second number of the size, e.g. "25,29" gives 29. AA, AB, AD and ATA have fixed
    /// heights, and unmatched fonts give 0.
    /// </summary>
    private int GetLineHeight(PrintFont font)
    {
      int width = 0;

      if (font.code == "AA")
      {
        width = 16;
      }
      else if (font.code == "AB")
      {
        width = 22;
      }
      else if (font.code == "AD")
      {
        width = 31;
      }
      else if (font.code == "ATB")
      {
        if (font.size == "40,40")
        {
          width = 40;
        }
        else if (font.size == "19,19")
        {
          width = 19;
        }
      }
      else if (font.code == "ATD")
      {
        if (font.size == "25,29")
        {
          width = 29;
        }
        else if (font.size == "22,22")
        {
          width = 22;
        }
        else if (font.size == "27,27")
        {
          width = 27;
        }
        else if (font.size == "60,60")
        {
          width = 60;
        }
        else if (font.size == "20,20")
        {
          width = 20;
        }
      }
      else if (font.code == "ATC")
      {
        if (font.size == "22,22")
        {
          width = 22;
        }
        else if (font.size == "27,27")
        {
          width = 27;
        }
        else if (font.size == "20,20")
        {
          width = 20;
        }
      }
      else if (font.code == "ATA")
      {
        width = 18;
      }

      return width;
    }
  }


  /// <summary>
  /// Dot widths of each printable ASCII character, from space through '~', in the AA font; for
  /// example "Salt" adds up to 11+9+3+4 = 27. The static constructor builds the table once and
  /// wraps it read-only. Looking up any other character through the indexer throws
  /// KeyNotFoundException.
  /// </summary>
  public static class AaWidth
  {
    private static ReadOnlyDictionary<char, int> width;
    public static ReadOnlyDictionary<char, int> Width { get { return width; } }
    static AaWidth()
    {
      Dictionary<char, int> dictionary = new Dictionary<char, int>();
      dictionary.Add(' ', 4);
      dictionary.Add('!', 5);
      dictionary.Add('"', 6);
      dictionary.Add('#', 9);
      dictionary.Add('$', 9);
      dictionary.Add('%', 14);
      dictionary.Add('&', 11);
      dictionary.Add('\'', 3);
      dictionary.Add('(', 5);
      dictionary.Add(')', 5);
      dictionary.Add('*', 6);
      dictionary.Add('+', 9);
      dictionary.Add(',', 4);
      dictionary.Add('-', 5);
      dictionary.Add('.', 4);
      dictionary.Add('/', 4);
      dictionary.Add('0', 9);
      dictionary.Add('1', 9);
      dictionary.Add('2', 9);
      dictionary.Add('3', 9);
      dictionary.Add('4', 9);
      dictionary.Add('5', 9);
      dictionary.Add('6', 9);
      dictionary.Add('7', 9);
      dictionary.Add('8', 9);
      dictionary.Add('9', 9);
      dictionary.Add(':', 4);
      dictionary.Add(';', 4);
      dictionary.Add('<', 9);
      dictionary.Add('=', 9);
      dictionary.Add('>', 9);
      dictionary.Add('?', 9);
      dictionary.Add('@', 16);
      dictionary.Add('A', 11);
      dictionary.Add('B', 11);
      dictionary.Add('C', 12);
      dictionary.Add('D', 12);
      dictionary.Add('E', 11);
      dictionary.Add('F', 10);
      dictionary.Add('G', 12);
      dictionary.Add('H', 11);
      dictionary.Add('I', 3);
      dictionary.Add('J', 8);
      dictionary.Add('K', 11);
      dictionary.Add('L', 9);
      dictionary.Add('M', 13);
      dictionary.Add('N', 11);
      dictionary.Add('O', 12);
      dictionary.Add('P', 11);
      dictionary.Add('Q', 12);
      dictionary.Add('R', 11);
      dictionary.Add('S', 11);
      dictionary.Add('T', 9);
      dictionary.Add('U', 11);
      dictionary.Add('V', 11);
      dictionary.Add('W', 15);
      dictionary.Add('X', 11);
      dictionary.Add('Y', 9);
      dictionary.Add('Z', 9);
      dictionary.Add('[', 4);
      dictionary.Add('\\', 4);
      dictionary.Add(']', 4);
      dictionary.Add('^', 7);
      dictionary.Add('_', 9);
      dictionary.Add('`', 5);
      dictionary.Add('a', 9);
      dictionary.Add('b', 9);
      dictionary.Add('c', 8);
      dictionary.Add('d', 9);
      dictionary.Add('e', 9);
      dictionary.Add('f', 4);
      dictionary.Add('g', 9);
      dictionary.Add('h', 8);
      dictionary.Add('i', 4);
      dictionary.Add('j', 3);
      dictionary.Add('k', 8);
      dictionary.Add('l', 3);
      dictionary.Add('m', 13);
      dictionary.Add('n', 8);
      dictionary.Add('o', 9);
      dictionary.Add('p', 9);
      dictionary.Add('q', 9);
      dictionary.Add('r', 5);
      dictionary.Add('s', 8);
      dictionary.Add('t', 4);
      dictionary.Add('u', 8);
      dictionary.Add('v', 7);
      dictionary.Add('w', 11);
      dictionary.Add('x', 7);
      dictionary.Add('y', 7);
      dictionary.Add('z', 7);
      dictionary.Add('{', 5);
      dictionary.Add('|', 3);
      dictionary.Add('}', 5);
      dictionary.Add('~', 9);

      width = new ReadOnlyDictionary<char, int>(dictionary);
    }
  }

  /// <summary>
  /// The same character set as AaWidth but for the wider AB font. Here "Salt" adds up to 14+12+4+6
  /// = 36. As with AaWidth, characters outside space through '~' are absent, and indexing them
  /// throws.
  /// </summary>
  public static class AbWidth
  {
    private static ReadOnlyDictionary<char, int> width;
    public static ReadOnlyDictionary<char, int> Width { get { return width; } }
    static AbWidth()
    {
      Dictionary<char, int> dictionary = new Dictionary<char, int>();
      dictionary.Add(' ', 6);
      dictionary.Add('!', 6);
      dictionary.Add('"', 7);
      dictionary.Add('#', 12);
      dictionary.Add('$', 12);
      dictionary.Add('%', 19);
      dictionary.Add('&', 14);
      dictionary.Add('\'', 4);
      dictionary.Add('(', 7);
      dictionary.Add(')', 7);
      dictionary.Add('*', 8);
      dictionary.Add('+', 12);
      dictionary.Add(',', 6);
      dictionary.Add('-', 7);
      dictionary.Add('.', 6);
      dictionary.Add('/', 6);
      dictionary.Add('0', 12);
      dictionary.Add('1', 12);
      dictionary.Add('2', 12);
      dictionary.Add('3', 12);
      dictionary.Add('4', 12);
      dictionary.Add('5', 12);
      dictionary.Add('6', 12);
      dictionary.Add('7', 12);
      dictionary.Add('8', 12);
      dictionary.Add('9', 12);
      dictionary.Add(':', 6);
      dictionary.Add(';', 6);
      dictionary.Add('<', 12);
      dictionary.Add('=', 12);
      dictionary.Add('>', 12);
      dictionary.Add('?', 12);
      dictionary.Add('@', 21);
      dictionary.Add('A', 13);
      dictionary.Add('B', 14);
      dictionary.Add('C', 15);
      dictionary.Add('D', 15);
      dictionary.Add('E', 14);
      dictionary.Add('F', 13);
      dictionary.Add('G', 16);
      dictionary.Add('H', 14);
      dictionary.Add('I', 6);
      dictionary.Add('J', 11);
      dictionary.Add('K', 14);
      dictionary.Add('L', 12);
      dictionary.Add('M', 17);
      dictionary.Add('N', 14);
      dictionary.Add('O', 16);
      dictionary.Add('P', 14);
      dictionary.Add('Q', 16);
      dictionary.Add('R', 15);
      dictionary.Add('S', 14);
      dictionary.Add('T', 12);
      dictionary.Add('U', 14);
      dictionary.Add('V', 13);
      dictionary.Add('W', 21);
      dictionary.Add('X', 14);
      dictionary.Add('Y', 14);
      dictionary.Add('Z', 13);
      dictionary.Add('[', 6);
      dictionary.Add('\\', 6);
      dictionary.Add(']', 6);
      dictionary.Add('^', 8);
      dictionary.Add('_', 12);
      dictionary.Add('`', 7);
      dictionary.Add('a', 12);
      dictionary.Add('b', 11);
      dictionary.Add('c', 11);
      dictionary.Add('d', 11);
      dictionary.Add('e', 12);
      dictionary.Add('f', 6);
      dictionary.Add('g', 11);
      dictionary.Add('h', 11);
      dictionary.Add('i', 5);
      dictionary.Add('j', 4);
      dictionary.Add('k', 10);
      dictionary.Add('l', 4);
      dictionary.Add('m', 16);
      dictionary.Add('n', 11);
      dictionary.Add('o', 12);
      dictionary.Add('p', 11);
      dictionary.Add('q', 11);
      dictionary.Add('r', 7);
      dictionary.Add('s', 11);
      dictionary.Add('t', 6);
      dictionary.Add('u', 11);
      dictionary.Add('v', 11);
      dictionary.Add('w', 15);
      dictionary.Add('x', 10);
      dictionary.Add('y', 11);
      dictionary.Add('z', 9);
      dictionary.Add('{', 7);
      dictionary.Add('|', 6);
      dictionary.Add('}', 7);
      dictionary.Add('~', 12);

      width = new ReadOnlyDictionary<char, int>(dictionary);
    }
  }
}
