using System.Globalization;

namespace LorsaLio.LocalMoney.Features.Misc
{
    /// <summary>
    /// The month calendar's geometry from the current culture: which day a week starts on, which
    /// 42 days it shows (six rows always - a fixed height, since the calendar expands to fill the
    /// registers column) and one letter per weekday.
    /// </summary>
    public static class CalendarGrid
    {
        public const int DayCount = 42;

        /// <summary>
        /// This reads the culture each time it is called, so a change of culture shows on the next
        /// render.
        /// </summary>
        public static DayOfWeek FirstDayOfWeek => CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

        // Sun=0 .. (first + 6) mod 7, respecting the culture's first day of week
        public static List<DayOfWeek> Weekdays()
        {
            var weekdays = new List<DayOfWeek>(7);
            for (var i = 0; i < 7; i++)
                weekdays.Add((DayOfWeek)(((int)FirstDayOfWeek + i) % 7));
            return weekdays;
        }

        public static string WeekdayKey(DayOfWeek weekday) =>
            "payments/calendar/weekday/" + weekday.ToString().Substring(0, 3).ToLowerInvariant();

        public static DateTime Start(DateTime month)
        {
            var first = new DateTime(month.Year, month.Month, 1);
            // Adding 7 keeps the value non-negative before the modulo. For example, the 1st falls
            // on a Sunday (0) and the week starts on Monday (1), so (0-1+7)%7=6 days are shown
            // from the month before.
            var offset = ((int)first.DayOfWeek - (int)FirstDayOfWeek + 7) % 7;
            return first.AddDays(-offset);
        }
    }
}
