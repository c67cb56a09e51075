using System;

namespace BRADEVAN {
    public class SampleDate {
        /// <summary>
        /// Day 31 cannot be read as a month, so day-first and month-first formats give different
        /// strings.
        /// </summary>
        DateTime date = new DateTime(2000, 1, 31); // date has to be later than 12th hr for date to be sure

        public string Long => date.ToString("MMM d, yyyy");

        public string Medium => date.ToString("M/d/yyyy");

        public string Short => date.ToString("MM-dd-yy");

        /// <summary>
        /// Day-first form, 31/01/2000 for this date.
        /// </summary>
        public string Internatio => date.ToString("dd/MM/yyyy");

        public string Inter => date.ToString("dd-MM-yy");

        /// <summary>
        /// Year-first form, 2000-01-31, which sorts as text in date order.
        /// </summary>
        public string ISO => date.ToString("yyyy-MM-dd");
    }
}
