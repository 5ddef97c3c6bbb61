/*
 * Data shapes for recurring transactions: an expanded occurrence with its date, schedule, account,
 * payee and amount; a key pairing a recurring transaction ID with a date; and an edit form that
 * wraps a register entry with schedule fields.
 */
namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>A scheduled instance expanded from one of <see cref="FinanceData.RecurringTransactions"/>.</summary>
public class RecurringOccurrence
{
    public int RecurringTransactionID { get; set; }
    public DateTime Date { get; set; }
    public int? Frequency { get; set; }
    public double? FrqInstCount { get; set; }
    public int AccountID { get; set; }
    public int? PayeeID { get; set; }
    public decimal Amount { get; set; }
}

public readonly struct RecurringOccurrenceKey
{
    public RecurringOccurrenceKey( int recurringTransactionID, DateTime date )
    {
        RecurringTransactionID = recurringTransactionID;
        // The time of day is dropped, so two keys for the same transaction and day compare equal
        // under default struct equality.
        Date = date.Date;
    }

    public int RecurringTransactionID { get; }
    public DateTime Date { get; }
}

public class RecurringTransactionEdit
{
    public int AccountID { get; set; }
    public int Frequency { get; set; }
    public double? FrqInstCount { get; set; }
    public RegisterTransactionEdit? Entry { get; set; }
}
