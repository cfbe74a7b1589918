// Stand-in for the e-invoicing providers' services (not the real services): the shared in-memory store
// behind every provider's endpoints. Documents are kept per organisation by OIB: what one organisation sends
// lands in its outbox and in the buyer's inbox (the buyer is read from the UBL's AccountingCustomerParty);
// status changes, payments and fiscalisation records are kept on the one document both sides see.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

namespace ProviderServer;

public enum DocumentState { New, Delivered, Approved, Rejected, PartiallyPaid, Paid }

public enum RecordKind { OutgoingFiscalization, IncomingFiscalization, PaymentReport, NotDeliveredReport, RejectionReport }

/// <summary>An error the store answers to a caller: HTTP status and message.</summary>
public class StoreException(int status, string message) : Exception(message)
{
    public int Status { get; } = status;
}

/// <summary>An organisation the stand-in serves (from organizations.json) or one registered through a provider call.</summary>
public class Organization
{
    public string Oib { get; set; } = "";
    public string? Name { get; set; }
    public string? Username { get; set; }
    public string? Password { get; set; }
    public string? ApiToken { get; set; }
    public string? OrganizationId { get; set; }
    public bool AmsRegistered { get; set; } = true;
    public string? Street { get; set; }
    public string? City { get; set; }
    public string? PostalCode { get; set; }
    public string? State { get; set; }
    public string? Country { get; set; }
    public string? RoutingAddress { get; set; }
    /// <summary>SHA-256 hashes of the API keys generated for it (the keys themselves are not kept).</summary>
    public List<string> ApiKeyHashes { get; } = new();
    /// <summary>Users created for it; no password is kept.</summary>
    public List<OrganizationUser> Users { get; } = new();
}

public record OrganizationUser(string UserId, string Username, string? Email, string? FirstName, string? LastName);

public record StatusChange(DocumentState State, DateTimeOffset At, string ByOib, string? Code, string? Note, decimal? Amount);

public record FiscalRecord(RecordKind Kind, bool Successful, DateTimeOffset Timestamp, string? ErrorCode, string? ErrorMessage, string RequestId, string ResponseId);

public class StoredDocument
{
    public string Id { get; init; } = "";
    public byte[] Xml { get; init; } = [];
    public string Type { get; init; } = "Invoice";
    public string? TypeCode { get; init; }
    public string? Number { get; init; }
    public DateTime IssueDate { get; init; }
    public string? Currency { get; init; }
    public decimal Amount { get; init; }
    public string SupplierOib { get; init; } = "";
    public string? SupplierName { get; init; }
    public string? SupplierBu { get; init; }
    public string BuyerOib { get; init; } = "";
    public string? BuyerName { get; init; }
    public string? BuyerBu { get; init; }
    public DateTimeOffset Created { get; init; }
    public DateTimeOffset Modified { get; set; }
    public DateTimeOffset? Delivered { get; set; }
    /// <summary>When the buyer noted that it imported the document (moj-eRačun notifyimport).</summary>
    public DateTimeOffset? Imported { get; set; }
    public DocumentState State { get; set; } = DocumentState.New;
    public decimal PaidAmount { get; set; }
    public List<StatusChange> History { get; } = new();
    public List<FiscalRecord> Records { get; } = new();

    public FiscalRecord? Latest(params RecordKind[] kinds) => Records.LastOrDefault(r => kinds.Contains(r.Kind));
}

public class DocumentStore
{
    private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
    private static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";

    private readonly object _lock = new();
    private readonly List<Organization> _organizations;
    /// <summary>
    /// Documents are kept only in this in-memory list, so all of them are lost when the process
    /// ends, unlike on the real services, which keep them.
    /// </summary>
    private readonly List<StoredDocument> _documents = new();
    private long _nextId = 100001;

    public DocumentStore(IEnumerable<Organization> organizations)
    {
        _organizations = organizations.ToList();
        foreach (var org in _organizations)
        {
            org.Oib = Oib(org.Oib);
            org.OrganizationId ??= NewId();
        }
    }

