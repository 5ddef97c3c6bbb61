/*
 * A mutable holder for one account's editable fields, with no logic of its own; each amount
 * carries its own flags saying whether a value was given and whether it is valid.
 */
using System;

namespace LorsaLio.LocalMoney.Features.Data;

public class AccountEdit
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string? Alias { get; set; }
    public string? AccountNumber { get; set; }
    public string? Comment { get; set; }
    public int? CurrencyID { get; set; }
    public DateTime? OpenDate { get; set; }
    public decimal InitialAmount { get; set; }
    public bool InitialAmountSpecified { get; set; }
    /// <summary>
    /// Defaults to true, as LimitAmountValid does, so a new object counts as valid until something
    /// sets it false.
    /// </summary>
    public bool InitialAmountValid { get; set; } = true;
    public decimal? LimitAmount { get; set; }
    public bool LimitAmountSpecified { get; set; }
    public bool LimitAmountValid { get; set; } = true;
    public bool IsFavorite { get; set; }
    public bool IsClosed { get; set; }
    public DateTime? CloseDate { get; set; }
}
