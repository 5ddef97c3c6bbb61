/*
 * Formats amounts for display and for number inputs, and parses user-typed amounts that may use
 * either comma or period conventions. TryParse strips spaces and apostrophe group marks and maps
 * the Unicode minus to '-'. NormalizeSeparators then decides which comma or period, if any, is the
 * decimal point and rewrites the text in invariant form for decimal.TryParse.
 * TryParseRegisterAmount combines the payment and deposit columns into one signed amount.
 */
using System.Globalization;
using System.Text;

namespace LorsaLio.LocalMoney.Features.Data;

public static class MoneyText
{
    /// <summary>
    /// Group separators are not allowed, so NormalizeSeparators must remove them first; exponents
    /// and currency symbols are rejected.
    /// </summary>
    private const NumberStyles InvariantStyles = NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;

    /// <summary>
    /// Uses current-culture group and decimal marks with exactly two decimals.
    /// </summary>
    public static string Format( decimal amount ) => amount.ToString( "#,##0.00", CultureInfo.CurrentCulture );

    /// <summary>Formats for an editable <c>&lt;input type="number"&gt;</c>, which only accepts invariant-style digits.</summary>
    public static string FormatInput( decimal amount ) => amount.ToString( "0.00", CultureInfo.InvariantCulture );

    public static bool TryParse( string? value, out decimal amount )
    {
        // On any failure the out value is 0.
        amount = 0;
        if (string.IsNullOrWhiteSpace( value ))
            return false;

        var decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        var characters = new StringBuilder( value.Length );
        foreach (var character in value)
        {
            // Drops all spacing, including SpaceSeparator characters such as no-break spaces, and
            // apostrophes used as group marks, e.g. "1'234.50" becomes "1234.50".
            if (char.IsWhiteSpace( character ) ||
                char.GetUnicodeCategory( character ) == UnicodeCategory.SpaceSeparator ||
                character == '\'' ||
                character == '\u2019')
                continue;

            characters.Append( character == '\u2212' ? '-' : character );
        }

        // Only a culture decimal separator of exactly "," counts as comma; any other culture is
        // treated as using '.'.
        var normalized = NormalizeSeparators( characters.ToString(), decimalSeparator == "," ? ',' : '.' );
        return decimal.TryParse( normalized, InvariantStyles, CultureInfo.InvariantCulture, out amount );
    }

    private static string NormalizeSeparators( string text, char decimalSeparator )
    {
        var lastComma = text.LastIndexOf( ',' );
        var lastPeriod = text.LastIndexOf( '.' );
        if (lastComma < 0 && lastPeriod < 0)
            return text;

        char lastSeparator;
        bool lastSeparatorIsDecimal;
        // When both marks occur, the later one is the decimal point: "1.234,56" and "1,234.56"
        // both become "1234.56".
        if (lastComma >= 0 && lastPeriod >= 0)
        {
            lastSeparator = lastComma > lastPeriod ? ',' : '.';
            lastSeparatorIsDecimal = true;
        }
        else
        {
            lastSeparator = lastComma >= 0 ? ',' : '.';
            var groupCount = text.Split( lastSeparator ).Length - 1;
            var finalGroupLength = text.Length - text.LastIndexOf( lastSeparator ) - 1;
            // With one kind of mark, the culture's own separator is decimal only if it occurs
            // once. A foreign one must also not be followed by exactly three digits. With a '.'
            // culture, "1,5" gives "1.5", "1,234" gives "1234", "1.234" gives "1.234", and
            // "1.234.567" gives "1234567".
            lastSeparatorIsDecimal = lastSeparator == decimalSeparator
                ? groupCount == 1
                : groupCount == 1 && finalGroupLength != 3;
        }

        var finalSeparatorPosition = text.LastIndexOf( lastSeparator );
        var builder = new StringBuilder( text.Length );
        for (var index = 0; index < text.Length; index++)
        {
            var character = text[index];
            // All marks are dropped except the chosen decimal one, which is written as '.'.
            if (character == ',' || character == '.')
            {
                if (lastSeparatorIsDecimal && index == finalSeparatorPosition)
                    builder.Append( '.' );
            }
            else
            {
                builder.Append( character );
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Both blank succeeds with 0, and both filled fails. A payment is always negative and a
    /// deposit always positive whatever sign was typed, so "5" or "-5" as a payment gives -5.
    /// </summary>
    public static bool TryParseRegisterAmount( string? payment, string? deposit, out decimal amount )
    {
        amount = 0;
        var hasPayment = !string.IsNullOrWhiteSpace( payment );
        var hasDeposit = !string.IsNullOrWhiteSpace( deposit );
        // Both columns are parsed up front, but a parse result matters only for a column that has
        // text.
        var paymentValid = TryParse( payment, out var paymentAmount );
        var depositValid = TryParse( deposit, out var depositAmount );
        if (!hasPayment && !hasDeposit)
            return true;
        if (hasPayment && !paymentValid)
            return false;
        if (hasDeposit && !depositValid)
            return false;
        if (hasPayment && hasDeposit)
            return false;
        if (hasPayment)
        {
            amount = -Math.Abs( paymentAmount );
            return true;
        }

        amount = Math.Abs( depositAmount );
        return true;
    }
}
