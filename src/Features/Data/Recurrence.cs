/*
 * Computes recurring schedule dates from a frequency unit and a rate, the number of instances per
 * unit. It also converts schedules to "unit:rate" codes that are matched against named presets.
 * Units 1 to 5 step by day, week, month, quarter and year. Units 6 to 10 are mapped by Normalize
 * onto month, quarter and year codes and stepped by TryGetLegacyNextDate. Enumerate yields the
 * start date and then calls TryGetNextDate repeatedly, passing the start day as anchor so month
 * steps return to it after short months. Null, 0 and -1 mean unscheduled.
 */
using System.Globalization;

namespace LorsaLio.LocalMoney.Features.Data;

public sealed class RecurrencePreset
{
    public RecurrencePreset( int frequency, double frqInstCount, string? key )
    {
        Frequency = frequency;
        FrqInstCount = frqInstCount;
        Key = key;
    }

    public int Frequency { get; }
    public double FrqInstCount { get; }
    public string? Key { get; }
    /// <summary>
    /// "0.##" drops trailing zeros, so (2, 0.5) gives "2:0.5" and (3, 1) gives "3:1".
    /// </summary>
    public string Code => Frequency.ToString( CultureInfo.InvariantCulture ) + ":" + FrqInstCount.ToString( "0.##", CultureInfo.InvariantCulture );

    public bool Matches( int frequency, double? frqInstCount )
    {
        // The incoming rate goes through Rate, so null or 0 compares as 1. The 0.001 tolerance
        // absorbs floating-point error.
        return frequency == Frequency &&
               Math.Abs( Recurrence.Rate( frqInstCount ) - FrqInstCount ) < 0.001;
    }
}

public static class Recurrence
{
    /// <summary>
    /// Caps the steps after the start date, so Enumerate yields at most 501 dates.
    /// </summary>
    public const int MaxOccurrencesPerSeries = 500;
    /// <summary>
    /// Once a month; Code returns it for unscheduled input.
    /// </summary>
    public const string DefaultCode = "3:1";

    /// <summary>
    /// A step can appear as a unit with a rate: biweekly is week at 0.5 and semimonthly is month at
    /// 2.
    /// </summary>
    public static IReadOnlyList<RecurrencePreset> Presets { get; } = new[]
    {
        new RecurrencePreset( 1, 1, "payments/frequency/daily" ),
        new RecurrencePreset( 2, 1, "payments/frequency/weekly" ),
        new RecurrencePreset( 2, 0.5, "payments/frequency/biweekly" ),
        new RecurrencePreset( 2, 0.25, "payments/frequency/fourWeeks" ),
        new RecurrencePreset( 3, 2, "payments/frequency/semimonthly" ),
        new RecurrencePreset( 3, 1, "payments/frequency/monthly" ),
        new RecurrencePreset( 3, 0.5, "payments/frequency/bimonthly" ),
        new RecurrencePreset( 4, 1, "payments/frequency/quarterly" ),
        new RecurrencePreset( 5, 2, "payments/frequency/semiannual" ),
        new RecurrencePreset( 5, 1, "payments/frequency/annual" ),
        new RecurrencePreset( 5, 0.5, "payments/frequency/biennial" ),
    };

    /// <summary>
    /// Only null, 0 and -1 are unscheduled; unknown units such as 42 still count as scheduled here.
    /// </summary>
    public static bool IsScheduled( int? frequency ) => frequency.HasValue && frequency.Value != 0 && frequency.Value != -1;

    /// <summary>
    /// Missing or zero means once per unit.
    /// </summary>
    public static double Rate( double? frqInstCount ) =>
        frqInstCount == null || frqInstCount.Value == 0 ? 1 : frqInstCount.Value;

    public static DateTime LastDayOfMonth( DateTime date )
    {
        date = date.Date;
        return new DateTime( date.Year, date.Month, DateTime.DaysInMonth( date.Year, date.Month ) );
    }

    /// <summary>Moves the cutoff day into the given month, clamped to that month's length; a month-end cutoff stays a month-end cutoff.</summary>
    public static DateTime ThroughDateForMonth( DateTime through, DateTime month )
    {
        through = through.Date;
        month = new DateTime( month.Year, month.Month, 1 );

        // A cutoff already in the target month is returned as is.
        if (through.Year == month.Year && through.Month == month.Month)
            return through;

        // A cutoff on the source month's last day follows that month's end, e.g. January 31 -> February 28/29.
        // Preserve this intent instead of clamping both months to the same day.
        if (through.Day == DateTime.DaysInMonth( through.Year, through.Month ))
            return LastDayOfMonth( month );

        // Other days are clamped: a January 30 cutoff gives February 28 in a common year, and
        // March 15 moved to April gives April 15.
        var day = Math.Min( through.Day, DateTime.DaysInMonth( month.Year, month.Month ) );
        return new DateTime( month.Year, month.Month, day );
    }

