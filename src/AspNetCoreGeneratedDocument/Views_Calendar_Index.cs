/*
 * Renders a month date picker as an HTML dialog from a DateCalendarViewModel: a header with
 * previous and next month buttons, a weekday header row, a fixed six-by-seven grid of day buttons,
 * and a footer button for today. Every date written into a data-month or data-date attribute
 * passes through FormatIsoDate, so those values have one culture-independent form, while visible
 * and spoken labels use the current culture or the injected multiLanguageService. The grid reads
 * Model.Days by row-major index and always draws seven columns, so the model must supply at least
 * 42 days in display order. Model.Weekdays only drives the header row.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Globalization;
    using LorsaLio.LocalMoney.Features.Misc;
    using LorsaLio.LocalMoney.ViewModels;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Calendar/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Calendar_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<LorsaLio.LocalMoney.ViewModels.DateCalendarViewModel>
    {
        /// <summary>
        /// Source of every localized label in this dialog, looked up by path-like keys such as
        /// "payments/calendar/nextMonth".
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public LorsaLio.LocalMoney.Features.MultiLanguage.IMultiLanguageService multiLanguageService { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<LorsaLio.LocalMoney.ViewModels.DateCalendarViewModel> Html { get; private set; }
        #line hidden
        /// <summary>
        /// Markup is emitted strictly in the order of these Write calls, so moving a call moves its
        /// output within the dialog.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\n");
#nullable restore
#line (36,1)-(47,1) 22 "/Views/Calendar/Index.cshtml"
 

    // The quoted hyphens are literal text rather than the culture's date separator, and the
    // invariant culture fixes the Gregorian calendar and ASCII digits, so the result is always a
    // four-digit year, two-digit month and two-digit day joined by hyphens, whatever the user's
    // culture.
    static string FormatIsoDate(DateTime date)
    {
        return date.ToString("yyyy'-'MM'-'dd", CultureInfo.InvariantCulture);
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\n<div class=\"dateCalendar\" role=\"dialog\"");
            // Gives the dialog role its accessible name, taken from the localized
            // "payments/calendar" text.
            BeginWriteAttribute("aria-label", " aria-label=\"", 250, "\"", 314, 1);
#nullable restore
#line (50,42)-(50,105) 30 "/Views/Calendar/Index.cshtml"
WriteAttributeValue("", 263, multiLanguageService.GetValue("payments/calendar"), 263, 51, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-month=\"");
#nullable restore
#line (50,118)-(50,138) 7 "/Views/Calendar/Index.cshtml"
// The shown month in ISO form. The day part of Model.Month is printed as it stands, so only the
// year and month are reliable here.
Write(FormatIsoDate(Model.Month));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\n    <div class=\"dateCalendar__header\">\n        <button type=\"button\" class=\"button button--plain dateCalendar__nav\" tabindex=\"-1\" data-month=\"");
#nullable restore
#line (52,170)-(52,203) 7 "/Views/Calendar/Index.cshtml"
// AddMonths clamps the day to the target month's length. For example, day 31 becomes day 30 when
// the previous month has 30 days, so the year and month of the target stay correct.
Write(FormatIsoDate(Model.Month.AddMonths(-1)));

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("title", " title=\"", 522, "\"", 595, 1);
#nullable restore
#line (52,207)-(52,281) 30 "/Views/Calendar/Index.cshtml"
WriteAttributeValue("", 530, multiLanguageService.GetValue("payments/calendar/previousMonth"), 530, 65, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\n            <span class=\"fa fa-chevron-left\" aria-hidden=\"true\"></span>\n            <span class=\"visuallyHidden\">");
#nullable restore
#line (54,44)-(54,106) 7 "/Views/Calendar/Index.cshtml"
// The chevron icon is aria-hidden, so this hidden span repeats the title text for screen readers.
Write(multiLanguageService.GetValue("payments/calendar/previousMonth"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\n        </button>\n        <span class=\"dateCalendar__month\" aria-live=\"polite\">");
#nullable restore
#line (56,64)-(56,82) 7 "/Views/Calendar/Index.cshtml"
// The "y" pattern gives the current culture's year-month form. The surrounding aria-live region
// announces the new month after navigation.
Write(Model.Month.ToString("y"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\n        <button type=\"button\" class=\"button button--plain dateCalendar__nav\" tabindex=\"-1\" data-month=\"");
#nullable restore
#line (57,170)-(57,202) 7 "/Views/Calendar/Index.cshtml"
// Same as the previous-month button. AddMonths throws ArgumentOutOfRangeException if the result
// would pass the DateTime range.
Write(FormatIsoDate(Model.Month.AddMonths(1)));

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("title", " title=\"", 1031, "\"", 1100, 1);
#nullable restore
#line (57,206)-(57,277) 31 "/Views/Calendar/Index.cshtml"
WriteAttributeValue("", 1039, multiLanguageService.GetValue("payments/calendar/nextMonth"), 1039, 61, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\n            <span class=\"fa fa-chevron-right\" aria-hidden=\"true\"></span>\n            <span class=\"visuallyHidden\">");
#nullable restore
#line (59,44)-(59,102) 7 "/Views/Calendar/Index.cshtml"
Write(multiLanguageService.GetValue("payments/calendar/nextMonth"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</span>
        </button>
    </div>
    <table class=""dateCalendar__table"" role=""grid"">
        <thead>
            <tr>
");
#nullable restore
#line (64,17)-(67,17) 1 "/Views/Calendar/Index.cshtml"
                
                // One header cell per entry, in the order the model supplies, so the model decides
                // which weekday comes first.
                foreach (DayOfWeek weekday in Model.Weekdays)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <th scope=\"col\"");
            BeginWriteAttribute("abbr", " abbr=\"", 1510, "\"", 1579, 1);
#nullable restore
#line (68,37)-(68,92) 31 "/Views/Calendar/Index.cshtml"
// abbr holds the current culture's full day name, while the visible cell text is the localized
// label found through CalendarGrid.WeekdayKey.
WriteAttributeValue("", 1517, CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(weekday), 1517, 62, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (68,94)-(68,135) 7 "/Views/Calendar/Index.cshtml"
Write(multiLanguageService.GetValue(CalendarGrid.WeekdayKey(weekday)));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\n");
#nullable restore
#line (69,17)-(70,17) 1 "/Views/Calendar/Index.cshtml"

                }
            

#line default
#line hidden
#nullable disable
            WriteLiteral(@"            </tr>
        </thead>
        <tbody>
");
#nullable restore
#line (75,13)-(97,13) 1 "/Views/Calendar/Index.cshtml"
            
            // Six rows of seven cells give 42 cells, read as Model.Days[0] through Model.Days[41].
            // For example, row 2, column 3 reads index 2*7+3 = 17.
            for (int i = 0; i < 6; i++)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <tr>\n");
#nullable restore
#line (78,17)-(92,17) 1 "/Views/Calendar/Index.cshtml"
                    
                    for (int j = 0; j < 7; j++)
                    {
                        DateCalendarDay day = Model.Days[i * 7 + j];
                        // Modifiers are appended independently, so a day can carry several. A
                        // selected day that is also today gets "dateCalendar__day
                        // dateCalendar__day--today dateCalendar__day--selected".
                        string @class = "dateCalendar__day";
                        if (day.IsOtherMonth)
                        {
                            @class += " dateCalendar__day--other";
                        }
                        if (day.IsToday)
                        {
                            @class += " dateCalendar__day--today";
                        }
                        if (day.IsSelected)
                        {
                            @class += " dateCalendar__day--selected";
                        }
                        if (day.IsActive)
                        {
                            @class += " dateCalendar__day--active";
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <td role=\"gridcell\"");
            BeginWriteAttribute("aria-selected", " aria-selected=\"", 2408, "\"", 2461, 1);
#nullable restore
#line (93,55)-(93,119) 31 "/Views/Calendar/Index.cshtml"
// ARIA expects the literal strings "true" and "false", so the bool is mapped explicitly rather
// than printed.
WriteAttributeValue("", 2424, day.IsSelected ? "true" : "false", 2424, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\n                            <button type=\"button\"");
            BeginWriteAttribute("class", " class=\"", 2513, "\"", 2525, 1);
#nullable restore
#line (94,51)-(94,56) 31 "/Views/Calendar/Index.cshtml"
WriteAttributeValue("", 2521, @class, 2521, 4, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" tabindex=\"-1\" data-date=\"");
#nullable restore
#line (94,75)-(94,91) 7 "/Views/Calendar/Index.cshtml"
// The machine-readable date for this cell. The long "D" form below is what assistive technology
// reads, and the plain day number is the visible text.
Write(FormatIsoDate(day.Date));

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("aria-label", " aria-label=\"", 2568, "\"", 2605, 1);
#nullable restore
#line (94,94)-(94,117) 31 "/Views/Calendar/Index.cshtml"
WriteAttributeValue("", 2581, day.Date.ToString("D"), 2581, 24, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (94,119)-(94,135) 7 "/Views/Calendar/Index.cshtml"
Write(day.Date.Day);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\n                        </td>\n");
#nullable restore
#line (95,17)-(96,17) 1 "/Views/Calendar/Index.cshtml"
                    }
                

#line default
#line hidden
#nullable disable
            WriteLiteral("                </tr>\n");
#nullable restore
#line (98,17)-(99,17) 1 "/Views/Calendar/Index.cshtml"
            }
            

#line default
#line hidden
#nullable disable
            WriteLiteral(@"        </tbody>
    </table>
    <div class=""dateCalendar__footer"">
        <button type=""button"" class=""button dateCalendar__today"" tabindex=""-1"" data-date=""");
#nullable restore
#line (104,97)-(104,114) 7 "/Views/Calendar/Index.cshtml"
// The footer button carries Model.Today in the same ISO form as the day cells, so it can be
// handled like any other date choice.
Write(FormatIsoDate(Model.Today));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">");
#nullable restore
#line (104,117)-(104,146) 7 "/Views/Calendar/Index.cshtml"
Write(multiLanguageService.GetValue("dateField/today"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\n    </div>\n</div>\n");
        }
    }
}
#pragma warning restore 1591