    public static DocumentStore Load(string path) =>
        new(JsonSerializer.Deserialize<List<Organization>>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip }) ?? new());

    /// <summary>OIB digits from "HR12345678901", "9934:12345678901" and the like.</summary>
    public static string Oib(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return "";
        var v = value.Contains(':') ? value[(value.LastIndexOf(':') + 1)..] : value;
        return new string(v.Where(char.IsDigit).ToArray());
    }

    public static string Hash(string value) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value)));

    public static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

    private string NewId() => Interlocked.Increment(ref _nextId).ToString(CultureInfo.InvariantCulture);

    #region Organisations

    public Organization? FindOrganization(string? oib)
    {
        var digits = Oib(oib);
        lock (_lock) return digits.Length == 0 ? null : _organizations.FirstOrDefault(o => o.Oib == digits);
    }

    public Organization? FindOrganizationById(string? organizationId)
    {
        lock (_lock) return _organizations.FirstOrDefault(o => o.OrganizationId == organizationId);
    }

    /// <summary>The organisation a token (from the settings file or generated) belongs to.</summary>
    public Organization? FindOrganizationByToken(string? token)
    {
        if (string.IsNullOrEmpty(token)) return null;
        var hash = Hash(token);
        lock (_lock) return _organizations.FirstOrDefault(o => o.ApiToken == token || o.ApiKeyHashes.Contains(hash));
    }

    public Organization Register(Organization organization)
    {
        organization.Oib = Oib(organization.Oib);
        if (organization.Oib.Length != 11) throw new StoreException(400, "OIB must have 11 digits");
        lock (_lock)
        {
            if (_organizations.Any(o => o.Oib == organization.Oib)) throw new StoreException(409, $"Organisation {organization.Oib} is already registered");
            organization.OrganizationId = NewId();
            _organizations.Add(organization);
            return organization;
        }
    }

    public OrganizationUser AddUser(Organization organization, string username, string? email, string? firstName, string? lastName)
    {
        lock (_lock)
        {
            if (_organizations.Any(o => o.Users.Any(u => u.Username == username))) throw new StoreException(409, $"User {username} already exists");
            var user = new OrganizationUser(NewId(), username, email, firstName, lastName);
            organization.Users.Add(user);
            return user;
        }
    }

    /// <summary>A new API key for the organisation; only its hash is kept.</summary>
    public string GenerateApiKey(Organization organization)
    {
        var key = NewSecret();
        lock (_lock) organization.ApiKeyHashes.Add(Hash(key));
        return key;
    }

    #endregion

    #region Documents

    /// <summary>Stores a UBL Invoice/CreditNote (bare or inside a StandardBusinessDocument) sent by the supplier it names.</summary>
    public StoredDocument Send(byte[] xml, string senderOib)
    {
        XElement root;
        try
        {
            using var stream = new MemoryStream(xml);
            root = XDocument.Load(stream).Root!;
        }
        catch (Exception ex)
        {
            throw new StoreException(400, "Document is not well-formed XML: " + ex.Message);
        }
        // Send checks only that the XML is well formed, that it has an Invoice or CreditNote with
        // a cbc:ID, and that both OIBs and a number are present. It does no UBL schema or
        // business-rule validation, so documents a real service would refuse are stored here.
        var ubl = root.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName is "Invoice" or "CreditNote" && e.Element(Cbc + "ID") != null)
            ?? throw new StoreException(400, "Document is not a UBL Invoice or CreditNote");

        var supplier = ubl.Element(Cac + "AccountingSupplierParty")?.Element(Cac + "Party");
        var buyer = ubl.Element(Cac + "AccountingCustomerParty")?.Element(Cac + "Party");
        var supplierOib = PartyOib(supplier);
        var buyerOib = PartyOib(buyer);
        if (supplierOib.Length == 0 || buyerOib.Length == 0) throw new StoreException(400, "Supplier and customer OIB are required (EndpointID schemeID 9934 or PartyTaxScheme/CompanyID)");
        if (supplierOib != Oib(senderOib)) throw new StoreException(403, $"Supplier {supplierOib} in the document is not the sender {Oib(senderOib)}");

        var number = ubl.Element(Cbc + "ID")?.Value.Trim();
        if (string.IsNullOrEmpty(number)) throw new StoreException(400, "Document number (cbc:ID) is required");
        DateTime.TryParse(ubl.Element(Cbc + "IssueDate")?.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var issueDate);
        if (TimeSpan.TryParse(ubl.Element(Cbc + "IssueTime")?.Value.Split('+', 'Z')[0], CultureInfo.InvariantCulture, out var issueTime))
            issueDate = issueDate.Date + issueTime;
        decimal.TryParse(ubl.Element(Cac + "LegalMonetaryTotal")?.Element(Cbc + "PayableAmount")?.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var amount);

        var now = DateTimeOffset.Now;
        var document = new StoredDocument
        {
            Id = NewId(),
            Xml = xml,
            Type = ubl.Name.LocalName,
            TypeCode = (ubl.Element(Cbc + "InvoiceTypeCode") ?? ubl.Element(Cbc + "CreditNoteTypeCode"))?.Value,
            Number = number,
            IssueDate = issueDate,
            Currency = ubl.Element(Cbc + "DocumentCurrencyCode")?.Value,
            Amount = amount,
            SupplierOib = supplierOib,
            SupplierName = PartyName(supplier),
            BuyerOib = buyerOib,
            BuyerName = PartyName(buyer),
            Created = now,
            Modified = now,
        };
        document.History.Add(new StatusChange(DocumentState.New, now, supplierOib, null, null, null));
        // Both fiscalisation records are made at once, and NewRecord marks every record successful
        // with no error. This stub therefore never reports a failed or pending fiscalisation, as a
        // real provider can.
        document.Records.Add(NewRecord(RecordKind.OutgoingFiscalization, now));
        document.Records.Add(NewRecord(RecordKind.IncomingFiscalization, now));
        lock (_lock) _documents.Add(document);
        return document;
    }

    public List<StoredDocument> Outbox(string oib, DateTimeOffset? from = null, DateTimeOffset? to = null) =>
        List(d => d.SupplierOib == Oib(oib), from, to);

    public List<StoredDocument> Inbox(string oib, DateTimeOffset? from = null, DateTimeOffset? to = null) =>
        List(d => d.BuyerOib == Oib(oib), from, to);

    private List<StoredDocument> List(Func<StoredDocument, bool> side, DateTimeOffset? from, DateTimeOffset? to)
    {
        lock (_lock)
            return _documents.Where(side).Where(d => (from == null || d.Created >= from) && (to == null || d.Created <= to)).ToList();
    }

    /// <summary>The documents with this supplier invoice number that the organisation sent or received, newest first.</summary>
    public List<StoredDocument> FindByNumber(string oib, string? number)
    {
        var digits = Oib(oib);
        lock (_lock)
            return _documents.Where(d => d.Number == number && (d.SupplierOib == digits || d.BuyerOib == digits)).OrderByDescending(d => d.Created).ToList();
    }

    /// <summary>A document the organisation sent or received; when the buyer fetches it, it counts as delivered.</summary>
    public StoredDocument Get(string? id, string oib, bool fetch = false)
    {
        var digits = Oib(oib);
        lock (_lock)
        {
            var document = _documents.FirstOrDefault(d => d.Id == id && (d.SupplierOib == digits || d.BuyerOib == digits))
                ?? throw new StoreException(404, $"Document {id} not found for {digits}");
            if (fetch && document.BuyerOib == digits && document.Delivered == null)
            {
                document.Delivered = document.Modified = DateTimeOffset.Now;
                if (document.State == DocumentState.New) document.State = DocumentState.Delivered;
            }
            return document;
        }
    }

    /// <summary>The buyer rejects the document: state Rejected, a rejection report record.</summary>
    public void Reject(StoredDocument document, string buyerOib, string? code, string? reason, DateTimeOffset at)
    {
        lock (_lock)
        {
            if (document.BuyerOib != Oib(buyerOib)) throw new StoreException(403, "Only the buyer may reject the document");
            if (document.State is DocumentState.Rejected or DocumentState.Paid) throw new StoreException(409, $"Document is already {document.State}");
            SetState(document, DocumentState.Rejected, buyerOib, code, reason, null, at);
            document.Records.Add(NewRecord(RecordKind.RejectionReport, at));
        }
    }

    /// <summary>The buyer confirms receipt (Delivered) or approves the document (Approved).</summary>
    public void ChangeStatus(StoredDocument document, string buyerOib, DocumentState state, string? note, DateTimeOffset at)
    {
        lock (_lock)
        {
            if (document.BuyerOib != Oib(buyerOib)) throw new StoreException(403, "Only the buyer may change the document's status");
            if (document.State is DocumentState.Rejected or DocumentState.Paid) throw new StoreException(409, $"Document is already {document.State}");
            if (state == DocumentState.Delivered) document.Delivered ??= at;
            SetState(document, state, buyerOib, null, note, null, at);
        }
    }

    /// <summary>The supplier reports a payment: 0 &lt; amount &lt;= what is still unpaid; Paid when all is paid, else PartiallyPaid.</summary>
    public void MarkPaid(StoredDocument document, string supplierOib, decimal amount, string? method, DateTimeOffset at)
    {
        lock (_lock)
        {
            if (document.SupplierOib != Oib(supplierOib)) throw new StoreException(403, "Only the supplier may report a payment");
            if (document.State is DocumentState.Rejected or DocumentState.Paid) throw new StoreException(409, $"Document is already {document.State}");
            if (amount <= 0 || document.PaidAmount + amount > document.Amount) throw new StoreException(400, $"Paid amount must be above 0 and at most {document.Amount - document.PaidAmount}");
            document.PaidAmount += amount;
            SetState(document, document.PaidAmount == document.Amount ? DocumentState.Paid : DocumentState.PartiallyPaid, supplierOib, method, null, amount, at);
            document.Records.Add(NewRecord(RecordKind.PaymentReport, at));
        }
    }

    /// <summary>The buyer sets the business status it reports (receiving confirmed, approved, paid as it sees it); a rejected document keeps its rejection.</summary>
    public void ChangeState(StoredDocument document, string buyerOib, DocumentState state, string? code, DateTimeOffset at)
    {
        lock (_lock)
        {
            if (document.BuyerOib != Oib(buyerOib)) throw new StoreException(403, "Only the buyer may change the document status");
            if (document.State == DocumentState.Rejected) throw new StoreException(409, "Document is already Rejected");
            SetState(document, state, buyerOib, code, null, null, at);
        }
    }

    /// <summary>The buyer notes that it imported the document into its own system.</summary>
    public void MarkImported(StoredDocument document, string buyerOib)
    {
        lock (_lock)
        {
            if (document.BuyerOib != Oib(buyerOib)) throw new StoreException(403, "Only the buyer may report the import");
            document.Imported ??= DateTimeOffset.Now;
        }
    }

    private static void SetState(StoredDocument document, DocumentState state, string byOib, string? code, string? note, decimal? amount, DateTimeOffset at)
    {
        document.State = state;
        document.Modified = DateTimeOffset.Now;
        document.History.Add(new StatusChange(state, at, Oib(byOib), code, note, amount));
    }

    private static FiscalRecord NewRecord(RecordKind kind, DateTimeOffset at) =>
        new(kind, true, at, null, null, Guid.NewGuid().ToString(), Guid.NewGuid().ToString());

    public static string PartyOib(XElement? party)
    {
        var endpoint = party?.Element(Cbc + "EndpointID");
        if (endpoint != null && (string?)endpoint.Attribute("schemeID") == "9934") return Oib(endpoint.Value);
        return Oib(party?.Elements(Cac + "PartyTaxScheme").Select(s => s.Element(Cbc + "CompanyID")?.Value).FirstOrDefault(v => v != null));
    }

    private static string? PartyName(XElement? party) =>
        party?.Element(Cac + "PartyLegalEntity")?.Element(Cbc + "RegistrationName")?.Value
        ?? party?.Element(Cac + "PartyName")?.Element(Cbc + "Name")?.Value;

    #endregion
}

/// <summary>A one-page PDF that shows a stored document's data (the visualisation providers return).</summary>
public static class DocumentPdf
{
    public static byte[] Render(StoredDocument d)
    {
        string[] lines =
        [
            $"{d.Type} {d.Number}",
            $"Izdavatelj: {d.SupplierName} (OIB {d.SupplierOib})",
            $"Kupac: {d.BuyerName} (OIB {d.BuyerOib})",
            $"Datum izdavanja: {d.IssueDate:yyyy-MM-dd HH:mm:ss}",
            $"Iznos za platiti: {d.Amount.ToString("0.00", CultureInfo.InvariantCulture)} {d.Currency}",
            $"Status: {d.State}",
        ];
        var text = new StringBuilder("BT /F1 12 Tf 50 790 Td 16 TL\n");
        foreach (var line in lines)
        {
            var ascii = new string(line.Normalize(NormalizationForm.FormD).Where(c => c < 128).ToArray());
            text.Append('(').Append(ascii.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
        }
        text.Append("ET");
        string[] objects =
        [
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
            $"<< /Length {text.Length} >>\nstream\n{text}\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
        ];
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }
}
