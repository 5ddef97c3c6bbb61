using LorsaLio.LocalMoney.Features.Misc;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalMoney.Controllers;

// Serves the date calendar grid for one month.
//
//   Index - serve one month. Defaults to the month of the active or selected
//           date (else today). ?month is any date in the month to show;
//           ?selected is the date that has a value; ?active is the
//           keyboard-cursor date; when both are given the cursor date wins. A
//           cursor date outside the shown month defaults to its first day.
public class CalendarController : Controller
{
    [HttpGet]
    public IActionResult Index(DateTime? month, DateTime? selected, DateTime? active)
    {
        var today = DateTime.Today;
        // Time of day is dropped so the value compares equal to grid dates, which are midnight.
        var value = (active ?? selected ?? today).Date;
        var shown = month ?? value;
        // Normalized to the first of the month; the grid and the same-month check both depend on
        // this.
        shown = new DateTime(shown.Year, shown.Month, 1);
        if (value.Year != shown.Year || value.Month != shown.Month)
        {
            value = shown; // not in the shown month - default to its first day
        }

        var start = CalendarGrid.Start(shown);
        // 42 cells make six weeks, enough for any month whatever its starting weekday, with
        // leading and trailing days from the next and previous months.
        var days = new List<DateCalendarDay>(CalendarGrid.DayCount);
        for (var i = 0; i < CalendarGrid.DayCount; i++)
        {
            var date = start.AddDays(i);
            days.Add(new DateCalendarDay
            {
                Date = date,
                IsOtherMonth = date.Month != shown.Month,
                IsToday = date == today,
                IsSelected = selected.HasValue && date == selected.Value.Date,
                IsActive = date == value,
            });
        }

        return PartialView(new DateCalendarViewModel
        {
            Month = shown,
            Today = today,
            Weekdays = CalendarGrid.Weekdays(),
            Days = days,
        });
    }
}
