/*
 * Builds the currency list a new document starts with and tops up an existing list. CreateList
 * hands an empty list to MergeMissing, which appends each table entry the list does not already
 * match and gives it a new ID. Both work on the caller's list in place.
 */
using LorsaLio.LocalMoney.Features.Data.Entities;

namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// The ISO 4217 currencies a new document starts with.
/// </summary>
public static class StandardCurrencies
{
    private static readonly (string IsoCode, int IsoId, string Name)[] Standard =
    {
        ("EUR", 978, "Euro"), ("USD", 840, "US Dollar"), ("GBP", 826, "Pound Sterling"),
        ("CHF", 756, "Swiss Franc"), ("JPY", 392, "Yen"), ("CNY", 156, "Yuan Renminbi"),
        ("CAD", 124, "Canadian Dollar"), ("AUD", 36, "Australian Dollar"), ("NZD", 554, "New Zealand Dollar"),
        ("HKD", 344, "Hong Kong Dollar"), ("SGD", 702, "Singapore Dollar"), ("SEK", 752, "Swedish Krona"),
        ("NOK", 578, "Norwegian Krone"), ("DKK", 208, "Danish Krone"), ("ISK", 352, "Iceland Krona"),
        ("PLN", 985, "Zloty"), ("CZK", 203, "Czech Koruna"), ("HUF", 348, "Forint"),
        ("RON", 946, "Romanian Leu"), ("BGN", 975, "Bulgarian Lev"), ("TRY", 949, "Turkish Lira"),
        ("RUB", 643, "Russian Ruble"), ("UAH", 980, "Hryvnia"), ("ILS", 376, "New Israeli Sheqel"),
        ("INR", 356, "Indian Rupee"), ("KRW", 410, "Won"), ("THB", 764, "Baht"),
        ("BRL", 986, "Brazilian Real"), ("MXN", 484, "Mexican Peso"), ("ZAR", 710, "Rand"),
    };

    public static List<Currency> CreateList()
    {
        var currencies = new List<Currency>();
        // On an empty list every entry of the table is added, so the thirty currencies get IDs 1
        // to 30 in table order.
        MergeMissing(currencies);
        return currencies;
    }

    /// <summary>
    /// Adds each standard currency whose code and name the list lacks, with the next free IDs;
    /// returns how many were added.
    /// </summary>
    public static int MergeMissing(List<Currency> currencies)
    {
        // IDs continue after the highest ID, not after the count, so gaps are not reused: IDs 1, 2
        // and 7 give 8 as the next ID. The empty case starts at 1 because Max throws on an empty
        // list.
        var nextId = currencies.Count == 0 ? 1 : currencies.Max(currency => currency.ID) + 1;
        var added = 0;
        foreach (var (isoCode, isoId, name) in Standard)
        {
            // A match on either the code or the name, ignoring case, skips the entry. A list that
            // holds EUR under another name therefore gets no second euro.
            if (currencies.Any(currency => string.Equals(currency.IsoCode, isoCode, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(currency.Name, name, StringComparison.OrdinalIgnoreCase)))
                continue;
            currencies.Add(new Currency { ID = nextId++, Name = name, IsoId = isoId, IsoCode = isoCode });
            added++;
        }
        return added;
    }
}
