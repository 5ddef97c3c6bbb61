/*
 * Classifies the content of a spreadsheet cell as empty, text, date, number or integer, with
 * Integer as a kind separate from Number.
 */
namespace LorsaLio.LocalMoney.Features.Data.Export;

internal enum SpreadsheetCellKind
{
    Empty,
    Text,
    Date,
    Number,
    Integer
}
