namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// One line of a split as entered; Amount is the invariant "0.00" text, ID is set for a saved line.
/// </summary>
public class RegisterSplitEdit
{
    public int? ID { get; set; }
    public string? CategoryName { get; set; }
    public string? SubCategoryName { get; set; }
    public string? Amount { get; set; }
    public string? Purpose { get; set; }
}