    /// <summary>
    /// Two months ahead, to that month's end, e.g. May 10 gives July 31.
    /// </summary>
    public static DateTime DefaultThroughDate( DateTime today ) => LastDayOfMonth( today.Date.AddMonths( 2 ) );

    public static string Code( int? frequency, double? frqInstCount )
    {
        // Units 6 to 10 are translated first, so (7, any rate) gives "3:0.5".
        Normalize( frequency ?? 0, Rate( frqInstCount ), out var unit, out var rate );
        if (!IsScheduled( unit ))
            return DefaultCode;
        return unit.ToString( CultureInfo.InvariantCulture ) + ":" + rate.ToString( "0.##", CultureInfo.InvariantCulture );
    }

    public static bool TryParseCode( string? code, out int frequency, out double frqInstCount )
    {
        frequency = 0;
        frqInstCount = 1;
        if (string.IsNullOrWhiteSpace( code ))
            return false;

        var separator = code.IndexOf( ':' );
        // The colon must exist and cannot be the first character, so ":1" fails.
        if (separator <= 0)
            return false;
        if (!int.TryParse( code[..separator], NumberStyles.Integer, CultureInfo.InvariantCulture, out frequency ))
            return false;
        if (!double.TryParse( code[(separator + 1)..], NumberStyles.Float, CultureInfo.InvariantCulture, out frqInstCount ))
            return false;

        // Text that parses can still fail here, for an unscheduled unit or a zero rate.
        return IsScheduled( frequency ) && frqInstCount != 0;
    }

    public static RecurrencePreset? MatchPreset( string? code )
    {
        if (!TryParseCode( code, out var frequency, out var rate ))
            return null;

        foreach (var preset in Presets)
            if (preset.Matches( frequency, rate ))
                return preset;

        // A valid code with no matching preset yields a preset with a null Key, which LabelKey
        // treats as having no label.
        return new RecurrencePreset( frequency, rate, null );
    }

    public static string? LabelKey( int? frequency, double? frqInstCount ) =>
        MatchPreset( Code( frequency, frqInstCount ) ) is { Key: { Length: > 0 } key } ? key : null;

    public static bool TryGetNextDate( DateTime date, int? frequency, double? frqInstCount, out DateTime next, int? anchorDay = null )
    {
        date = date.Date;
        next = date;
        if (!IsScheduled( frequency ))
            return false;

        var rate = Rate( frqInstCount );
        if (rate == 0)
            return false;

        DateTime candidate;
        switch (frequency)
        {
            case 1: // Daily.
                // Rate 0.5 steps two days. Rate 2 adds half a day, which the later date check
                // rejects.
                candidate = date.AddDays( 1 / rate );
                break;
            case 2: // Weekly.
                // Rate 0.5 gives 14 days and 0.25 gives 28.
                candidate = date.AddDays( 7 / rate );
                break;
            case 3: // Monthly: 2x is semimonthly, 1x is monthly, 0.5x is bimonthly.
                // Rate 2 gives half a month and the semimonthly path; rate 0.5 gives two months.
                candidate = AddMonthsByRate( date, 1 / rate, anchorDay );
                break;
            case 4: // Quarterly.
                candidate = AddMonthsByRate( date, 3 / rate, anchorDay );
                break;
            case 5: // Yearly: 2x is semiannual, 1x is annual, 0.5x is biennial.
                // Rate 2 gives six months and 0.5 gives 24.
                candidate = AddMonthsByRate( date, 12 / rate, anchorDay );
                break;
            default:
                // Units above 10, or other unknown values, end the series.
                if (!TryGetLegacyNextDate( date, frequency.Value, rate, anchorDay, out candidate ))
                    return false;
                break;
        }

        // Also catches negative rates, which produce earlier dates.
        if (candidate.Date <= date)
            return false; // Guard against invalid/fractional results so callers cannot loop.

        next = candidate.Date;
        return true;
    }

    public static IEnumerable<DateTime> Enumerate( DateTime start, int? frequency, double? frqInstCount, DateTime through, int? anchorDay = null )
    {
        start = start.Date;
        through = through.Date;
        var current = start;
        // Without a given anchor, the start day is used: a January 31 monthly series runs January
        // 31, February 28, March 31, not settling on the 28th.
        var anchor = anchorDay ?? start.Day;
        // An empty range yields nothing; otherwise the start is always yielded, even when
        // unscheduled.
        if (start > through)
            yield break;

        yield return start;
        if (!IsScheduled( frequency ))
            yield break;

        for (var iteration = 0; iteration < MaxOccurrencesPerSeries; iteration++)
        {
            if (!TryGetNextDate( current, frequency, frqInstCount, out var next, anchor ) || next <= current)
                break;
            if (next > through)
                break;

            yield return next;
            current = next;
        }
    }

