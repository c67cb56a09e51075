/*
 * Builds a serializable storage form of a ChecklistItem. Most question and answer settings are
 * copied as they stand, and the assigned checklist and conditional question ID lists become byte
 * arrays through the shared TTDatabase. The temperature limits are converted to Celsius when the
 * admin settings select Fahrenheit, and are otherwise kept as given. Because the unit is read at
 * construction time, the stored limits depend on the setting in force then. The empty constructor
 * allows an instance to be built by setting properties one at a time.
 */
using System;

namespace BRADEVAN
{
    [Serializable]
    // DB READY ITEMS
    public class DBReadyChecklistItem : ITrackSmallID
    {
        public Int16 SmallID { get; set; }
        public string Name { get; set; }
        public string Question { get; set; }
        public bool Answer { get; set; }
        public byte[] AssignedChecklists { get; set; }
        public string AnswerPoolStr { get; set; }
        public byte AnswerIndex { get; set; }
        public bool CustomAnswer { get; set; }
        public QuestionType AnswerType { get; set; }
        public string NumericUnits { get; set; }
        public Int16 NumericMin { get; set; }
        public Int16 NumericMax { get; set; }
        public float TempMin { get; set; }
        public float TempMax { get; set; }
        public string Comment { get; set; }
        public bool AlertUser { get; set; }
        public bool LogAnswer { get; set; }
        public byte[] ConditionalQuestions { get; set; }
        public bool AllowUndoOpt { get; set; }
        public DBReadyChecklistItem(ChecklistItem item)
        {
            this.SmallID = item.SmallID;
            this.Name = item.Name;
            this.Question = item.Question;
            this.Answer = item.Answer;
            this.AssignedChecklists = Repository.Instance.TTDatabase.SerializeIDArray(item.AssignedChecklists);
            this.AnswerPoolStr = item.AnswerPoolStr;
            // Convert.ToByte checks the range, so an AnswerIndex below 0 or above 255 throws
            // OverflowException instead of wrapping.
            this.AnswerIndex = Convert.ToByte(item.AnswerIndex);
            this.CustomAnswer = item.CustomAnswer;
            this.AnswerType = item.AnswerType;
            this.NumericUnits = item.NumericUnits;
            this.NumericMin = item.NumericMin;
            this.NumericMax = item.NumericMax;
            this.Comment = item.Comment;
            this.AlertUser = item.AlertUser;
            this.LogAnswer = item.LogAnswer;
            this.ConditionalQuestions = Repository.Instance.TTDatabase.SerializeIDArray(item.ConditionalQuestions);
            this.AllowUndoOpt = item.AllowUndoOpt;

            // if this user's temp units is in fahrenheit
            if (Repository.Instance.AdminSettings.TempUnits == 'F')
            {
                // Fahrenheit to Celsius: for example, 41 °F gives (41 − 32) / 1.8 = 5 and 32 °F
                // gives 0.
                this.TempMin = (item.TempMin - 32) / 1.8f;
                this.TempMax = (item.TempMax - 32) / 1.8f;
            }
            else
            {
                // Any TempUnits value other than 'F', not only 'C', counts as already in the
                // stored unit, so the limits are copied unchanged.
                this.TempMin = item.TempMin;
                this.TempMax = item.TempMax;
            }
        }
        public DBReadyChecklistItem() { }
    }
}
