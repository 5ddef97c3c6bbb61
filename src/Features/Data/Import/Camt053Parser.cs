/*
 * Turns a camt XML statement, or a zip archive of such files, into a flat list of BankImportEntry
 * rows plus a count of bookings that could not be used. ParseFile picks ParseZip or Parse by file
 * extension, and ParseZip sends each xml entry through Parse and adds up the results. Parse finds
 * every Stmt, Rpt or Ntfctn element, and AddEntry turns each Ntry into one booking per TxDtls, or
 * one for the whole entry. AddBooking reads the date, signed amount, counterparty name, purpose
 * and reference from the detail first and from the entry second. Elements are matched by local
 * name only, so any namespace is accepted.
 */
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace LorsaLio.LocalMoney.Features.Data.Import;

/// <summary>
/// Parses camt bank statements into bank postings. Accepts plain XML and zip
/// archives containing XML at the configured size limits.
/// </summary>
/// <remarks>
/// Credit is positive, debit is negative, and structured remittance is placed
/// before additional-info fields.
/// </remarks>
internal static class Camt053Parser
{
    /// <summary>
    /// Limit on an entry's uncompressed length, 64 MiB (67,108,864 bytes); each accepted entry is
    /// copied whole into memory before parsing.
    /// </summary>
    private const long ZipEntryByteLimit = 64L * 1024L * 1024L;

    public static CamtParseResult ParseFile(string path)
    {
        // A blank or missing path raises the same exception as a file that is not camt.
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            throw new CamtImportException();

        // The choice rests on the .zip extension alone; any other file is read as XML.
        if (IsZipPath(path))
            return ParseZip(path);

        using var stream = File.OpenRead(path);
        return Parse(stream);
    }

    public static CamtParseResult Parse(Stream stream)
    {
        // Descendants searches the whole tree, so statement elements are found at any depth; with
        // no match the file counts as not camt.
        var document = LoadXml(stream);
        var statements = document
            .Descendants()
            .Where(element => IsNamed(element, "Stmt") || IsNamed(element, "Rpt") || IsNamed(element, "Ntfctn"))
            .ToList();

        if (statements.Count == 0)
            throw new CamtImportException();

        var entries = new List<BankImportEntry>();
        var skippedInvalid = 0;

        foreach (var statement in statements)
        {
            // Only direct Ntry children of each statement element are read.
            foreach (var ntry in Children(statement, "Ntry"))
                skippedInvalid += AddEntry(ntry, entries);
        }

        return new CamtParseResult(entries, skippedInvalid);
    }

    private static CamtParseResult ParseZip(string path)
    {
        var entries = new List<BankImportEntry>();
        var skippedInvalid = 0;
        var foundXml = false;

        using var archive = ZipFile.OpenRead(path);
        foreach (var entry in archive.Entries)
        {
            // Directories, names not ending in .xml and oversized entries are passed over and are
            // not counted as invalid.
            if (string.IsNullOrEmpty(entry.Name) ||
                entry.FullName.EndsWith('/') ||
                !entry.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ||
                entry.Length > ZipEntryByteLimit)
            {
                continue;
            }

            // A failing entry is skipped by the catches below, so one broken file does not stop
            // the rest of the archive; foundXml is set only after a successful parse.
            try
            {
                using var source = entry.Open();
                using var buffer = new MemoryStream();
                source.CopyTo(buffer);
                // The buffer must be rewound after CopyTo, or the XML reader would start at its
                // end and find nothing.
                buffer.Position = 0;

                var parsed = Parse(buffer);
                entries.AddRange(parsed.Entries);
                skippedInvalid += parsed.SkippedInvalid;
                foundXml = true;
            }
            catch (CamtImportException)
            {
                continue;
            }
            catch (XmlException)
            {
                continue;
            }
        }

        // The archive fails only when no entry parsed; a parsed statement with zero bookings still
        // counts as found.
        if (!foundXml)
            throw new CamtImportException();

        return new CamtParseResult(entries, skippedInvalid);
    }

    /// <summary>
    /// Returns how many invalid bookings this Ntry adds. With no TxDtls the entry becomes one
    /// booking built from its own fields. Example: three details, one with an Amt of 0, gives two
    /// entries and returns 1. If every detail fails, the entry alone is tried as one booking, so
    /// the result is then 0 or 1 and not the number of details.
    /// </summary>
    private static int AddEntry(XElement ntry, List<BankImportEntry> entries)
    {
        // An entry with status INFO or PDNG yields no booking and counts as one invalid.
        if (ShouldSkipStatus(ntry))
            return 1;

        var details = Children(ntry, "NtryDtls")
            .SelectMany(detail => Children(detail, "TxDtls"))
            .ToList();

        if (details.Count == 0)
            return AddBooking(ntry, null, entries) ? 0 : 1;

        var invalid = 0;
        var added = 0;
        foreach (var detail in details)
        {
            if (AddBooking(ntry, detail, entries))
                added++;
            else
                invalid++;
        }

        return added == 0 ? (AddBooking(ntry, null, entries) ? 0 : 1) : invalid;
    }

