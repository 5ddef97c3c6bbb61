/*
 * Category record with a parent link and level, tax and VAT fields, and a TotalAmount that
 * JsonIgnore keeps out of System.Text.Json input and output.
 */
using System.Text.Json.Serialization;

namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Category
{
    public int ID { get; set; }
    public int? CategoryTypeID { get; set; }
    public int? Level { get; set; }
    /// <summary>
    /// Null means no parent; nothing here ties Level to the depth of the parent chain.
    /// </summary>
    public int? ParentCategoryID { get; set; }
    public string? FullName { get; set; }
    public string? Alias { get; set; }
    public string? Comment { get; set; }
    public bool IsCalc { get; set; }
    /// <summary>
    /// Excluded from JSON, so a deserialized Category always has TotalAmount null.
    /// </summary>
    [JsonIgnore]
    public decimal? TotalAmount { get; set; }
    public bool IsTax { get; set; }
    public int? TaxCopy { get; set; }
    /// <summary>
    /// Vat is a double while TotalAmount is a decimal.
    /// </summary>
    public double? Vat { get; set; }
    public int? Concept { get; set; }
    public int? Type { get; set; }
    public int? TaxNumber { get; set; }
    public string? Datev { get; set; }
}
