/*
 * Defines the register's per-column filters. Six lowercase column names each map to a value kind,
 * and RegisterFilter holds one optional RegisterColumnFilter per column, reached by name through
 * Get and Set. A column filter keeps raw strings and parsed date or number bounds side by side.
 * Copy on both types duplicates every value, so changes to the copy do not reach the source.
 */
namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>Column names and value kinds for the register's per-column filters.</summary>
public static class RegisterFilterColumns
{
    public const string Date = "date";
    public const string Recipient = "recipient";
    public const string Category = "category";
    public const string Purpose = "purpose";
    public const string Payment = "payment";
    public const string Deposit = "deposit";

    /// <summary>
    /// Lists the columns in register display order, matching the constants above.
    /// </summary>
    public static readonly string[] All = { Date, Recipient, Category, Purpose, Payment, Deposit };

    /// <summary>
    /// Names match case-sensitively. An unknown name returns false with Text as the fallback kind.
    /// </summary>
    public static bool TryGetKind( string? column, out RegisterFilterKind kind )
    {
        switch (column)
        {
            case Date:
                kind = RegisterFilterKind.Date;
                return true;
            case Recipient:
            case Category:
            case Purpose:
                kind = RegisterFilterKind.Text;
                return true;
            case Payment:
            case Deposit:
                kind = RegisterFilterKind.Number;
                return true;
            default:
                kind = RegisterFilterKind.Text;
                return false;
        }
    }
}

public class RegisterColumnFilter
{
    public string? Text { get; set; }
    public string? Exact { get; set; }
    public string? From { get; set; }
    public string? To { get; set; }
    public DateTime? ExactDate { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public decimal? ExactNumber { get; set; }
    public decimal? FromNumber { get; set; }
    public decimal? ToNumber { get; set; }

    /// <summary>
    /// The raw Exact, From and To strings are not counted, so a filter whose only value is From
    /// "10" with a null FromNumber is inactive.
    /// </summary>
    public bool IsActive =>
        !string.IsNullOrWhiteSpace( Text ) ||
        ExactDate.HasValue || FromDate.HasValue || ToDate.HasValue ||
        ExactNumber.HasValue || FromNumber.HasValue || ToNumber.HasValue;

    /// <summary>
    /// Every field is a string or a nullable value, so the copy shares nothing mutable with the
    /// source.
    /// </summary>
    public RegisterColumnFilter Copy() => new()
    {
        Text = Text,
        Exact = Exact,
        From = From,
        To = To,
        ExactDate = ExactDate,
        FromDate = FromDate,
        ToDate = ToDate,
        ExactNumber = ExactNumber,
        FromNumber = FromNumber,
        ToNumber = ToNumber,
    };
}

public class RegisterFilter
{
    public RegisterColumnFilter? Date { get; set; }
    public RegisterColumnFilter? Recipient { get; set; }
    public RegisterColumnFilter? Category { get; set; }
    public RegisterColumnFilter? Purpose { get; set; }
    public RegisterColumnFilter? Payment { get; set; }
    public RegisterColumnFilter? Deposit { get; set; }

    /// <summary>
    /// Columns that are null or inactive are ignored, so an all-null filter has none.
    /// </summary>
    public bool HasAny => IsActive( Date ) || IsActive( Recipient ) || IsActive( Category ) || IsActive( Purpose ) || IsActive( Payment ) || IsActive( Deposit );

    public RegisterColumnFilter? Get( string? column )
    {
        switch (column)
        {
            case RegisterFilterColumns.Date: return Date;
            case RegisterFilterColumns.Recipient: return Recipient;
            case RegisterFilterColumns.Category: return Category;
            case RegisterFilterColumns.Purpose: return Purpose;
            case RegisterFilterColumns.Payment: return Payment;
            case RegisterFilterColumns.Deposit: return Deposit;
            // An unknown name returns null, the same as an unset column.
            default: return null;
        }
    }

    public void Set( string? column, RegisterColumnFilter? filter )
    {
        // An unknown name is ignored; a null filter clears that column.
        switch (column)
        {
            case RegisterFilterColumns.Date: Date = filter; break;
            case RegisterFilterColumns.Recipient: Recipient = filter; break;
            case RegisterFilterColumns.Category: Category = filter; break;
            case RegisterFilterColumns.Purpose: Purpose = filter; break;
            case RegisterFilterColumns.Payment: Payment = filter; break;
            case RegisterFilterColumns.Deposit: Deposit = filter; break;
        }
    }

    /// <summary>
    /// Each column is copied on its own, and null columns stay null.
    /// </summary>
    public RegisterFilter Copy() => new()
    {
        Date = Date?.Copy(),
        Recipient = Recipient?.Copy(),
        Category = Category?.Copy(),
        Purpose = Purpose?.Copy(),
        Payment = Payment?.Copy(),
        Deposit = Deposit?.Copy(),
    };

    private static bool IsActive( RegisterColumnFilter? filter ) => filter != null && filter.IsActive;
}
