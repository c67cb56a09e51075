using System;

namespace BRADEVAN
{
    /// <summary>
    /// Stored as a byte in ReportTemplates.ViewScope (default 0 = Day). CurrentDay, WholeWeek,
    /// WholeMonth and DateRange are the page's names for the same scopes; Area and Restaurant are
    /// what imports set where the database upgrade sets Day and Week.
    /// </summary>
    public enum Scope : byte
    {
        Day = 0,
        Week = 1,
        Month = 2,
        Custom = 3,
        Schedule = 4,
        CurrentDay = Day,
        Area = Day,
        WholeWeek = Week,
        Restaurant = Week,
        WholeMonth = Month,
        DateRange = Custom
    }

    /// <summary>
    /// Values 2 to 5 are the stored paper numbers the database upgrade maps to _2_x_2,
    /// _Continuous, _2nd_Continuous and _3rd_Continuous; 0 and 1 are kept as stored.
    /// </summary>
    public enum PaperType : byte
    {
        DirectThermal = 0,
        Perforated = 1,
        _2_x_2 = 2,
        _Continuous = 3,
        _2nd_Continuous = 4,
        _3rd_Continuous = 5,
        Continuous = _Continuous,
        DirectThermalRp40 = 6,
        DirectThermalRp50,
        PerforatedRp40,
        PerforatedRp50,
        ContinuousRp40,
        ContinuousRp50,
        ContinuousRoll,
        SplitLabelContRoll,
        UrlPaperPreCapturedCont,
        Landscape2Wide5InCut,
        GngLandscape2Wide5InCut,
        UrlPrimaryGngLandscape2Wide5InCut,
        EeLabelSplitPort,
        GngLabelSplitPort,
        UrlPrimaryGngLabelSplitPort,
        PFIntegrated,
        PFUtilLrg1,
        PFUtilLrg2,
        PFUtilLrg3,
        PFScaleLrg1,
        PFScaleLrg2,
        PFScaleLrg3,
        PFScaleSm1,
        PFScaleSm2,
        PFScaleSm3
    }

    /// <summary>
    /// DisplayLeft and DisplayCenter are the label generator's names for Left and Center.
    /// </summary>
    public enum TextAlign : byte
    {
        Left = 0,
        Center = 1,
        Right = 2,
        DisplayLeft = Left,
        DisplayCenter = Center
    }

    public enum NutriFactsFormat : byte
    {
        NRegL,
        NPartSm,
        SingleImage,
        SheetBySheet,
        TR,
        CA,
        Format2,
        TestContainer
    }

    public enum UseByFocus : byte
    {
        None,
        Day,
        Days,
        Hours,
        Both,
        ManufacJustNow,
        ManufacOnOrg,
        ManufacDayTime
    }

    /// <summary>
    /// Stored in ChecklistItems.AnswerType (default 0). Custom and Photo both stand for a former
    /// CustomAnswer question (database upgrade and settings import respectively).
    /// </summary>
    public enum QuestionType : byte
    {
        MultipleSelect = 0,
        SmallNumeric = 1,
        LargeNumeric = 2,
        Temperature = 3,
        InformationLink = 4,
        Custom = 5,
        Photo = Custom
    }

    /// <summary>
    /// Event outcome IDs as assigned when probe data is read; names are shown with underscores
    /// as spaces.
    /// </summary>
    public enum Outcome : byte
    {
        Too_Low = 10,
        Answer = 12,
        Answer_Alert = 13,
        No = 14,
        Yes = 15,
        No_Alert = 16,
        Yes_Alert = 17,
        Too_High = 20,
        Check_Out = 30,
        Manual_Input = 40,
        Log_On = 45,
        Check_In = 50,
        Zone_Disabled = 60,
        Shock_Incident_Confirmed = 65,
        In_Range = 70,
        Zones_Cleared = 75,
        Zone_Enabled = 80,
        SP_Plug = 85,
        Paused_For_Respop = 90,
        Continued_After_Respop = 100,
        Temp_In_Range = 105,
        Ready_To_Temp = 106,
        Service_Round_Cancelled = 110,
        Service_Round_Finalized = 120,
        Unit_Inspection = 125,
        Check_In_Other_Open = 130,
        Check_Out_Wrong_User = 140,
        Service_Round_OK = 150,
        Service_Round_Too_High = 160,
        Service_Round_Too_Low = 170,
        Service_Round_Out_Of_Range = 180,
        Out_Of_Range_Respop = 190,
        Out_Of_Spec_Link_Down = 200,
        Out_Of_Spec_Link_Up = 201,
        Short_Out_Of_Range = 202,
        Long_Out_Of_Range = 203,
        Wake_Up_Received = 204,
        SI_Updated = 206,
        Wake_Up_Response_Sent = 209,
        Lost_Comm_Out_Of_Range = 210,
        Lost_Comm_Short_Out_Of_Range = 211,
        Lost_Comm_Long_Out_Of_Range = 212,
        Lost_Comm_In_Spec_Now_Out_Of_Range = 213,
        Lost_Comm_In_Spec_Now_Short_Out_Of_Range = 214,
        Lost_Comm_In_Spec_Now_Long_Out_Of_Range = 215,
        Lost_Comm_In_Spec = 216,
        Lost_Comm_Resuscitate_Out_Of_Range = 217,
        Lost_Comm_Resuscitate_Short_Out_Of_Range = 218,
        Lost_Comm_Resuscitate_Long_Out_Of_Range = 219
    }

    public enum ReportInterval : byte
    {
        Daily = 0,
        Weekly = 1,
        Monthly = 2,
        DAILY = Daily,
        WEEKLY = Weekly,
        MONTHLY = Monthly
    }

    /// <summary>
    /// Stored as GlobalSettings.ReportPageLayout. The preview's Portrait, Landscape, Border and
    /// PortraitBorder (layout choices 0 to 3) are the letter and legal page sizes in that order.
    /// </summary>
    public enum PageMode : byte
    {
        LetterPortrait = 0,
        LetterLandscape = 1,
        LegalLandscape = 2,
        LegalPortrait = 3,
        Portrait = LetterPortrait,
        Landscape = LetterLandscape,
        Border = LegalLandscape,
        PortraitBorder = LegalPortrait
    }

    public static class DateTimeFiscalExtensions
    {
        /// <summary>
        /// The date of the day on or before this date that is the fiscal week start set in the
        /// admin view settings (0 = Sunday ... 6 = Saturday).
        /// </summary>
        public static DateTime FirstDayOfFiscalWeek(this DateTime date)
        {
            int start = Repository.Instance.AdminSettings.FiscalWeekStart % 7;
            return date.Date.AddDays(-(((int)date.DayOfWeek - start + 7) % 7));
        }

        internal static DateTime AtTime(this DateTime day, int hour12, int minute, bool am)
        {
            return day.Date.AddHours(hour12 % 12 + (am ? 0 : 12)).AddMinutes(minute);
        }

        internal static string TimeStr(int hour12, int minute, bool am)
        {
            return hour12 + ":" + minute.ToString("d2") + (am ? " AM" : " PM");
        }
    }
}