    private static bool AddBooking(XElement ntry, XElement? detail, List<BankImportEntry> entries)
    {
        // A booking is rejected when no date parses or no non-zero amount with a DBIT or CRDT
        // indicator is found.
        if (!TryDate(ntry, detail, out var date))
            return false;

        if (!TrySignedAmount(ntry, detail, out var amount))
            return false;

        // The name is the counterparty, else the first additional-info text, capped at 200
        // characters.
        var statementName = Truncate(
            FirstNonEmpty(PartyName(ntry, detail), AdditionalInfo(detail), AdditionalInfo(ntry)),
            200);
        var purpose = Truncate(BuildPurpose(ntry, detail, statementName), 2000);
        // A reference from the bank is preferred; otherwise a hash of date, amount, name and
        // purpose is used, so the same content always gives the same reference.
        var bankReference = FirstUsableRef(detail, ntry)
            ?? FallbackReference(date, amount, statementName, purpose);

        entries.Add(new BankImportEntry
        {
            Date = date,
            Amount = amount,
            StatementName = statementName,
            Purpose = purpose,
            BankReference = bankReference
        });
        return true;
    }

    private static bool TryDate(XElement ntry, XElement? detail, out DateTime date)
    {
        // Tried in order: detail booking date, entry booking date, detail value date, entry value
        // date; the first that parses wins.
        if (TryParseDate(Child(detail, "BookgDt"), out date))
            return true;
        if (TryParseDate(Child(ntry, "BookgDt"), out date))
            return true;
        if (TryParseDate(Child(detail, "ValDt"), out date))
            return true;
        return TryParseDate(Child(ntry, "ValDt"), out date);
    }

