/*
 * Generates a fixed year of sample events and writes them to the repository database, returning
 * whether every one was stored. Nested loops walk each date of 2012 (days 1 to 30, with February
 * stopping at 28) and batches 3 to 5. For each date and batch they add the same sixteen hard-coded
 * events, giving 358 × 3 × 16 = 17,184 entries. After the loops the configuration is updated and
 * saved, and then the whole list is inserted in one call. Any exception from that step is shown in
 * a message box and is not rethrown.
 */
using System;
using System.Collections.Generic;
using BRADEVAN;
using System.Windows;

namespace GARLALIX
{
    /// <summary>
    /// Holds no state; its one static method builds its list locally, so separate calls share no
    /// data.
    /// </summary>
    class EventBuilder
    {

        #region Methods

        /// <summary>
        /// Creates a test group of events
        /// </summary>
        public static bool CreateEvents()
        {
            // These four are overwritten on every pass of the loops; only instancesLogged and
            // events are used after the loops end.
            string datePrefix;
            string group;
            string name;
            long eventNum;

            // Stays 0 when saving or inserting throws, because the assignment below never runs, so
            // the final comparison against the non-empty list yields false.
            int instancesLogged = 0;

            // Collects every generated event so they can all be inserted in a single call after
            // the loops finish.
            List<TTEvent> events = new List<TTEvent>();

            for (int month = 1; month < 13; month++)
            {
                // Day runs 1 to 30, so the 31st of any month is never generated.
                for (byte day = 1; day < 31; day++)
                {
                    // Cuts February off after the 28th; 2012 is a leap year, so February 29 is
                    // also left out.
                    if ((month == 2) && (day > 28)) break;

                    // Two-digit year, month and day, zero-padded to six characters; for example,
                    // month 3 and day 7 give "120307".
                    datePrefix = "12" + month.ToString("00") + day.ToString("00");

                    // Batches 3, 4 and 5 produce three groups per date with otherwise identical
                    // events.
                    for (byte batch = 3; batch < 6; batch++)
                    {
                        // Seven characters; for example, batch 4 gives group "3004684" and name
                        // "Receiving4".
                        group = "300468" + batch.ToString();
                        name = "Receiving" + batch.ToString();

                        // Event number is 6 date digits, 7 group digits and 6 suffix digits, 19
                        // digits in all. For example, "120307" + "3004684" + "001101" gives
                        // 1203073004684001101, which fits below long's maximum of
                        // 9,223,372,036,854,775,807.
                        eventNum = long.Parse(datePrefix + group + "001101");
                        // The year is parsed from "20" + "12" = 2012, and month and day are parsed
                        // back out of the prefix, so they match the loop variables.
                        events.Add(new TTEvent(eventNum, group, name, "Alex",
                                                          new DateTime(int.Parse("20" + datePrefix.Substring(0, 2)), int.Parse(datePrefix.Substring(2, 2)), int.Parse(datePrefix.Substring(4, 2)), 11, 30, 17),
                                                          "CHICKEN", "Meat", "Noon", "Hot Serve Line", "HOT HOLD", 6000, 10000, 3867, 20, "REMEASURE", null, null, null, null, 0, 0));
                        // In the suffix, the digits 11 to 15 change per food item and the last two
                        // count entries within that item, which keeps each number unique per date
                        // and batch.
                        eventNum = long.Parse(datePrefix + group + "001102");
                        events.Add(new TTEvent(eventNum, group, name, "Alex",
                                                          new DateTime(int.Parse("20" + datePrefix.Substring(0, 2)), int.Parse(datePrefix.Substring(2, 2)), int.Parse(datePrefix.Substring(4, 2)), 11, 30, 25),
                                                          "CHICKEN", "Meat", "Noon", "Hot Serve Line", "HOT HOLD", 6000, 10000, 3906, 20, "QUICK HEAT", null, null, null, null, 0, 0));
                        eventNum = long.Parse(datePrefix + group + "001103");
                        // Passes null as the fourth argument, as do entries 001105, 001302, 001503
                        // and 001505.
                        events.Add(new TTEvent(eventNum, group, name, null,
                                                          new DateTime(int.Parse("20" + datePrefix.Substring(0, 2)), int.Parse(datePrefix.Substring(2, 2)), int.Parse(datePrefix.Substring(4, 2)), 11, 30, 25),
                                                          "CHICKEN", "Meat", "Noon", "Hot Serve Line", "HOT HOLD", 7389, 10000, null, 50, null, null, null, null, null, 0, 0));
                        eventNum = long.Parse(datePrefix + group + "001104");
                        events.Add(new TTEvent(eventNum, group, name, "Alex",
                                                          new DateTime(int.Parse("20" + datePrefix.Substring(0, 2)), int.Parse(datePrefix.Substring(2, 2)), int.Parse(datePrefix.Substring(4, 2)), 11, 41, 4),
                                                          "CHICKEN", "Meat", "Noon", "Hot Serve Line", "HOT HOLD", 7389, 10000, 5733, 20, "DISPOSE", null, null, null, null, 0, 0));
                        eventNum = long.Parse(datePrefix + group + "001105");
                        events.Add(new TTEvent(eventNum, group, name, null,
                                                          new DateTime(int.Parse("20" + datePrefix.Substring(0, 2)), int.Parse(datePrefix.Substring(2, 2)), int.Parse(datePrefix.Substring(4, 2)), 11, 41, 4),
                                                          "CHICKEN", "Meat", "Noon", "Hot Serve Line", "HOT HOLD", 7389, 10000, null, 30, null, null, null, null, null, 0, 0));


                        // Builds the same date directly from 2012, month and day instead of
                        // re-parsing the prefix.
                        eventNum = long.Parse(datePrefix + group + "001201");
                        events.Add(new TTEvent(eventNum, group, name, "Alex",
                                              new DateTime(2012, month, day, 11, 33, 15),
                                              "Meatballs", "-", "Noon", "Hot Serve Line", "HOT HOLD", 6000, 10000, 6783, 70, null, null, null, null, null, 0, 0));

                        eventNum = long.Parse(datePrefix + group + "001301");
                        events.Add(new TTEvent(eventNum, group, name, "Alex",
                                              new DateTime(2012, month, day, 11, 33, 58),
                                              "Steak", "-", "Noon", "Hot Serve Line", "HOT HOLD", 6000, 10000, 6789, 70, null, null, null, null, null, 0, 0));
                        eventNum = long.Parse(datePrefix + group + "001302");
                        events.Add(new TTEvent(eventNum, group, name, null,
                                              new DateTime(2012, month, day, 11, 33, 58),
                                              "Steak", "-", "Noon", "Hot Serve Line", "HOT HOLD", 6000, 10000, null, 60, null, null, null, null, null, 0, 0));

                        // Cold-line entries pass 0 and 444 where the hot-line entries pass 6000
                        // and 10000.
                        eventNum = long.Parse(datePrefix + group + "001401");
                        events.Add(new TTEvent(eventNum, group, name, "Alex",
                                              new DateTime(int.Parse("20" + datePrefix.Substring(0, 2)), int.Parse(datePrefix.Substring(2, 2)), int.Parse(datePrefix.Substring(4, 2)), 11, 56, 28),
                                              "Tomato", "Vegetable", "Noon", "Cold Serve Line", "COLD HOLD", 0, 444, 472, 10, "REMEASURE", null, null, null, null, 0, 0));
                        eventNum = long.Parse(datePrefix + group + "001402");
                        events.Add(new TTEvent(eventNum, group, name, "Alex",
                                              new DateTime(int.Parse("20" + datePrefix.Substring(0, 2)), int.Parse(datePrefix.Substring(2, 2)), int.Parse(datePrefix.Substring(4, 2)), 11, 56, 36),
                                              "Tomato", "Vegetable", "Noon", "Cold Serve Line", "COLD HOLD", 0, 444, 317, 70, null, null, null, null, null, 0, 0));

                        eventNum = long.Parse(datePrefix + group + "001501");
                        events.Add(new TTEvent(eventNum, group, name, "Sam",
                                              new DateTime(int.Parse("20" + datePrefix.Substring(0, 2)), int.Parse(datePrefix.Substring(2, 2)), int.Parse(datePrefix.Substring(4, 2)), 12, 04, 50),
                                              "Green Peppers", "Vegetable", "Noon", "Hot Serve Line", "HOT HOLD", 6000, 10000, 3817, 20, "REMEASURE", null, null, null, null, 0, 0));
                        eventNum = long.Parse(datePrefix + group + "001502");
                        events.Add(new TTEvent(eventNum, group, name, "Sam",
                                              new DateTime(int.Parse("20" + datePrefix.Substring(0, 2)), int.Parse(datePrefix.Substring(2, 2)), int.Parse(datePrefix.Substring(4, 2)), 12, 04, 58),
                                              "Green Peppers", "Vegetable", "Noon", "Hot Serve Line", "HOT HOLD", 6000, 10000, 3694, 20, "QUICK HEAT", null, null, null, null, 0, 0));
                        eventNum = long.Parse(datePrefix + group + "001503");
                        events.Add(new TTEvent(eventNum, group, name, null,
                                              new DateTime(int.Parse("20" + datePrefix.Substring(0, 2)), int.Parse(datePrefix.Substring(2, 2)), int.Parse(datePrefix.Substring(4, 2)), 12, 04, 58),
                                              "Green Peppers", "Vegetable", "Noon", "Hot Serve Line", "HOT HOLD", 7389, 10000, null, 50, null, null, null, null, null, 0, 0));
                        eventNum = long.Parse(datePrefix + group + "001504");
                        events.Add(new TTEvent(eventNum, group, name, "Sam",
                                              new DateTime(int.Parse("20" + datePrefix.Substring(0, 2)), int.Parse(datePrefix.Substring(2, 2)), int.Parse(datePrefix.Substring(4, 2)), 12, 14, 58),
                                              "Green Peppers", "Vegetable", "Noon", "Hot Serve Line", "HOT HOLD", 7389, 10000, null, 40, null, null, null, null, null, 0, 0));
                        eventNum = long.Parse(datePrefix + group + "001505");
                        events.Add(new TTEvent(eventNum, group, name, null,
                                              new DateTime(int.Parse("20" + datePrefix.Substring(0, 2)), int.Parse(datePrefix.Substring(2, 2)), int.Parse(datePrefix.Substring(4, 2)), 12, 14, 58),
                                              "Green Peppers", "Vegetable", "Noon", "Hot Serve Line", "HOT HOLD", 7389, 10000, null, 50, null, null, null, null, null, 0, 0));
                        eventNum = long.Parse(datePrefix + group + "001506");
                        events.Add(new TTEvent(eventNum, group, name, "Sam",
                                              new DateTime(int.Parse("20" + datePrefix.Substring(0, 2)), int.Parse(datePrefix.Substring(2, 2)), int.Parse(datePrefix.Substring(4, 2)), 12, 24, 58),
                                              "Green Peppers", "Vegetable", "Noon", "Hot Serve Line", "HOT HOLD", 7389, 10000, null, 40, null, null, null, null, null, 0, 0));

                    }
                }
            }
            // Only the database work is guarded; the parsing in the loops works on digit-only
            // strings.
            try
            {
                // The configuration is changed and saved before the events are inserted.
                Repository.Instance.Configuration.OldestRecordDate = new DateTime(2005, 1, 1);
                Repository.Instance.TTDatabase.SaveConfiguration(Repository.Instance.Configuration);
                // InsertEvents returns a count, which is compared with the list size below.
                instancesLogged = Repository.Instance.TTDatabase.InsertEvents(events);

            }
            catch (Exception ex)
            {
                // The full exception text is shown, and the method carries on to return false.
                MyMessageBox.Show(ex.ToString(), "Prep n Temp® – Database Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // True only when the inserted count equals all 17,184 generated events.
            return instancesLogged == events.Count;

        }

        #endregion

    }
}
