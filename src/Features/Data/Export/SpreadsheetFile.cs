/*
 * Turns rows of typed cells into CSV text or a small zipped OOXML package, and parses either
 * format back into plain strings. SpreadsheetCell carries a kind and a boxed value; CsvText and
 * XlsxCell switch on that kind, and the default cell becomes an empty field or no XML cell at all.
 * WriteXlsx builds the sheet and workbook XML in memory, then Add writes each part into the
 * archive. ReadXlsx follows the workbook's first sheet through its relationship to the sheet part
 * and places cells by their references, so sparse rows and columns keep their positions.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;

namespace LorsaLio.LocalMoney.Features.Data.Export;

/// <summary>
/// One typed cell to write; the default value is an empty cell.
/// </summary>
internal readonly record struct SpreadsheetCell(SpreadsheetCellKind Kind, object? Value)
{
    /// <summary>
    /// Null and empty text both give the default cell, so nothing is written for them.
    /// </summary>
    public static SpreadsheetCell Text(string? text) => string.IsNullOrEmpty(text) ? default : new(SpreadsheetCellKind.Text, text);
    public static SpreadsheetCell Date(DateTime date) => new(SpreadsheetCellKind.Date, date);
    public static SpreadsheetCell Number(decimal number) => new(SpreadsheetCellKind.Number, number);
    /// <summary>
    /// A missing number becomes the empty cell, which reads back as an empty string.
    /// </summary>
    public static SpreadsheetCell Integer(int? integer) => integer.HasValue ? new(SpreadsheetCellKind.Integer, integer.Value) : default;
}

/// <summary>
/// Writes one sheet of typed cells as semicolon-separated CSV (UTF-8 with BOM) or as an .xlsx workbook, and reads
/// the first sheet of such files back as text, one list per file row (index 0 is row 1).
/// </summary>
/// <remarks>
/// CSV writes dates and amounts in the current culture, as the register shows them. XLSX cells are typed: dates
/// are serial numbers with the short date format, amounts use the format 0.00, text is written inline; the reader
/// also takes shared strings, so files saved again by a spreadsheet program read back.
/// </remarks>
internal static class SpreadsheetFile
{
    private static readonly XNamespace Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    private static readonly XNamespace RelationshipsNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    private static readonly XNamespace PackageRelationships = "http://schemas.openxmlformats.org/package/2006/relationships";
    /// <summary>
    /// Day zero of the serial numbers written for dates: 2024-01-01 is 45292 days later, so its
    /// cell holds 45292.
    /// </summary>
    private static readonly DateTime SerialZero = new(1899, 12, 30);

    public static void WriteCsv(string path, IEnumerable<IReadOnlyList<SpreadsheetCell>> rows)
    {
        // The true argument puts a byte order mark before the first row; false as the second
        // argument truncates an existing file instead of appending to it.
        using var writer = new StreamWriter(path, false, new UTF8Encoding(true));
        // Every row, the header and the last row included, ends with CRLF.
        foreach (var row in rows)
            writer.Write(string.Join(';', row.Select(cell => CsvField(CsvText(cell)))) + "\r\n");
    }

    public static List<List<string>> ReadCsv(string path)
    {
        // File.ReadAllText detects and drops a byte order mark, so the one WriteCsv writes doesn't
        // end up in the first header cell.
        var text = File.ReadAllText(path);
        var rows = new List<List<string>>();
        var row = new List<string>();
        var field = new StringBuilder();
        // True from an opening quote to its closing quote; in between, semicolons and line breaks
        // are field content.
        var quoted = false;
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (quoted)
            {
                // Inside quotes a doubled quote stands for one: "a""b" gives the field a"b.
                if (c != '"')
                    field.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"')
                    field.Append(text[++i]);
                else
                    quoted = false;
            }
            else if (c == '"')
                quoted = true;
            else if (c == ';')
            {
                row.Add(field.ToString());
                field.Clear();
            }
            else if (c == '\n' || c == '\r')
            {
                // CRLF counts as one row end, and a lone CR or LF ends a row too, so a blank line
                // gives a row with one empty field.
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    i++;
                row.Add(field.ToString());
                field.Clear();
                rows.Add(row);
                row = [];
            }
            else
                field.Append(c);
        }

        // Text ending without a line break still yields its last row; text ending with one leaves
        // field and row empty here, so no extra row is added.
        if (field.Length > 0 || row.Count > 0)
        {
            row.Add(field.ToString());
            rows.Add(row);
        }

        return rows;
    }

    public static void WriteXlsx(string path, string sheetName, IEnumerable<IReadOnlyList<SpreadsheetCell>> rows)
    {
        // Row and cell references are 1-based: the third row's second cell gets B3. XlsxCell gives
        // null for an empty cell, which XElement ignores, so that cell is absent.
        var sheet = new XElement(Main + "worksheet",
            new XElement(Main + "sheetData", rows.Select((row, r) => new XElement(Main + "row",
                new XAttribute("r", r + 1),
                row.Select((cell, c) => XlsxCell(cell, ColumnName(c) + (r + 1).ToString(CultureInfo.InvariantCulture)))))));
        // The sheet's r:id names rId1 in workbook.xml.rels, which points at worksheets/sheet1.xml;
        // ReadXlsx follows this same link.
        var workbook = new XElement(Main + "workbook",
            new XAttribute(XNamespace.Xmlns + "r", RelationshipsNs),
            new XElement(Main + "sheets", new XElement(Main + "sheet",
                new XAttribute("name", sheetName), new XAttribute("sheetId", 1), new XAttribute(RelationshipsNs + "id", "rId1"))));

        // The using order disposes zip before stream, so the archive is completed before the file
        // closes.
        using var stream = File.Create(path);
        using var zip = new ZipArchive(stream, ZipArchiveMode.Create);
        // Declares a content type for each part written below; the overrides name them by the
        // paths used in the Add calls that follow.
        Add(zip, "[Content_Types].xml",
            """<Types xmlns="http://schemas.openxmlformats.org/package/2006/content-types"><Default Extension="rels" ContentType="application/vnd.openxmlformats-package.relationships+xml"/><Default Extension="xml" ContentType="application/xml"/><Override PartName="/xl/workbook.xml" ContentType="application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml"/><Override PartName="/xl/worksheets/sheet1.xml" ContentType="application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml"/><Override PartName="/xl/styles.xml" ContentType="application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml"/></Types>""");
        Add(zip, "_rels/.rels",
            """<Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships"><Relationship Id="rId1" Type="http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument" Target="xl/workbook.xml"/></Relationships>""");
        Add(zip, "xl/_rels/workbook.xml.rels",
            """<Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships"><Relationship Id="rId1" Type="http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet" Target="worksheets/sheet1.xml"/><Relationship Id="rId2" Type="http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles" Target="styles.xml"/></Relationships>""");
        // Cell styles: 0 general, 1 short date (built-in format 14), 2 amounts (built-in format 2, "0.00").
        Add(zip, "xl/styles.xml",
            """<styleSheet xmlns="http://schemas.openxmlformats.org/spreadsheetml/2006/main"><fonts count="1"><font/></fonts><fills count="2"><fill><patternFill patternType="none"/></fill><fill><patternFill patternType="gray125"/></fill></fills><borders count="1"><border/></borders><cellStyleXfs count="1"><xf/></cellStyleXfs><cellXfs count="3"><xf/><xf numFmtId="14" applyNumberFormat="1"/><xf numFmtId="2" applyNumberFormat="1"/></cellXfs></styleSheet>""");
        Add(zip, "xl/workbook.xml", workbook.ToString(SaveOptions.DisableFormatting));
        Add(zip, "xl/worksheets/sheet1.xml", sheet.ToString(SaveOptions.DisableFormatting));
    }

    public static List<List<string>> ReadXlsx(string path)
    {
        using var zip = ZipFile.OpenRead(path);
        // Only the first sheet is read, and its part is found through the relationship rather than
        // by a fixed name.
        var sheetId = Load(zip, "xl/workbook.xml").Descendants(Main + "sheet").First().Attribute(RelationshipsNs + "id")!.Value;
        var target = Load(zip, "xl/_rels/workbook.xml.rels").Descendants(PackageRelationships + "Relationship")
            .First(item => item.Attribute("Id")?.Value == sheetId).Attribute("Target")!.Value;
        // Without a sharedStrings part the list stays empty.
        var shared = zip.GetEntry("xl/sharedStrings.xml") == null
            ? []
            : Load(zip, "xl/sharedStrings.xml").Root!.Elements(Main + "si").Select(InlineText).ToList();

        var rows = new List<List<string>>();
        // A Target without a leading slash is relative to xl/: worksheets/sheet1.xml becomes
        // xl/worksheets/sheet1.xml, while /xl/worksheets/sheet1.xml just loses its slash.
        foreach (var rowElement in Load(zip, target.StartsWith('/') ? target[1..] : "xl/" + target).Descendants(Main + "row"))
        {
            // Rows left out of the file are filled with empty lists up to the r number, so rows[n
            // - 1] stays file row n; a row without r follows the last one.
            var rowNumber = (int?)rowElement.Attribute("r") ?? rows.Count + 1;
            while (rows.Count < rowNumber)
                rows.Add([]);

            var row = rows[rowNumber - 1];
            foreach (var cell in rowElement.Elements(Main + "c"))
            {
                var reference = (string?)cell.Attribute("r");
                // Cells may be sparse too: C1 after A1 leaves an empty string at index 1. A cell
                // without r goes after the row's last column.
                var column = reference == null ? row.Count : ColumnIndex(reference);
                while (row.Count <= column)
                    row.Add(string.Empty);

                // A numeric cell keeps its raw text, so a date written by WriteXlsx reads back as
                // its serial number, not as a date.
                var value = (string?)cell.Element(Main + "v") ?? string.Empty;
                // s indexes the shared strings, inlineStr takes the text of the is element, and
                // any other type gives the raw v text.
                row[column] = (string?)cell.Attribute("t") switch
                {
                    "s" => shared[int.Parse(value, CultureInfo.InvariantCulture)],
                    "inlineStr" => InlineText(cell.Element(Main + "is")!),
                    _ => value
                };
            }
        }

        return rows;
    }

    /// <summary>
    /// Amounts use the current culture with two decimals, so 1234.5 becomes 1234,50 under a German
    /// culture; integers stay invariant. Any other kind gives an empty field.
    /// </summary>
    private static string CsvText(SpreadsheetCell cell) => cell.Kind switch
    {
        SpreadsheetCellKind.Text => (string)cell.Value!,
        SpreadsheetCellKind.Date => DateText.FormatInput((DateTime)cell.Value!),
        SpreadsheetCellKind.Number => ((decimal)cell.Value!).ToString("0.00", CultureInfo.CurrentCulture),
        SpreadsheetCellKind.Integer => ((int)cell.Value!).ToString(CultureInfo.InvariantCulture),
        _ => string.Empty
    };

    /// <summary>
    /// Quotes a field only when it holds a separator, quote or line break, doubling quotes inside:
    /// a;"b is written as "a;""b".
    /// </summary>
    private static string CsvField(string text)
        => text.IndexOfAny([';', '"', '\r', '\n']) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";

    /// <summary>
    /// Inline text keeps leading and trailing spaces through xml:space preserve; dates drop their
    /// time through .Date and get style 1; any other kind gives null, so no cell element is
    /// written.
    /// </summary>
    private static XElement? XlsxCell(SpreadsheetCell cell, string reference) => cell.Kind switch
    {
        SpreadsheetCellKind.Text => new XElement(Main + "c", new XAttribute("r", reference), new XAttribute("t", "inlineStr"),
            new XElement(Main + "is", new XElement(Main + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), cell.Value))),
        SpreadsheetCellKind.Date => NumberCell(reference, 1, ((DateTime)cell.Value!).Date.Subtract(SerialZero).Days),
        SpreadsheetCellKind.Number => NumberCell(reference, 2, cell.Value!),
        SpreadsheetCellKind.Integer => NumberCell(reference, 0, cell.Value!),
        _ => null
    };

    /// <summary>
    /// Style 0 is the default and gets no s attribute; the invariant culture writes a decimal 12.5
    /// as 12.5 whatever the current culture.
    /// </summary>
    private static XElement NumberCell(string reference, int style, object value)
        => new(Main + "c", new XAttribute("r", reference), style == 0 ? null : new XAttribute("s", style),
            new XElement(Main + "v", Convert.ToString(value, CultureInfo.InvariantCulture)));

    /// <summary>
    /// Bijective base 26: 0 is A, 25 is Z, 26 is AA. Trace for 26: index becomes 27, (27 - 1) % 26
    /// = 0 gives A, index becomes 1, which gives another A, then 0 ends the loop.
    /// </summary>
    private static string ColumnName(int index)
    {
        var name = string.Empty;
        for (index++; index > 0; index = (index - 1) / 26)
            name = (char)('A' + (index - 1) % 26) + name;
        return name;
    }

    /// <summary>
    /// Reverses ColumnName over the leading letters of a reference: B3 gives 2 - 1 = 1, AA1 gives
    /// 27 - 1 = 26.
    /// </summary>
    private static int ColumnIndex(string reference)
    {
        var index = 0;
        foreach (var c in reference.TakeWhile(char.IsLetter))
            index = index * 26 + char.ToUpperInvariant(c) - 'A' + 1;
        return index - 1;
    }

    /// <summary>The text of a shared or inline string, whose rich-text runs each hold a part.</summary>
    private static string InlineText(XElement element) => string.Concat(element.Descendants(Main + "t").Select(item => item.Value));

    /// <summary>
    /// A missing part throws InvalidDataException, which the import rule reader catches as an
    /// unreadable file.
    /// </summary>
    private static XDocument Load(ZipArchive zip, string name)
    {
        using var stream = (zip.GetEntry(name) ?? throw new InvalidDataException(name + " is missing.")).Open();
        return XDocument.Load(stream);
    }

    private static void Add(ZipArchive zip, string name, string xml)
    {
        // Parts are written without a byte order mark, and each gets the XML declaration and CRLF
        // before its content.
        using var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
        writer.Write("""<?xml version="1.0" encoding="UTF-8" standalone="yes"?>""" + "\r\n" + xml);
    }
}
