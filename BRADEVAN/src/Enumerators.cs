/*
 * Byte-backed enums and small interfaces shared across the app: the enums name modes, choices and
 * result codes, and the interfaces mark objects that report checked-state changes, can copy
 * themselves, carry a 16-bit SmallID, or keep dirty and delete flags.
 */
using System;
using System.ComponentModel;

namespace BRADEVAN
{

    public enum AccessLevel : byte
    {
        User,
        Supervisor,
        Admin
    }

    /// <summary>
    /// Values are set explicitly and skip numbers, so a stored byte maps to a member only by these
    /// exact numbers; casting an unlisted byte such as 6 gives an unnamed value rather than an
    /// error.
    /// </summary>
    public enum AutoReportReturnCode : byte
    {
        No_Error = 0,
        No_Data = 1,
        No_Action_Set = 2,
        File_Generation_Error = 3,
        Save_Error = 4,
        No_Save_Template = 5,
        Email_Error = 8,
        No_Email_Template = 10,
        Save_Email_Error = 12,
        No_Templates_Found = 15
    }

    public enum Choice : byte
    {
        /// <summary>
        /// Yes is 1 and No is 0, so a Choice converts to and from the usual 0/1 flag by a plain
        /// cast.
        /// </summary>
        Yes = 1,
        No = 0
    }

    public enum Country : byte
    {
        USA,
        Canada
    }

    public enum EmailProvider : byte
    {
        Hotmail,
        Yahoo,
        Gmail,
        Custom,
        Office365
    }

    public enum FoodTemp : byte
    {
        /// <summary>
        /// DescriptionAttribute holds the display text; the numeric values follow declaration
        /// order, so Hot_1Stage is 2, not 1.
        /// </summary>
        [Description("Hot (2 Stage)")]
        Hot_2Stage,
        [Description("Room")]
        Room,
        [Description("Hot (1 Stage)")]
        Hot_1Stage
    }

    public interface INotifyCheckedStateChanged : INotifyPropertyChanged
    {
        void OnCheckedStateChanged();
    }

    public interface INotifySortCheckedStateChanged : INotifyPropertyChanged
    {
        /// <summary>
        /// Unlike INotifyCheckedStateChanged, the handler here receives which Int16 ID changed and
        /// its new checked state.
        /// </summary>
        void OnCheckedStateChanged(Int16 id, bool isChecked);
    }

    public enum ImportType : byte
    {
        None,
        AutoImport,
        ManualImport
    }

    public enum InputType : byte
    {
        Probe,
        Keypad
    }

    public enum LabelTemplateType : byte
    {
        None,
        Prep_Compact,
        Prep_Large,
        Grab_n_Go
    }

    /// <summary>
    /// Explicit values keep each member's number fixed if members are reordered.
    /// </summary>
    public enum MemberType : byte
    {
        Multi = 0,
        Holding = 1,
        Cooking = 2,
        Cooling = 3,
        TILT = 4,
        Question = 5,
        CCP1 = 6
    }

    public enum MonthWeekIndex : byte
    {
        First,
        Second,
        Third,
        Fourth,
        Last
    }


    public enum GngFontProp : byte
    {
        Ingredients,
        Warning,
        Weight,
        Instructions,
        Footnote
    }

    public enum GroupLoadingCode : byte
    {
        Not_Loading,
        All_Devices,
        Certain_Devices
    }

    public interface IProgram
    {
        string Name { get; }
        Int16 SmallID { get; set; }
        bool Load { get; set; }
        bool CheckOffItems { get; set; }
        bool AutoReset { get; set; }
        MemberType ProgramMemberType { get; set; }
        Int16[] ProgramElements { get; set; }
        Int16[] ReminderAlarms { get; set; }
        Int16 GroupID { get; set; }
    }

    public interface IProgramElement
    {
        Int16 SmallID { get; set; }
        string Name { get; set; }
        Int16[] Items { get; set; }
    }

    public interface IReplicableItem
    {
        object Replicate();
    }
    
    public interface ITrackDBChanges 
    {
        bool ToDelete { get; set; }
        bool IsDirty { get; set; }
        /// <summary>
        /// ID is an int here, while SmallID elsewhere in this file is an Int16.
        /// </summary>
        int ID { get; set; }
        string Name { get; set; }
    }

    public interface ITrackDataGridChanges
    {
        bool DataGridIsDirty { get; set; }
    }

    public interface ITrackDynamicReplicateChanges
    {
        /// <summary>
        /// Takes the Program whose dynamic collection is to be marked dirty.
        /// </summary>
        void SetDynamicCollectionDirty(Program prog);
    }

    public interface ITrackSmallID
    {
        Int16 SmallID { get; set; }
    }

}
