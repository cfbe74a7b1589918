// Stand-in for the ePoslovanje REST service (/api/v2/...), not the real service: it answers the SDK's
// EPoslovanjeEInvoiceProvider (Net4 and Net8) from the shared DocumentStore. The caller is the organisation whose
// API token comes, without a scheme, in the Authorization header. Errors are {"error":"…","details":"…"} with a 4xx status.
using System.Globalization;

namespace ProviderServer;

public static class EPoslovanjeEndpoints
{
    public class SendBody
    {
        public string? Document { get; set; }
        public string? SoftwareId { get; set; }
        public bool SendAsEmail { get; set; }
    }

    public class RejectBody
    {
        public string? RejectionReason { get; set; }
        public int RejectionType { get; set; }
        public string? RejectionDate { get; set; }
    }

    public class PaidBody
    {
        public decimal PaidAmount { get; set; }
        public string? PaymentDate { get; set; }
        public int PaymentType { get; set; }
    }

    public class AmsBody
    {
        public string? Schema { get; set; }
        public string? Identifier { get; set; }
    }

    // rejectionType 1..3 and paymentType 1..3 as the SDK sends them, back to the codes the store keeps.
    private static readonly string[] RejectionCodes = ["N", "U", "O"];
    private static readonly string[] PaymentCodes = ["T", "O", "Z"];

    public static void MapEPoslovanje(this WebApplication app, DocumentStore store)
    {
        var api = app.MapGroup("/api/v2");

        api.MapGet("/ping", (HttpRequest http) => Answer(() =>
        {
            var caller = Caller(store, http);
            return Results.Json(new { status = "ok", message = $"ePoslovanje stand-in, organisation {caller.Oib}", time = DateTimeOffset.Now });
        }));

        api.MapPost("/document/send", (HttpRequest http, SendBody b) => Answer(() =>
        {
            var caller = Caller(store, http);
            if (string.IsNullOrWhiteSpace(b.SoftwareId)) throw new StoreException(400, "softwareId is required");
            if (string.IsNullOrWhiteSpace(b.Document)) throw new StoreException(400, "document is required");
            var d = store.Send(System.Text.Encoding.UTF8.GetBytes(b.Document), caller.Oib);
            return Results.Json(new { id = d.Id, insertedOn = Iso(d.Created), message = $"Document {d.Number} sent to {d.BuyerOib}" });
        }));

        api.MapGet("/document/incoming", (HttpRequest http) => Answer(() =>
        {
            var caller = Caller(store, http);
            return Results.Json(Filter(store.Inbox(caller.Oib), http.Query).Select(d => Item(d, caller.Oib)).ToList());
        }));

        api.MapGet("/document/outgoing", (HttpRequest http) => Answer(() =>
        {
            var caller = Caller(store, http);
            return Results.Json(Filter(store.Outbox(caller.Oib), http.Query).Select(d => Item(d, caller.Oib)).ToList());
        }));

        api.MapGet("/document/get/{id}", (HttpRequest http, string id) => Answer(() =>
        {
            var d = store.Get(id, Caller(store, http).Oib, fetch: true);
            return Results.Json(new { document = System.Text.Encoding.UTF8.GetString(d.Xml) });
        }));

        api.MapGet("/document/visualization/{id}", (HttpRequest http, string id) => Answer(() =>
            Results.Json(new { pdf = Convert.ToBase64String(DocumentPdf.Render(store.Get(id, Caller(store, http).Oib))) })));

        api.MapGet("/document/status/{id}", (HttpRequest http, string id) => Answer(() =>
        {
            var caller = Caller(store, http);
            return Results.Json(Item(store.Get(id, caller.Oib), caller.Oib));
        }));

        api.MapPost("/ereporting/rejected/{id}", (HttpRequest http, string id, RejectBody b) => Answer(() =>
        {
            var caller = Caller(store, http);
            var document = store.Get(id, caller.Oib);
            if (b.RejectionType is < 1 or > 3) throw new StoreException(400, $"rejectionType {b.RejectionType} is not 1, 2 or 3");
            store.Reject(document, caller.Oib, RejectionCodes[b.RejectionType - 1], b.RejectionReason, Date(b.RejectionDate) ?? DateTimeOffset.Now);
            return Results.NoContent();
        }));

        api.MapPost("/ereporting/paid/{id}", (HttpRequest http, string id, PaidBody b) => Answer(() =>
        {
            var caller = Caller(store, http);
            var document = store.Get(id, caller.Oib);
            if (b.PaymentType is < 1 or > 3) throw new StoreException(400, $"paymentType {b.PaymentType} is not 1, 2 or 3");
            store.MarkPaid(document, caller.Oib, b.PaidAmount, PaymentCodes[b.PaymentType - 1], Date(b.PaymentDate) ?? DateTimeOffset.Now);
            return Results.NoContent();
        }));

        api.MapPost("/ams/check", (HttpRequest http, AmsBody b) => Answer(() =>
        {
            Caller(store, http);
            // The participant is scheme 9934 plus an OIB; the SDK sends the OIB under "schema" and 9934 under "identifier",
            // so the OIB is taken from whichever of the two is not the scheme.
            var oib = b.Identifier == "9934" ? b.Schema : b.Identifier;
            if (DocumentStore.Oib(oib).Length != 11) throw new StoreException(400, $"Participant {b.Schema}/{b.Identifier} is not an OIB with scheme 9934");
            var registered = store.FindOrganization(oib)?.AmsRegistered == true;
            return Results.Json(new
            {
                schema = b.Schema, identifier = b.Identifier, publishedOnAms = registered ? "true" : "false",
                mpsEndpoint = registered ? "9934:" + DocumentStore.Oib(oib) : null,
            });
        }));
    }

