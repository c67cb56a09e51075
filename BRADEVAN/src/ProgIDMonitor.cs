/*
 * Hand out unused 16-bit IDs for programs, calendar programs and cooking items, filling gaps in
 * the IDs already in the repository. Each monitor copies and sorts the existing SmallIDs once, in
 * its constructor, and then walks that list with a cursor (counter) alongside a candidate ID
 * (nextId); both only move forward, so repeated GetNextID calls are cheap and never repeat an ID.
 * Items added to the repository after construction are not seen, so one instance should be used
 * for one batch of new IDs. The calendar monitor can also skip its candidate past a given number.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRADEVAN
{
    public class ProgIDMonitor
    {
        /// <summary>
        /// Sorted snapshot of SmallIDs taken at construction; the scan in GetNextID depends on
        /// ascending order.
        /// </summary>
        List<Int16> idsInUse;

        /// <summary>
        /// Index of the first used ID not yet passed; starts at 0.
        /// </summary>
        Int16 counter;
        /// <summary>
        /// First candidate ID; values below it are never returned.
        /// </summary>
        Int16 nextId = 3;

        public ProgIDMonitor()
        {
            this.idsInUse = GetUsedIDs();
        }

        /// <summary>
        /// Private variables ensure that the ID is unique, 
        /// and related to the order in which elements are created.
        /// GetNextID returns the next available ID.
        /// </summary>
        public Int16 GetNextID()
        {
            // Trace with used IDs {3,4,7}: candidate 3 and 4 are taken, 5 is returned; next call
            // returns 6; the call after hits 7, moves on and returns 8.
            Int16 availableID = this.nextId;

            while (this.counter < this.idsInUse.Count)
            {
                // Used IDs below the candidate, including duplicates left behind after a match,
                // are skipped.
                if (this.idsInUse[this.counter] < this.nextId)
                {
                    this.counter++;
                    continue;
                }
                // A used ID above the candidate means the candidate lies in a gap and is free.
                if (this.idsInUse[this.counter] != this.nextId)
                {
                    this.nextId++;
                    return availableID;
                }
                else
                {
                    this.counter++;
                    // Candidate is taken, so try the next number; Convert.ToInt16 throws
                    // OverflowException past Int16.MaxValue.
                    availableID = this.nextId = Convert.ToInt16(this.nextId + 1);
                }
            }
            // No used IDs remain ahead, so every number from here up is free.
            this.nextId++;
            return availableID;
        }

        List<Int16> GetUsedIDs()
        {
            List<Int16> listIDs = new List<Int16>(Repository.Instance.Programs.Count);

            foreach (Program program in Repository.Instance.Programs)
            {
                listIDs.Add(program.SmallID);
            }
            // Sorting is required because GetNextID compares against the list in order.
            listIDs.Sort();
            return listIDs;
        }
    }

    /// <summary>
    /// Same gap-filling scheme as ProgIDMonitor, over calendar programs, starting from 5000.
    /// </summary>
    public class CalProgIDMonitor
    {
        List<Int16> idsInUse;

        Int16 counter;
        Int16 nextId = 5000;

        public CalProgIDMonitor()
        {
            this.idsInUse = GetUsedIDs();
        }

        /// <summary>
        /// Private variables ensure that the ID is unique, 
        /// and related to the order in which elements are created.
        /// GetNextID returns the next available ID.
        /// </summary>
        public Int16 GetNextID()
        {
            Int16 availableID = this.nextId;

            while (this.counter < this.idsInUse.Count)
            {
                if (this.idsInUse[this.counter] < this.nextId)
                {
                    this.counter++;
                    continue;
                }
                if (this.idsInUse[this.counter] != this.nextId)
                {
                    this.nextId++;
                    return availableID;
                }
                else
                {
                    this.counter++;
                    availableID = this.nextId = Convert.ToInt16(this.nextId + 1);
                }
            }
            this.nextId++;
            return availableID;
        }

        List<Int16> GetUsedIDs()
        {
            List<Int16> listIDs = new List<Int16>(Repository.Instance.CalendarPrograms.Count);

            foreach (CalendarProgram program in Repository.Instance.CalendarPrograms)
            {
                listIDs.Add(program.SmallID);
            }
            listIDs.Sort();
            return listIDs;
        }

        /// <summary>
        /// Moves the candidate to num + 1 unless it is already higher, e.g. 5000 with num 5010
        /// becomes 5011, so the next GetNextID returns nothing at or below num.
        /// </summary>
        public void AdvancePastID(Int16 num)
        {
            if (this.nextId <= num)
            {
                this.nextId = Convert.ToInt16(num + 1);
            }
            // Brings the cursor up to the new candidate, keeping the cursor at the first used ID
            // not below nextId, which GetNextID expects.
            while (this.counter < this.idsInUse.Count)
            {
                if (this.idsInUse[this.counter] < this.nextId)
                {
                    this.counter++;
                }
                else
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same gap-filling scheme as ProgIDMonitor, over cooking items, starting from 3.
    /// </summary>
    public class CookingItemIDMonitor
    {
        List<Int16> idsInUse;

        Int16 counter;
        Int16 nextId = 3;

        public CookingItemIDMonitor()
        {
            this.idsInUse = GetUsedIDs();
        }

        /// <summary>
        /// Private variables ensure that the ID is unique, 
        /// and related to the order in which elements are created.
        /// GetNextID returns the next available ID.
        /// </summary>
        public Int16 GetNextID()
        {
            Int16 availableID = this.nextId;

            while (this.counter < this.idsInUse.Count)
            {
                if (this.idsInUse[this.counter] < this.nextId)
                {
                    this.counter++;
                    continue;
                }
                if (this.idsInUse[this.counter] != this.nextId)
                {
                    this.nextId++;
                    return availableID;
                }
                else
                {
                    this.counter++;
                    availableID = this.nextId = Convert.ToInt16(this.nextId + 1);
                }
            }
            this.nextId++;
            return availableID;
        }

        List<Int16> GetUsedIDs()
        {
            List<Int16> listIDs = new List<Int16>(Repository.Instance.CookingItems.Count);

            foreach (CookingItem cookItem in Repository.Instance.CookingItems)
            {
                listIDs.Add(cookItem.SmallID);
            }
            listIDs.Sort();
            return listIDs;
        }
    }
}