    private static bool TryParseDate(XElement? wrapper, out DateTime date)
    {
        date = default;
        if (wrapper is null)
            return false;

        // A Dt child wins over DtTm; with neither, the wrapper's own text is parsed.
        var value = Child(wrapper, "Dt") is XElement nested
            ? nested.Value?.Trim()
            : (Child(wrapper, "DtTm") is XElement timestamp ? timestamp.Value?.Trim() : wrapper.Value?.Trim());

        if (string.IsNullOrEmpty(value))
            return false;

        // RoundtripKind keeps a Z or offset timestamp from being shifted into local time, and only
        // the calendar day of the parsed value is kept.
        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed))
        {
            date = parsed.Date;
            // A value that parses to the day of DateTime.MinValue counts as missing.
            return date != default;
        }

        return false;
    }

    private static bool TrySignedAmount(XElement ntry, XElement? detail, out decimal amount)
    {
        amount = default;
        if (!TryUnsignedAmount(ntry, detail, out var unsigned))
            return false;

        // The detail's indicator overrides the entry's. Example: an unsigned 12.50 with DBIT gives
        // -12.50, and with CRDT gives 12.50.
        var indicator = FirstNonEmpty(
            CodedValue(Child(detail, "CdtDbtInd")),
            CodedValue(Child(ntry, "CdtDbtInd")));

        if (string.Equals(indicator, "DBIT", StringComparison.OrdinalIgnoreCase))
        {
            amount = -unsigned;
            // Zero amounts are rejected, and so is any indicator other than DBIT or CRDT, which
            // falls through to the final false.
            return unsigned != 0m;
        }

        if (string.Equals(indicator, "CRDT", StringComparison.OrdinalIgnoreCase))
        {
            amount = unsigned;
            return unsigned != 0m;
        }

        return false;
    }

    private static bool TryUnsignedAmount(XElement ntry, XElement? detail, out decimal amount)
    {
        amount = default;
        var element = AmountElement(detail) ?? AmountElement(ntry);
        if (element is null)
            return false;

        // NumberStyles.Number with invariant culture accepts a decimal point and thousands
        // separators, so 1,234.56 parses as 1234.56.
        return decimal.TryParse(
            element.Value,
            NumberStyles.Number,
            CultureInfo.InvariantCulture,
            out amount);
    }

    private static XElement? AmountElement(XElement? parent)
    {
        if (parent is null)
            return null;

        // Inside AmtDtls the transaction amount comes first, then the instructed amount, then the
        // proprietary one; with none of these, the plain Amt child is used.
        var amounts = Child(parent, "AmtDtls");
        if (amounts is not null)
        {
            var txAmount = Child(Child(amounts, "TxAmt"), "Amt")
                ?? Child(Child(amounts, "InstdAmt"), "Amt")
                ?? Child(Child(amounts, "PrtryAmt"), "Amt");
            if (txAmount is not null)
                return txAmount;
        }

        return Child(parent, "Amt");
    }

    private static string? PartyName(XElement ntry, XElement? detail)
    {
        // On a debit the creditor's name is shown, otherwise the debtor's; an ultimate party is
        // used only when the direct party has no name. The detail's RltdPties replaces the entry's
        // as a whole and is not merged field by field.
        var indicator = FirstNonEmpty(
            CodedValue(Child(detail, "CdtDbtInd")),
            CodedValue(Child(ntry, "CdtDbtInd")));
        var debit = string.Equals(indicator, "DBIT", StringComparison.OrdinalIgnoreCase);

        var parties = Child(detail, "RltdPties") ?? Child(ntry, "RltdPties");
        if (parties is null)
            return null;

        return debit
            ? FirstNonEmpty(NameOf(Child(parties, "Cdtr")), NameOf(Child(parties, "UltmtCdtr")))
            : FirstNonEmpty(NameOf(Child(parties, "Dbtr")), NameOf(Child(parties, "UltmtDbtr")));
    }

    private static string? NameOf(XElement? party)
    {
        if (party is null)
            return null;

        // A name may sit under Pty/Nm or directly in Nm.
        return FirstNonEmpty(
            Text(Child(Child(party, "Pty"), "Nm")),
            Text(Child(party, "Nm")));
    }

    /// <summary>
    /// Joins unique remittance texts, the detail's before the entry's, then adds one
    /// additional-info text unless it equals the name or a part already present. All comparisons
    /// ignore case, and the result is null when nothing is found.
    /// </summary>
    private static string? BuildPurpose(XElement ntry, XElement? detail, string? statementName)
    {
        var parts = new List<string>();
        AddRemittance(parts, Child(detail, "RmtInf"));
        AddRemittance(parts, Child(ntry, "RmtInf"));

        var additional = FirstNonEmpty(AdditionalInfo(detail), AdditionalInfo(ntry));
        if (!string.IsNullOrEmpty(additional) &&
            !string.Equals(additional, statementName, StringComparison.OrdinalIgnoreCase) &&
            !parts.Contains(additional, StringComparer.OrdinalIgnoreCase))
        {
            parts.Add(additional);
        }

        return parts.Count == 0 ? null : string.Join(" ", parts);
    }

    private static void AddRemittance(List<string> parts, XElement? remittance)
    {
        if (remittance is null)
            return;

        // Unstructured lines come first, then each structured block's creditor reference and its
        // additional remittance lines.
        foreach (var unstructured in Children(remittance, "Ustrd"))
            AddUnique(parts, Text(unstructured));

        foreach (var structured in Children(remittance, "Strd"))
        {
            AddUnique(parts, Text(Child(Child(structured, "CdtrRefInf"), "Ref")));
            foreach (var addtlRmtInf in Children(structured, "AddtlRmtInf"))
                AddUnique(parts, Text(addtlRmtInf));
        }
    }

    private static string? AdditionalInfo(XElement? parent)
    {
        if (parent is null)
            return null;

        return FirstNonEmpty(
            Text(Child(parent, "AddtlTxInf")),
            Text(Child(parent, "AddtlNtryInf")));
    }

    /// <summary>
    /// Tried in order: servicer references from the detail and the entry, the entry's NtryRef, then
    /// the detail's transaction, end-to-end and instruction ids.
    /// </summary>
    private static string? FirstUsableRef(XElement? detail, XElement ntry)
    {
        var refs = Child(detail, "Refs");
        return FirstUsable(
            Text(Child(detail, "AcctSvcrRef")),
            Text(Child(refs, "AcctSvcrRef")),
            Text(Child(ntry, "AcctSvcrRef")),
            Text(Child(ntry, "NtryRef")),
            Text(Child(refs, "TxId")),
            Text(Child(refs, "EndToEndId")),
            Text(Child(refs, "InstrId")));
    }

    private static string? FirstUsable(params string?[] values)
    {
        foreach (var value in values)
        {
            if (IsUsableRef(value))
                return value;
        }

        return null;
    }

    /// <summary>
    /// NOTPROVIDED, NONE and 0 are rejected; otherwise many unrelated bookings could share one
    /// reference.
    /// </summary>
    private static bool IsUsableRef(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return false;

        var trimmed = value.Trim();
        return !trimmed.Equals("NOTPROVIDED", StringComparison.OrdinalIgnoreCase) &&
               !trimmed.Equals("NONE", StringComparison.OrdinalIgnoreCase) &&
               trimmed != "0";
    }

    private static string FallbackReference(DateTime date, decimal amount, string? statementName, string? purpose)
    {
        // Parts are joined with '|' in invariant format, so a debit of 12.50 gives
        // "...|-12.50|name|purpose" with the date as yyyy-MM-dd first. Null parts become empty,
        // and the uppercase hex SHA-256 (64 characters) gets the prefix camt:.
        var material = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                       + "|"
                       + amount.ToString(CultureInfo.InvariantCulture)
                       + "|"
                       + (statementName ?? string.Empty)
                       + "|"
                       + (purpose ?? string.Empty);
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(material));
        return "camt:" + Convert.ToHexString(hash);
    }

    private static bool ShouldSkipStatus(XElement ntry)
    {
        var status = CodedValue(Child(ntry, "Sts"));
        if (string.IsNullOrEmpty(status))
            return false;

        return status.Equals("INFO", StringComparison.OrdinalIgnoreCase) ||
               status.Equals("PDNG", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reads a Cd child if one exists, else the element's whole normalised text, so nested and flat
    /// coded forms both work.
    /// </summary>
    private static string? CodedValue(XElement? element)
    {
        if (element is null)
            return null;

        return FirstNonEmpty(Text(Child(element, "Cd")), Text(element));
    }

    private static XDocument LoadXml(Stream stream)
    {
        // DTDs are prohibited and no resolver is set, so a document with a DTD fails to load and
        // no external entity is fetched; comments and whitespace nodes are dropped.
        var settings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null,
            IgnoreComments = true,
            IgnoreWhitespace = true
        };

        using var reader = XmlReader.Create(stream, settings);
        try
        {
            // Malformed XML is rethrown as CamtImportException, so callers treat it like a file
            // that is not camt.
            return XDocument.Load(reader, LoadOptions.None);
        }
        catch (XmlException)
        {
            throw new CamtImportException();
        }
    }

    private static bool IsZipPath(string path)
        => path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase);

    private static IEnumerable<XElement> Children(XElement? parent, string localName)
    {
        if (parent is null)
            return [];

        // Matching uses the local name only, so elements match whatever namespace the document
        // uses.
        return parent.Elements().Where(element => IsNamed(element, localName));
    }

    private static XElement? Child(XElement? parent, string localName)
    {
        if (parent is null)
            return null;

        return parent.Elements().FirstOrDefault(element => IsNamed(element, localName));
    }

    private static bool IsNamed(XElement element, string localName)
        => string.Equals(element.Name.LocalName, localName, StringComparison.Ordinal);

    private static string? Text(XElement? element)
    {
        if (element is null)
            return null;

        var value = element.Value;
        if (string.IsNullOrWhiteSpace(value))
            return null;

        // Splitting with a null separator splits on any whitespace, which folds line breaks and
        // runs of spaces into single spaces; whitespace-only text becomes null.
        return string.Join(" ", value.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
    }

    private static string? FirstNonEmpty(params string?[] values)
    {
        foreach (var value in values)
        {
            if (!string.IsNullOrEmpty(value))
                return value;
        }

        return null;
    }

    private static void AddUnique(List<string> parts, string? value)
    {
        if (string.IsNullOrEmpty(value) || parts.Contains(value, StringComparer.OrdinalIgnoreCase))
            return;

        parts.Add(value);
    }

    private static string? Truncate(string? value, int maxLength)
    {
        if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
            return value;

        // The cut text is trimmed, so the result can be shorter than maxLength.
        return value[..maxLength].Trim();
    }
}

/// <summary>
/// Holds the parsed bookings and the count of bookings that were rejected.
/// </summary>
internal sealed class CamtParseResult
{
    public CamtParseResult(IReadOnlyList<BankImportEntry> entries, int skippedInvalid)
    {
        // A null list becomes an empty one.
        Entries = entries ?? [];
        SkippedInvalid = skippedInvalid;
    }

    public IReadOnlyList<BankImportEntry> Entries { get; }
    public int SkippedInvalid { get; }
}

/// <summary>
/// Amount carries the sign: negative for debits, positive for credits.
/// </summary>
public sealed class BankImportEntry
{
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
    public string? StatementName { get; set; }
    public string? Purpose { get; set; }
    public string? BankReference { get; set; }
}

/// <summary>
/// Every parse failure uses this one fixed message and carries no detail of the cause.
/// </summary>
public sealed class CamtImportException : Exception
{
    public CamtImportException()
        : base("The selected file is not a camt bank statement.")
    {
    }
}