    private static IResult Answer(Func<IResult> call)
    {
        try
        {
            return call();
        }
        catch (StoreException ex)
        {
            return Results.Json(new { error = ex.Status switch { 401 => "Unauthorized", 403 => "Forbidden", 404 => "NotFound", 409 => "Conflict", _ => "BadRequest" }, details = ex.Message }, statusCode: ex.Status);
        }
    }

    private static Organization Caller(DocumentStore store, HttpRequest http) =>
        store.FindOrganizationByToken(http.Headers.Authorization.ToString()) ?? throw new StoreException(401, "Unknown API token");

    private static DateTimeOffset? Date(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        return DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var date) ? date : throw new StoreException(400, $"'{value}' is not an ISO 8601 date");
    }

    /// <summary>The list filters: inserted/modified/issued ranges, status, offset and limit.</summary>
    private static IEnumerable<StoredDocument> Filter(List<StoredDocument> documents, IQueryCollection q)
    {
        DateTimeOffset? D(string key) => Date(q[key].ToString());
        var (insertedFrom, insertedTo, modifiedFrom, modifiedTo, issuedFrom, issuedTo) =
            (D("insertedFrom"), D("insertedTo"), D("modifiedFrom"), D("modifiedTo"), D("issuedFrom"), D("issuedTo"));
        var status = q["status"].ToString();
        int.TryParse(q["offset"], out var offset);
        var limit = int.TryParse(q["limit"], out var l) && l > 0 ? l : 100;
        return documents
            .Where(d => (insertedFrom == null || d.Created >= insertedFrom) && (insertedTo == null || d.Created <= insertedTo))
            .Where(d => (modifiedFrom == null || d.Modified >= modifiedFrom) && (modifiedTo == null || d.Modified <= modifiedTo))
            .Where(d => (issuedFrom == null || new DateTimeOffset(d.IssueDate) >= issuedFrom) && (issuedTo == null || new DateTimeOffset(d.IssueDate) <= issuedTo))
            .Where(d => status.Length == 0 || Status(d.State) == status)
            .OrderBy(d => d.Created)
            .Skip(Math.Max(offset, 0))
            .Take(limit);
    }

    private static string Iso(DateTimeOffset value) => value.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture);

    private static string Status(DocumentState state) => state switch
    {
        DocumentState.New => "3",
        DocumentState.Delivered => "4",
        DocumentState.Approved => "5",
        DocumentState.Rejected => "6",
        DocumentState.Paid => "7",
        _ => "8",
    };

    /// <summary>eReporting request type as the caller's side sees it: outgoing 1 fiscalisation, 3 not-delivered, 4 payment; incoming 2 fiscalisation, 4 rejection.</summary>
    private static int? ReportType(RecordKind kind, bool outgoing) => (kind, outgoing) switch
    {
        (RecordKind.OutgoingFiscalization, true) => 1,
        (RecordKind.NotDeliveredReport, true) => 3,
        (RecordKind.PaymentReport, true) => 4,
        (RecordKind.IncomingFiscalization, false) => 2,
        (RecordKind.RejectionReport, false) => 4,
        _ => null,
    };

    /// <summary>A list item / document status as the organisation sees it (its side decides which eReporting requests it gets).</summary>
    private static object Item(StoredDocument d, string callerOib)
    {
        var outgoing = d.SupplierOib == callerOib;
        return new
        {
            id = d.Id, insertedOn = Iso(d.Created), modifiedOn = Iso(d.Modified), documentId = d.Number,
            documentType = d.Type == "CreditNote" || d.TypeCode == "381" ? "CreditNote" : "Invoice",
            issuedOn = d.IssueDate.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture), amount = d.Amount, currency = d.Currency,
            supplierPartyName = d.SupplierName, supplierPartyVATId = "HR" + d.SupplierOib, supplierPartyBusinessUnit = d.SupplierBu, supplierPartyGLN = (string?)null,
            customerPartyName = d.BuyerName, customerPartyVATId = "HR" + d.BuyerOib, customerPartyBusinessUnit = d.BuyerBu, customerPartyGLN = (string?)null,
            status = Status(d.State),
            statusHistory = d.History.Select(h => new
            {
                createdOn = Iso(h.At), status = Status(h.State), statusText = h.State.ToString(), note = h.Note, partialAmount = h.Amount ?? 0m,
            }).ToList(),
            eReportingRequests = d.Records.Where(r => ReportType(r.Kind, outgoing) != null).Select(r =>
            {
                var change = d.History.LastOrDefault(h => h.At == r.Timestamp && h.State != DocumentState.New);
                var paid = r.Kind == RecordKind.PaymentReport ? change : null;
                var rejected = r.Kind == RecordKind.RejectionReport ? change : null;
                // Every record the store makes is successful with no error, so errorCode and
                // errorDescription are always null in this stub. The real service can report
                // failed eReporting requests with an error.
                return new
                {
                    createdOn = Iso(r.Timestamp), description = r.Kind.ToString(), type = ReportType(r.Kind, outgoing), completedOn = Iso(r.Timestamp),
                    errorCode = r.ErrorCode, errorDescription = r.ErrorMessage,
                    paidAmount = paid?.Amount, paymentDate = paid == null ? null : Iso(paid.At), paymentType = paid == null ? (int?)null : Array.IndexOf(PaymentCodes, paid.Code) + 1,
                    referenceId = r.ResponseId,
                    rejectionDate = rejected == null ? null : Iso(rejected.At), rejectionReason = rejected?.Note,
                    rejectionType = rejected == null ? (int?)null : Array.IndexOf(RejectionCodes, rejected.Code) + 1,
                    success = r.Successful,
                };
            }).ToList(),
        };
    }
}
