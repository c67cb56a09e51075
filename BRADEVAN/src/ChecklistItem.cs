/*
 * Holds a checklist question and its answer settings, with change notices for binding. The answer
 * pool is kept as one string whose answers are joined by a separator that begins with a backspace
 * character. AnswerPool splits that string, and the indexer reads single answers from it or
 * rewrites them into it. The full constructor converts the stored Celsius temperature limits to
 * Fahrenheit when the admin temperature units are 'F'.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BRADEVAN
{
    public class ChecklistItem : INotifyPropertyChanged, ITrackSmallID
    {
        /// <summary>
        /// The separator is the only split point, so an answer that contains this exact text is
        /// split in two when it is read back.
        /// </summary>
        private const string ANSWER_SEPARATOR = "\u0008, ";

        private short smallId;
        private string name;
        private string question;
        private bool answer;
        private short[] assignedChecklists = new short[0];
        private string answerPoolStr;
        private int answerIndex;
        private bool customAnswer;
        private QuestionType answerType;
        private string numericUnits;
        private short numericMin;
        private short numericMax;
        private float tempMin;
        private float tempMax;
        private string comment;
        private bool alertUser;
        private bool logAnswer;
        private short[] conditionalQuestions = new short[0];
        private bool allowUndoOpt;

        public ChecklistItem(short smallId, string name, string question, bool answer, short[] assignedChecklists, string answerPoolStr, int answerIndex, bool customAnswer,
            QuestionType answerType, string numericUnits, short numericMin, short numericMax, float tempMin, float tempMax, string comment, bool alertUser, bool logAnswer,
            short[] conditionalQuestions, bool allowUndoOpt, bool isRequiredIfEnabled)
        {
            // The units are read once per construction; with 'F', a stored limit of 5 becomes 5 ×
            // 1.8 + 32 = 41, and 60 becomes 140.
            bool fahrenheit = Repository.Instance.AdminSettings.TempUnits == 'F';

            SmallID = smallId;
            Name = name;
            Question = question;
            Answer = answer;
            AssignedChecklists = assignedChecklists;
            AnswerPoolStr = answerPoolStr;
            AnswerIndex = answerIndex;
            CustomAnswer = customAnswer;
            AnswerType = answerType;
            NumericUnits = numericUnits;
            NumericMin = numericMin;
            NumericMax = numericMax;
            // Stored in Celsius; shown in the user's units.
            TempMin = fahrenheit ? tempMin * 1.8f + 32f : tempMin;
            TempMax = fahrenheit ? tempMax * 1.8f + 32f : tempMax;
            Comment = comment;
            AlertUser = alertUser;
            LogAnswer = logAnswer;
            // A null list becomes an empty array here; the other arrays are stored as passed.
            ConditionalQuestions = conditionalQuestions ?? new short[0];
            AllowUndoOpt = allowUndoOpt;
            IsRequiredIfEnabled = isRequiredIfEnabled;
        }

        /// <summary>
        /// Leaves every field at its default, with the two ID arrays empty and AnswerPoolStr null.
        /// </summary>
        public ChecklistItem()
        {
        }

        public short SmallID { get => smallId; set => Set(ref smallId, value); }

        [Required(AllowEmptyStrings = false, ErrorMessage = "Question name cannot be blank.")]
        [UniqueQuestion(ErrorMessage = "Question name already exists.")]
        public string Name { get => name; set => Set(ref name, value); }

        public string Question { get => question; set => Set(ref question, value); }

        public bool Answer { get => answer; set => Set(ref answer, value); }

        public short[] AssignedChecklists { get => assignedChecklists; set => Set(ref assignedChecklists, value); }

        public string AnswerPoolStr
        {
            get { return answerPoolStr; }
            set
            {
                // AnswerPool is computed from this string, so its change notice is raised here as
                // well.
                Set(ref answerPoolStr, value);
                OnPropertyChanged("AnswerPool");
            }
        }

        public string[] AnswerPool
        {
            // A null or empty string gives no answers; otherwise empty parts are kept, so "a"
            // followed by the separator and nothing else gives two answers, the second one empty.
            get { return string.IsNullOrEmpty(answerPoolStr) ? new string[0] : answerPoolStr.Split(new[] { ANSWER_SEPARATOR }, StringSplitOptions.None); }
        }

        /// <summary>
        /// The answer at the given place of the pool, "" past its end. Setting one rewrites the
        /// pool without its blank answers, so the unit gets no empty answer.
        /// </summary>
        public string this[int index]
        {
            // The pool is split again on every access, and any index at or past its end reads as
            // an empty string.
            get { return index < AnswerPool.Length ? AnswerPool[index] : ""; }
            set
            {
                // The pool is padded with nulls up to index + 1 entries so the slot exists: with
                // pool {a, b}, setting index 4 gives {a, b, null, null, v}, and the blank filter
                // then stores a, b and v only, so the new answer ends up at index 2, not 4.
                string[] pool = AnswerPool.Concat(new string[Math.Max(0, index + 1 - AnswerPool.Length)]).ToArray();
                pool[index] = value;
                AnswerPoolStr = string.Join(ANSWER_SEPARATOR, pool.Where(answer => !string.IsNullOrWhiteSpace(answer)));
                // Bindings to the indexer listen for the name Item[].
                OnPropertyChanged("Item[]");
            }
        }

        public int AnswerIndex { get => answerIndex; set => Set(ref answerIndex, value); }

        public bool CustomAnswer { get => customAnswer; set => Set(ref customAnswer, value); }

        public QuestionType AnswerType { get => answerType; set => Set(ref answerType, value); }

        public string NumericUnits { get => numericUnits; set => Set(ref numericUnits, value); }

        public short NumericMin { get => numericMin; set => Set(ref numericMin, value); }

        public short NumericMax { get => numericMax; set => Set(ref numericMax, value); }

        public float TempMin { get => tempMin; set => Set(ref tempMin, value); }

        public float TempMax { get => tempMax; set => Set(ref tempMax, value); }

        public string Comment { get => comment; set => Set(ref comment, value); }

        public bool AlertUser { get => alertUser; set => Set(ref alertUser, value); }

        public bool LogAnswer { get => logAnswer; set => Set(ref logAnswer, value); }

        public short[] ConditionalQuestions { get => conditionalQuestions; set => Set(ref conditionalQuestions, value); }

        public bool AllowUndoOpt { get => allowUndoOpt; set => Set(ref allowUndoOpt, value); }

        /// <summary>
        /// This is an auto-property, so changing it raises no change notice.
        /// </summary>
        public bool IsRequiredIfEnabled { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns and notifies on every set, using the caller's property name.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
