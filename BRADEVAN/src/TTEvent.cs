/*
 * Holds one logged event as read back from storage, plus two derived fields. Setting
 * CorrectiveOption recomputes Outcome, a display text built from OutcomeID and the corrective
 * option, and ColorCode, a number that groups outcome IDs. The derivation reads OutcomeID at that
 * moment, so OutcomeID must be set first, as the constructor and the readers in TTDatabase do;
 * changing OutcomeID later leaves both derived fields stale until CorrectiveOption is set again.
 * EnsureCSVFriendly edits text fields in place so that no double quote is directly followed by a
 * comma.
 */
using System;
using System.Windows;

namespace BRADEVAN
{
    public class TTEvent
    {
        private long eventNum;
        /// <summary>
        /// Backing field for CorrectiveOption, which needs an explicit setter so it can derive
        /// Outcome and ColorCode.
        /// </summary>
        private string correctiveOption;

        public long EventNum { get { return eventNum; } set { eventNum = value; } }
        public string UnitSerial { get; set; }
        public string UnitName { get; set; }
        public string User { get; set; }
        public DateTime EventDateTime { get; set; }
        public string Item { get; set; }
        public string ProgramGroup { get; set; }
        public string Program { get; set; }
        public string Equipment { get; set; }
        public string SafeZone { get; set; }
        public Int16? ZoneMin { get; set; }
        public Int16? ZoneMax { get; set; }
        public Int16? Temp { get; set; }
        public byte OutcomeID { get; set; }
        public string Outcome { get; set; }
        public string CorrectiveOption
        {
            get { return correctiveOption; }
            set
            {
                correctiveOption = value;
                // Outcome and ColorCode are derived only here, so an event whose CorrectiveOption
                // is never set keeps Outcome null and ColorCode 0.
                Outcome = ComputeOutcome(OutcomeID, correctiveOption);
                this.ColorCode = ComputeColorCode(OutcomeID);
            }
        }
        public string Comments { get; set; }
        public string VerifiedBy { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
        /// <summary>
        /// Set only by the full constructor; nothing in this class derives it from OutcomeID.
        /// </summary>
        public int OutcomeCode { get; set; }     
        public int ColorCode { get; set; }

        public TTEvent() { }

        public TTEvent(long eventNum, string unitSer, string unitName, string user, DateTime eventDT, string item,
            string progGroup, string program, string equip, string zone, short min, short max, Int16? temp, byte outcomeId, string corrOption,
            string comments, string verifiedBy, string question, string answer, int outcomeCode,  int colorCode)
        {
            EventNum = eventNum;
            UnitSerial = unitSer;
            UnitName = unitName;
            User = user;
            EventDateTime = eventDT;
            Item = item;
            ProgramGroup = progGroup;
            Program = program;
            Equipment = equip;
            SafeZone = zone;
            ZoneMin = min;
            ZoneMax = max;
            Temp = temp;
            // Must stay above CorrectiveOption, because that setter reads OutcomeID. If this line
            // moved below it, both derived fields would be computed from 0, giving Outcome "-" and
            // ColorCode 5.
            OutcomeID = outcomeId;
            CorrectiveOption = corrOption;
            Comments = comments;
            VerifiedBy = verifiedBy;
            Question = question;
            Answer = answer;
            OutcomeCode = outcomeCode;
        }
        
        /// <summary>
        /// Zero means no outcome and gives "-". The out-of-range codes prefix the corrective
        /// option, so outcome 10 with option Discard gives "Out of Range - Discard". Codes 12 and
        /// 13 return the option text unchanged, and codes not listed fall back to their name in the
        /// Outcome enum with underscores turned into spaces.
        /// </summary>
        public string ComputeOutcome(byte outcomeId, string corrAction)
        {
            if (outcomeId == 0)
                return "-";

            string outcome;

            switch (outcomeId)
            {
                case 10:
                case 20:
                case 90:
                case 100:
                case 180:
                case 190:
                    outcome = "Out of Range - " + corrAction;
                    break;
                case 110:
                    outcome = "TILT Period End - Consumed";
                    break;
                case 120:
                    outcome = "TILT Period End - Discarded";
                    break;
                case 130:
                    outcome = "TILT Item Temp";
                    break;
                case 14:
                case 16:
                    outcome = "No";
                    break;
                case 15:
                case 17:
                    outcome = "Yes";
                    break;
                case 12:
                case 13:
                    outcome = corrAction;
                    break;
                case 206:
                    outcome = "Cooked - In Range";
                    break;
                case 203:
                    outcome = "Item Purged";
                    break;
                case 211:
                    outcome = "Cooling - 1st Stage";
                    break;
                case 213:
                    outcome = "Cooling - Final Stage";
                    break;
                case 215:
                    outcome = "Item Discarded";
                    break;
                case 216:
                    outcome = "Reheat Selected";
                    break;
                case 217:
                    outcome = "Expired Item Purged";
                    break;
                case 65:
                case 125:
                case 204:
                case 209:
                    outcome = "Not Served";
                    break;
                default:
                    outcome = Enum.GetName(typeof(Outcome), outcomeId).Replace('_', ' ');
                    break;
            }
            return outcome;
        }

        /// <summary>
        /// Sorts outcome IDs into numbered colour groups: 215 gives 6, 130 gives 9, and any ID not
        /// listed falls to 5, the same group as 30, 40, 50, 65 and 105.
        /// </summary>
        public int ComputeColorCode(byte outcomeId)
        {
            int colorCode;

            switch (outcomeId)
            {
                case 70:
                case 206:
                case 212:
                case 214:
                case 219:
                    colorCode = 4;
                    break;
                case 90:
                case 100:
                case 180:
                case 190:
                    colorCode = 8;
                    break;
                case 10:
                case 13:
                case 16:
                case 17:
                case 20:
                case 215:
                    colorCode = 6;
                    break;
                case 30:
                case 40:
                case 50:
                case 65:
                case 105:
                    colorCode = 5;
                    break;
                case 45:
                case 60:
                case 75:
                case 80:
                case 106:
                case 140:
                case 217:
                    colorCode = 10;
                    break;
                case 85:
                    colorCode = 7;
                    break;
                case 12:
                case 14:
                case 15:
                    colorCode = 1;
                    break;
                case 110:
                case 120:
                case 125:
                case 130:
                case 150:
                case 160:
                case 170:
                    colorCode = 9;
                    break; 
                case 200:
                case 201:
                case 202:
                case 203:
                case 204:
                    colorCode = 2;
                    break;
                case 209:
                case 210:
                case 211:
                case 213:
                case 216:
                case 218:
                    colorCode = 3;
                    break;
                default:
                    colorCode = 5;
                    break;
            }

            return colorCode;
        }


        // need to replace strings with unnecessary comma at end and preceding comma quotes
        public void EnsureCSVFriendly()
        {
            // Only these eleven fields are rewritten; UnitSerial, CorrectiveOption and Outcome are
            // left as they are.
            UnitName = ReplaceProblemCharCombination(UnitName);
            User = ReplaceProblemCharCombination(User);
            ProgramGroup = ReplaceProblemCharCombination(ProgramGroup);
            Program = ReplaceProblemCharCombination(Program);
            Equipment = ReplaceProblemCharCombination(Equipment);
            Question = ReplaceProblemCharCombination(Question);
            Item = ReplaceProblemCharCombination(Item);
            Answer = ReplaceProblemCharCombination(Answer);
            SafeZone = ReplaceProblemCharCombination(SafeZone);
            Comments = ReplaceProblemCharCombination(Comments);
            VerifiedBy = ReplaceProblemCharCombination(VerifiedBy);
        }

        private string ReplaceProblemCharCombination(string input)
        {
            if (input == null)
                return null;

            // Each double quote directly followed by a comma becomes a single quote and comma, so
            // He said "ok", then becomes He said "ok', then; a null field stays null.
            return input.Replace("\",", "',");
        }
    }

    // Subclass of TTEvent used to represent users own first to log event for combined log data.
    public class TTFirstEvent : TTEvent
    {
        /// <summary>
        /// Adds no members; an instance differs from a TTEvent only in its runtime type.
        /// </summary>
        public TTFirstEvent()
        {
        }
    }

}