    private static void Normalize( int frequency, double rate, out int unit, out double normalizedRate )
    {
        // Rates for units 6 to 10 are discarded: 6 is monthly, 7 every two months, 8 quarterly, 9
        // twice a year, 10 yearly.
        switch (frequency)
        {
            case 6:
                unit = 3;
                normalizedRate = 1;
                break;
            case 7:
                unit = 3;
                normalizedRate = 0.5;
                break;
            case 8:
                unit = 4;
                normalizedRate = 1;
                break;
            case 9:
                unit = 5;
                normalizedRate = 2;
                break;
            case 10:
                unit = 5;
                normalizedRate = 1;
                break;
            default:
                unit = frequency;
                normalizedRate = rate == 0 ? 1 : rate;
                break;
        }
    }

    private static bool TryGetLegacyNextDate( DateTime date, int frequency, double rate, int? anchorDay, out DateTime candidate )
    {
        // Rates up to 1 step once; higher rates multiply the step, rounded half away from zero,
        // e.g. rate 2.5 with unit 6 steps three months.
        var multiplier = rate <= 1 ? 1 : (int) Math.Round( rate, MidpointRounding.AwayFromZero );
        switch (frequency)
        {
            case 6: candidate = ToAnchorDay( date.AddMonths( multiplier ), anchorDay ); return true;
            case 7: candidate = ToAnchorDay( date.AddMonths( 2 * multiplier ), anchorDay ); return true;
            case 8: candidate = ToAnchorDay( date.AddMonths( 3 * multiplier ), anchorDay ); return true;
            case 9: candidate = ToAnchorDay( date.AddMonths( 6 * multiplier ), anchorDay ); return true;
            case 10: candidate = ToAnchorDay( date.AddYears( multiplier ), anchorDay ); return true;
            default:
                candidate = date;
                return false;
        }
    }

    /// <summary>Adds the required number of calendar months, including one-month and half-month increments.</summary>
    private static DateTime AddMonthsByRate( DateTime date, double months, int? anchorDay )
    {
        // A non-positive span leaves the date unchanged, which TryGetNextDate then rejects.
        if (months <= 0)
            return date;

        // The epsilon keeps a quotient just under a whole number, e.g. 2.9999999999, from flooring
        // to 2.
        var wholeMonths = (int) Math.Floor( months + 1e-9 );
        var fraction = months - wholeMonths;
        if (Math.Abs( fraction ) < 0.001)
            return ToAnchorDay( date.AddMonths( wholeMonths ), anchorDay );
        // A half-month remainder, e.g. quarterly at rate 2 giving 1.5 months, adds the whole
        // months and then one semimonthly step.
        if (Math.Abs( fraction - 0.5 ) < 0.001)
            return AddSemimonthly( date.AddMonths( wholeMonths ), anchorDay );

        // Other fractions fall back to the average month length in days.
        return date.AddDays( months * 30.436875 );
    }

    private static DateTime ToAnchorDay( DateTime date, int? anchorDay )
    {
        // No anchor, an anchor below 1, or an anchor equal to the current day leaves the date
        // alone.
        if (!anchorDay.HasValue || anchorDay.Value < 1 || anchorDay.Value == date.Day)
            return date;
        // An anchor of 31 lands on April 30 or February's last day.
        var day = Math.Min( anchorDay.Value, DateTime.DaysInMonth( date.Year, date.Month ) );
        return new DateTime( date.Year, date.Month, day );
    }

    /// <summary>
    /// Twice a month: on the anchor day and 15 days apart from it, e.g. the 5th and 20th, or the
    /// 15th and 30th (the month's last day in February).
    /// </summary>
    private static DateTime AddSemimonthly( DateTime date, int? anchorDay )
    {
        // Anchors above 31 are capped; with no anchor the current day is used.
        var anchor = anchorDay is > 0 ? Math.Min( anchorDay.Value, 31 ) : date.Day;
        // Anchors 20 and 5 both give the pair 5 and 20. Anchor 15 stays 15, paired with 30.
        var low = anchor > 15 ? anchor - 15 : anchor;
        // The later day is clamped to the month, so 15 and 30 become 15 and 28 in a common-year
        // February.
        var high = Math.Min( low + 15, DateTime.DaysInMonth( date.Year, date.Month ) );
        // With anchor 5: from March 3 the next date is March 5, from March 5 it is March 20, and
        // from March 20 it is April 5.
        if (date.Day < low)
            return new DateTime( date.Year, date.Month, low );
        if (date.Day < high)
            return new DateTime( date.Year, date.Month, high );
        var next = date.AddMonths( 1 );
        return new DateTime( next.Year, next.Month, low );
    }
}
