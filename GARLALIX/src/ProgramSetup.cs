using System;
using System.Collections.Generic;
using System.Linq;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// The probe-program rules behind the TempTaking page that need no screen: row limits, the
    /// load limit a handheld unit accepts, and the clean-up of programs and their dynamic groups.
    /// </summary>
    public static class ProgramSetup
    {
        /// <summary>
        /// A handheld unit accepts at most this many programs per group, and a calendar day is one
        /// such group.
        /// </summary>
        public const int LoadLimit = 15;

        public static Dictionary<string, int> RowLimits { get; } = new Dictionary<string, int>
        {
            { "Programs", 250 },
            { "Items", 2000 },
            { "Equipment", 250 },
            { "Cooking", 250 },
            { "CoolingGroups", 250 },
            { "TiltSets", 250 },
            { "ChecklistItems", 250 },
            { "Checklists", 250 },
            { "Templates", 30 }, { "PeriodicReports", 20 }, { "IANotifications", 20 }
        };

        public static bool IsRowLimitReached(string tag, int rowCount)
        {
            return rowCount >= RowLimits[tag];
        }

        /// <summary>
        /// True when the program may be loaded: fewer than LoadLimit other programs of its group
        /// (all programs when groups are off) are loaded.
        /// </summary>
        public static bool CanLoad(Program prog)
        {
            bool byGroup = Repository.Instance.GlobalSettings.EnableProgramGroups;
            return Repository.Instance.Programs.Count(p => p != prog && p.Load && (!byGroup || p.GroupID == prog.GroupID)) < LoadLimit;
        }

        /// <summary>
        /// True when the calendar program's day holds fewer than LoadLimit other programs.
        /// </summary>
        public static bool CanAddToDay(CalendarProgram prog)
        {
            return Repository.Instance.CalendarPrograms.Count(p => p != prog && p.Date == prog.Date) < LoadLimit;
        }

        /// <summary>
        /// Loads each given calendar program while its day has fewer than LoadLimit loaded programs.
        /// </summary>
        public static void RefreshLoadStatus(IEnumerable<CalendarProgram> programs)
        {
            foreach (CalendarProgram prog in programs)
            {
                prog.Load = Repository.Instance.CalendarPrograms.Count(p => p != prog && p.Load && p.Date == prog.Date) < LoadLimit;
            }
        }

        /// <summary>
        /// Strips the IDs from the elements of the programs and calendar programs of the given
        /// type; a program left without elements is unloaded unless it is being edited. Each list
        /// is saved when one of its programs changed.
        /// </summary>
        public static void RemoveElementsFromPrograms(short[] ids, MemberType type)
        {
            if (Strip(Repository.Instance.Programs, ids, type))
                SavePrograms();
            if (Strip(Repository.Instance.CalendarPrograms, ids, type))
                SaveCalendarPrograms();
        }

        private static bool Strip(IEnumerable<IProgram> programs, short[] ids, MemberType type)
        {
            bool changed = false;
            foreach (IProgram prog in programs.Where(p => p.ProgramMemberType == type && p.ProgramElements != null))
            {
                if (!prog.ProgramElements.Any(id => ids.Contains(id)))
                    continue;
                changed = true;
                prog.ProgramElements = prog.ProgramElements.Where(id => !ids.Contains(id)).ToArray();
                if (prog.ProgramElements.Length == 0 && prog != Repository.Instance.ProgramBeingEdited)
                    prog.Load = false;
            }
            return changed;
        }

        /// <summary>
        /// Drops the one-item and dynamic groups of the given (deleted) programs; returns the member
        /// types whose collections changed.
        /// </summary>
        public static HashSet<MemberType> RemoveDynamicGroups(ICollection<short> programIds)
        {
            Repository repo = Repository.Instance;
            var changed = new HashSet<MemberType>();
            if (repo.OneItemGroups.RemoveAll(g => programIds.Contains(g.ProgramID)) > 0)
                changed.Add(MemberType.Holding);
            if (repo.DynamicTiltGroups.RemoveAll(g => programIds.Contains(g.ProgramID)) > 0)
                changed.Add(MemberType.TILT);
            if (repo.DynamicChecklists.RemoveAll(g => programIds.Contains(g.ProgramID)) > 0)
                changed.Add(MemberType.Question);
            foreach (DynamicCookingGroup grp in repo.DynamicCookingGroups.Where(g => programIds.Contains(g.ProgramID)).ToList())
            {
                repo.CookingItems.RemoveAll(ci => grp.Items.Contains(ci.SmallID));
                repo.DynamicCookingGroups.Remove(grp);
                changed.Add(MemberType.Cooking);
            }
            if (repo.DynamicCoolingGroups.RemoveAll(g => programIds.Contains(g.ProgramID)) > 0)
                changed.Add(MemberType.Cooling);
            return changed;
        }

        /// <summary>
        /// Writes the one-item and dynamic group collections of the given member types.
        /// </summary>
        public static void SaveDynamicGroups(ICollection<MemberType> types)
        {
            Repository repo = Repository.Instance;
            TTDatabase db = repo.TTDatabase;
            if (types.Contains(MemberType.Holding))
                db.SaveOneItemGroups(repo.OneItemGroups.ToList(), true);
            if (types.Contains(MemberType.TILT))
                db.SaveDynamicTiltGroups(repo.DynamicTiltGroups.Select(g => new DBReadyDynamicTiltGroup(g)).ToList(), true);
            if (types.Contains(MemberType.Question))
                db.SaveDynamicChecklists(repo.DynamicChecklists.Select(g => new DBReadyDynamicChecklist(g)).ToList(), true);
            if (types.Contains(MemberType.Cooking))
            {
                db.SaveCookingItems(repo.CookingItems.Select(ci => new DBReadyCookingItem(ci)).ToList());
                db.SaveDynamicCookingGroups(repo.DynamicCookingGroups.Select(g => new DBReadyDynamicCookingGroup(g)).ToList(), true);
            }
            if (types.Contains(MemberType.Cooling))
                db.SaveDynamicCoolingGroups(repo.DynamicCoolingGroups.Select(g => new DBReadyDynamicCoolingGroup(g)).ToList(), true);
        }

        public static void SavePrograms()
        {
            Repository.Instance.TTDatabase.SavePrograms(Repository.Instance.Programs.Select(p => new DBReadyProgram(p)).ToList(), true);
        }

        public static void SaveCalendarPrograms()
        {
            Repository.Instance.TTDatabase.SaveCalendarPrograms(Repository.Instance.CalendarPrograms.Select(p => new DBReadyCalendarProgram(p)).ToList(), true);
        }

        /// <summary>
        /// Removes deleted checklist items from the checklists and question programs that hold
        /// them, saving what changed, then writes the checklist items.
        /// </summary>
        public static void SaveChecklistItems(IEnumerable<ChecklistItem> items, short[] deletedIds)
        {
            Repository repo = Repository.Instance;
            if (deletedIds.Length > 0)
            {
                List<Checklist> checklists = repo.Checklists.Where(c => c.Items != null && c.Items.Any(id => deletedIds.Contains(id))).ToList();
                checklists.ForEach(c => c.Items = c.Items.Where(id => !deletedIds.Contains(id)).ToArray());
                if (checklists.Count > 0)
                    repo.TTDatabase.SaveChecklists(repo.Checklists.Select(c => new DBReadyChecklist(c)).ToList());
                List<DynamicChecklist> dynamic = repo.DynamicChecklists.Where(c => c.Items != null && c.Items.Any(id => deletedIds.Contains(id))).ToList();
                dynamic.ForEach(c => c.Items = c.Items.Where(id => !deletedIds.Contains(id)).ToArray());
                if (dynamic.Count > 0)
                    SaveDynamicGroups(new[] { MemberType.Question });
            }
            repo.TTDatabase.SaveChecklistItems(items.Where(i => !string.IsNullOrWhiteSpace(i.Name)).Select(i => new DBReadyChecklistItem(i)).ToList());
        }
    }
}
