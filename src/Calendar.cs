/*
 * Month values 0 to 11 drive a calendar that steps forward one month at a time, rolling over to
 * January of the next year after December.
 */
using UnityEngine;

public enum Month {
    January,
    February,
    March,
    April,
    May,
    June,
    July,
    August,
    September,
    October,
    November,
    December
}

namespace Pelneno
{
    public class Calendar
    {
        private Month currentMonth;
        private int currentYear;

        public Month CurrentMonth => currentMonth;
        public int CurrentYear => currentYear;

        public Calendar(Month startingMonth, int startingYear)
        {
            currentMonth = startingMonth;
            currentYear = startingYear;
        }

        public Month AdvanceCalendar()
        {
            var monthNum = (int) currentMonth;
            monthNum++;
            // December is 11, so the increment gives 12 and wraps: December of year 3 becomes
            // January of year 4.
            if (monthNum >= 12)
            {
                monthNum = 0;
                currentYear++;
            }
            currentMonth = (Month) monthNum;

            return currentMonth;
        }
    }
}
