/*
 * Unit tests of data rules that need no running app: an encrypted .lmoney round trip and its
 * password errors, amount and date parsing under a chosen culture, the sign rules of register
 * amounts, and the due dates a recurrence code enumerates. CultureScope swaps CurrentCulture for
 * one test and restores it on dispose.
 */
using System.Globalization;
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.Data.Entities;

namespace LorsaLio.LocalMoney.Tests;

public class DataRulesTests
{
    [Fact]
    public void LmoneyFileRoundTripsWithAPassword()
    {
        var folder = Directory.CreateTempSubdirectory("localmoney-store-").FullName;
        // The finally block deletes the temporary folder even when an assertion throws.
        try
        {
            var store = new FinanceStore { Path = Path.Combine(folder, "Accounts.lmoney") };
            store.Save(new FinanceData { Accounts = [new Account { ID = 1, Name = "Checking" }] }, "secret");

            Assert.True(store.IsEncrypted(store.Path));
            Assert.Equal("Checking", Assert.Single(store.Load("secret").Accounts).Name);
            // Without a password the error reports that one is required; with a wrong one, that it
            // is wrong.
            Assert.True(Assert.Throws<AccountsFilePasswordException>(() => store.Load(null)).IsRequired);
            Assert.True(Assert.Throws<AccountsFilePasswordException>(() => store.Load("wrong")).IsWrong);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// In en-US a comma before two digits ("12,50") is read as the decimal separator, before three
    /// ("1,234") as grouping; the U+2212 minus is accepted, trailing letters are not.
    /// </summary>
    [Theory]
    [InlineData("en-US", "1,234.56", "1234.56")]
    [InlineData("de-DE", "12,5", "12.5")]
    [InlineData("en-US", "12,50", "12.50")]
    [InlineData("en-US", "1,234", "1234")]
    [InlineData("de-CH", "1'234.50", "1234.50")]
    [InlineData("en-US", "\u22125", "-5")]
    [InlineData("en-US", "12.5x", null)]
    public void MoneyTextReadsRegionalAmounts(string culture, string text, string? expected)
    {
        using var _ = new CultureScope(culture);
        Assert.Equal(expected != null, MoneyText.TryParse(text, out var amount));
        if (expected != null)
            Assert.Equal(decimal.Parse(expected, CultureInfo.InvariantCulture), amount);
    }

    [Fact]
    public void RegisterAmountIsAPaymentOrADepositNotBoth()
    {
        // Either field gives a signed amount: 12.50 paid becomes -12.50, and a deposit written as
        // -3 still becomes +3; filling both is refused.
        Assert.True(MoneyText.TryParseRegisterAmount("12.50", null, out var payment));
        Assert.Equal(-12.50m, payment);
        Assert.True(MoneyText.TryParseRegisterAmount("", "-3", out var deposit));
        Assert.Equal(3m, deposit);
        Assert.False(MoneyText.TryParseRegisterAmount("1", "2", out _));
    }

    [Theory]
    [InlineData("de-DE", "15.01.2026")]
    [InlineData("de-DE", "2026-01-15")]
    public void DateTextReadsRegionalAndIsoDates(string culture, string text)
    {
        using var _ = new CultureScope(culture);
        Assert.True(DateText.TryParse(text, out var date));
        Assert.Equal(new DateTime(2026, 1, 15), date);
    }

    /// <summary>
    /// From a 31st the dates clamp to shorter months and return to the 31st where possible (01-31,
    /// 02-28, 03-31), so each is counted from the start date. 2024-02-29 clamps to 02-28 in later
    /// non-leap years. No date past the through date is produced.
    /// </summary>
    [Theory]
    [InlineData("3:1", "2026-01-31", "2026-04-30", "2026-01-31 2026-02-28 2026-03-31 2026-04-30")]
    [InlineData("2:0.5", "2026-01-01", "2026-01-31", "2026-01-01 2026-01-15 2026-01-29")]
    [InlineData("3:2", "2026-01-15", "2026-03-15", "2026-01-15 2026-01-30 2026-02-15 2026-02-28 2026-03-15")]
    [InlineData("3:2", "2026-01-31", "2026-03-01", "2026-01-31 2026-02-16 2026-02-28")]
    [InlineData("5:1", "2024-02-29", "2026-03-01", "2024-02-29 2025-02-28 2026-02-28")]
    public void RecurrenceEnumeratesDueDates(string code, string start, string through, string expected)
    {
        Assert.True(Recurrence.TryParseCode(code, out var frequency, out var rate));
        var dates = Recurrence.Enumerate(DateTime.Parse(start, CultureInfo.InvariantCulture), frequency, rate, DateTime.Parse(through, CultureInfo.InvariantCulture));
        Assert.Equal(expected, string.Join(" ", dates.Select(date => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))));
    }

    private sealed class CultureScope : IDisposable
    {
        private readonly CultureInfo _previous = CultureInfo.CurrentCulture;
        public CultureScope(string name) => CultureInfo.CurrentCulture = new CultureInfo(name);
        public void Dispose() => CultureInfo.CurrentCulture = _previous;
    }
}
