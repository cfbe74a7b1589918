// Stand-in for the Lorvodor eRačun REST service (…/api/rest/v1), not the real service: it answers the SDK's
// LorvodorEInvoiceProvider (Net4 and Net8) from the shared DocumentStore. The caller is the organisation whose
// API token comes in the Authorization header; the companyVatNumber it sends must be that organisation.
using System.Globalization;

namespace ProviderServer;

public static class LorvodorERacunEndpoints
{
    /// <summary>Every JSON body the SDK posts (camelCase); a call reads the members it needs. Passwords are not read.</summary>
    public class Body
    {
        public string? DocumentId { get; set; }
        public string? DocumentNumber { get; set; }
        public string? CompanyVatNumber { get; set; }
        public string? VatNumber { get; set; }
        public string? DateFrom { get; set; }
        public string? DateTo { get; set; }
        public string? IssueDate { get; set; }
        public string? SenderVatNumber { get; set; }
        public string? ReceiverVatNumber { get; set; }
        public string? RejectionDate { get; set; }
        public string? RejectionReasonCode { get; set; }
        public string? RejectionReason { get; set; }
        public string? PaidDate { get; set; }
        public string? PaidAmount { get; set; }
        public string? PaymentMethod { get; set; }
        public int? Year { get; set; }
        public int? Month { get; set; }
        public string? CompanyName { get; set; }
        public string? CompanyAddressStreet { get; set; }
        public string? CompanyAddressCity { get; set; }
        public string? CompanyAddressPostalCode { get; set; }
        public string? CompanyAddressState { get; set; }
        public string? CompanyAddressCountry { get; set; }
        public bool MpsRegister { get; set; }
        public string? RoutingAddress { get; set; }
        public string? OrganizationId { get; set; }
        public string? Username { get; set; }
        public string? Email { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
    }

    public static void MapLorvodorERacun(this WebApplication app, DocumentStore store)
    {
        var api = app.MapGroup("/api/rest/v1");

        api.MapPost("/documents/send", async (HttpRequest http) =>
        {
            using var body = new MemoryStream();
            await http.Body.CopyToAsync(body);
            return Answer(() =>
            {
                var caller = Company(store, http, http.Headers["companyVatNumber"]);
                return Results.Json(new { documentId = store.Send(body.ToArray(), caller.Oib).Id });
            });
        });

        api.MapPost("/documents/inbox/status", (HttpRequest http, Body b, int? pageNumber, int? pageSize) => Answer(() =>
        {
            var caller = Company(store, http, b.CompanyVatNumber);
            return Page(store.Inbox(caller.Oib, Date(b.DateFrom), Date(b.DateTo)), pageNumber, pageSize, InboxItem);
        }));

        api.MapPost("/documents/outbox/status", (HttpRequest http, Body b, int? pageNumber, int? pageSize) => Answer(() =>
        {
            var caller = Company(store, http, b.CompanyVatNumber);
            return Page(store.Outbox(caller.Oib, Date(b.DateFrom), Date(b.DateTo)), pageNumber, pageSize, OutboxItem);
        }));

        api.MapPost("/documents/get", (HttpRequest http, Body b) => Answer(() =>
            Results.Bytes(store.Get(b.DocumentId, Company(store, http, b.CompanyVatNumber).Oib, fetch: true).Xml, "application/octet-stream")));

        api.MapPost("/documents/getPdf", (HttpRequest http, Body b) => Answer(() =>
            Results.Bytes(DocumentPdf.Render(store.Get(b.DocumentId, Company(store, http, b.CompanyVatNumber).Oib)), "application/pdf")));

        // Net4 posts the rejection to /documents/reject, Net8 to /documents/inbox/reject.
        foreach (var path in new[] { "/documents/reject", "/documents/inbox/reject" })
        {
            api.MapPost(path, (HttpRequest http, Body b) => Answer(() =>
            {
                var caller = Caller(store, http);
                var document = store.Get(b.DocumentId, caller.Oib);
                if (DocumentStore.Oib(b.ReceiverVatNumber) != caller.Oib) throw new StoreException(403, "receiverVatNumber is not the caller");
                var issueDate = Date(b.IssueDate) ?? throw new StoreException(400, "issueDate is required");
                if (issueDate.DateTime.Date != document.IssueDate.Date) throw new StoreException(400, $"issueDate {b.IssueDate} is not the document's issue date {document.IssueDate:yyyy-MM-dd}");
                store.Reject(document, caller.Oib, b.RejectionReasonCode, b.RejectionReason, Date(b.RejectionDate) ?? DateTimeOffset.Now);
                return Results.Json(new { statusCode = 200, resultMessage = $"Document {document.Id} rejected" });
            }));
        }

        api.MapPost("/documents/paid", (HttpRequest http, Body b) => Answer(() =>
        {
            var caller = Caller(store, http);
            var document = store.Get(b.DocumentId, caller.Oib);
            if (DocumentStore.Oib(b.SenderVatNumber) != caller.Oib) throw new StoreException(403, "senderVatNumber is not the caller");
            if (!decimal.TryParse(b.PaidAmount, NumberStyles.Number, CultureInfo.InvariantCulture, out var amount)) throw new StoreException(400, "paidAmount is not a number");
            store.MarkPaid(document, caller.Oib, amount, b.PaymentMethod, Date(b.PaidDate) ?? DateTimeOffset.Now);
            return Results.Json(new { statusCode = 200, resultMessage = $"Document {document.Id} {document.State}" });
        }));

        api.MapPost("/documents/getStatus", (HttpRequest http, Body b) => Answer(() =>
        {
            var caller = Company(store, http, b.CompanyVatNumber);
            var d = store.Get(b.DocumentId, caller.Oib);
            var outgoing = d.SupplierOib == caller.Oib;
            var fiscalization = d.Latest(outgoing ? RecordKind.OutgoingFiscalization : RecordKind.IncomingFiscalization);
            var report = outgoing ? d.Latest(RecordKind.PaymentReport, RecordKind.NotDeliveredReport, RecordKind.RejectionReport) : d.Latest(RecordKind.RejectionReport);
            return Results.Json(new
            {
                documentId = d.Id,
                documentSenderName = d.SupplierName,
                documentReceiverName = d.BuyerName,
                documentSenderVatNumber = "HR" + d.SupplierOib,
                documentReceiverVatNumber = "HR" + d.BuyerOib,
                documentNumber = d.Number,
                internalStatus = outgoing ? "OK" : InboxStatus(d),
                externalStatus = ExternalStatus(outgoing ? d.Latest(RecordKind.OutgoingFiscalization, RecordKind.PaymentReport, RecordKind.NotDeliveredReport, RecordKind.RejectionReport) : d.Latest(RecordKind.IncomingFiscalization, RecordKind.RejectionReport)),
                fiscalizationDetails = fiscalization == null ? null : new
                {
                    successful = fiscalization.Successful, errorMessage = fiscalization.ErrorMessage, errorCode = fiscalization.ErrorCode, shouldRetry = false,
                    timestamp = fiscalization.Timestamp, fiscalizationRequestId = fiscalization.RequestId, fiscalizationResponseId = fiscalization.ResponseId,
                    fiscalizationType = TypeName(fiscalization.Kind),
                },
                reportingDetails = report == null ? null : new
                {
                    successful = report.Successful, errorMessage = report.ErrorMessage, errorCode = report.ErrorCode, shouldRetry = false,
                    timestamp = report.Timestamp, reportingRequestId = report.RequestId, reportingResponseId = report.ResponseId,
                    fiscalizationType = TypeName(report.Kind),
                },
            });
        }));

        api.MapPost("/documents/getByNumber", (HttpRequest http, Body b, int? pageNumber, int? pageSize) => Answer(() =>
        {
            var caller = Company(store, http, b.CompanyVatNumber);
            return Page(store.FindByNumber(caller.Oib, b.DocumentNumber), pageNumber, pageSize,
                d => new { documentId = d.Id, documentNumber = d.Number, created = d.Created });
        }));

        api.MapPost("/organizations/register", (HttpRequest http, Body b) => Answer(() =>
        {
            Caller(store, http);
            var org = store.Register(new Organization
            {
                Oib = b.CompanyVatNumber ?? "", Name = b.CompanyName, Street = b.CompanyAddressStreet, City = b.CompanyAddressCity,
                PostalCode = b.CompanyAddressPostalCode, State = b.CompanyAddressState, Country = b.CompanyAddressCountry,
                AmsRegistered = b.MpsRegister, RoutingAddress = b.RoutingAddress,
            });
            return Results.Json(new { organizationId = org.OrganizationId, statusCode = "200", statusMessage = $"Organisation {org.Oib} registered" });
        }));

        api.MapPost("/organizations/findByVatNumber", (HttpRequest http, Body b) => Answer(() =>
        {
            Caller(store, http);
            var org = store.FindOrganization(b.VatNumber);
            if (org == null) return Results.Text("");
            return Results.Json(new
            {
                fullName = org.Name, vatNumber = "HR" + org.Oib, organizationId = org.OrganizationId, localBusinessId = org.Oib,
                dunsNumber = (string?)null, gln = (string?)null, peppolId = "9934:" + org.Oib, addressContact = (string?)null,
                addressCity = org.City, addressPostalCode = org.PostalCode, addressState = org.State,
                addressExtraLine1 = org.Street, addressExtraLine2 = org.Country, addressExtraLine3 = (string?)null, webAddress = (string?)null,
            });
        }));

        api.MapPost("/organizations/amsCheck", (HttpRequest http, Body b) => Answer(() =>
        {
            Caller(store, http);
            return Results.Json(new { isAmsRegistered = store.FindOrganization(b.VatNumber)?.AmsRegistered == true });
        }));

        api.MapPost("/users/new", (HttpRequest http, Body b) => Answer(() =>
        {
            Caller(store, http);
            var org = store.FindOrganizationById(b.OrganizationId) ?? throw new StoreException(404, $"Organisation {b.OrganizationId} not found");
            if (b.VatNumber != null && DocumentStore.Oib(b.VatNumber) != org.Oib) throw new StoreException(400, "vatNumber is not the organisation's");
            if (string.IsNullOrEmpty(b.Username)) throw new StoreException(400, "username is required");
            return Results.Json(new { userId = store.AddUser(org, b.Username, b.Email, b.FirstName, b.LastName).UserId });
        }));

        api.MapPost("/apikeys/generateExtended", (HttpRequest http, Body b) => Answer(() =>
        {
            Caller(store, http);
            var org = store.FindOrganization(b.VatNumber) ?? throw new StoreException(404, $"Organisation {b.VatNumber} not found");
            return Results.Json(new { apiKey = store.GenerateApiKey(org) });
        }));

        api.MapPost("/billing/monthly-usage", (HttpRequest http, Body b) => Answer(() =>
        {
            Caller(store, http);
            var org = store.FindOrganization(b.VatNumber) ?? throw new StoreException(404, $"Organisation {b.VatNumber} not found");
            if (b.Year == null || b.Month is not (>= 1 and <= 12)) throw new StoreException(400, "year and month (1-12) are required");
            bool InMonth(StoredDocument d) => d.Created.Year == b.Year && d.Created.Month == b.Month;
            var sent = store.Outbox(org.Oib).Count(InMonth);
            var received = store.Inbox(org.Oib).Count(InMonth);
            return Results.Json(new
            {
                items = new[]
                {
                    new { metricName = "documents/total", metricUsage = (sent + received).ToString(CultureInfo.InvariantCulture) },
                    new { metricName = "documents/out", metricUsage = sent.ToString(CultureInfo.InvariantCulture) },
                    new { metricName = "documents/in", metricUsage = received.ToString(CultureInfo.InvariantCulture) },
                },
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
            return Results.Json(new { statusCode = ex.Status, resultMessage = ex.Message }, statusCode: ex.Status);
        }
    }

    private static Organization Caller(DocumentStore store, HttpRequest http) =>
        store.FindOrganizationByToken(http.Headers.Authorization.ToString()) ?? throw new StoreException(401, "Unknown API token");

    /// <summary>The caller, which must be the company the request names.</summary>
    private static Organization Company(DocumentStore store, HttpRequest http, string? companyVatNumber)
    {
        var caller = Caller(store, http);
        if (DocumentStore.Oib(companyVatNumber) != caller.Oib) throw new StoreException(403, $"companyVatNumber {companyVatNumber} does not belong to the API token");
        return caller;
    }

    private static DateTimeOffset? Date(string? value) =>
        DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var date) ? date : null;

    private static IResult Page<T>(List<StoredDocument> documents, int? pageNumber, int? pageSize, Func<StoredDocument, T> item)
    {
        var size = Math.Max(pageSize ?? 100, 1);
        var page = Math.Max(pageNumber ?? 1, 1);
        return Results.Json(new
        {
            pageNumber = page,
            pageSize = size,
            totalItems = documents.Count,
            totalPages = (documents.Count + size - 1) / size,
            items = documents.Skip((page - 1) * size).Take(size).Select(item).ToList(),
        });
    }

    private static string InboxStatus(StoredDocument d) => d.State switch
    {
        DocumentState.New => "NEW",
        DocumentState.Rejected => "FAILED",
        _ => "OK",
    };

    private static string TypeName(RecordKind kind) => kind switch
    {
        RecordKind.PaymentReport => "FISCALIZATION_PAYMENT_REPORT",
        RecordKind.NotDeliveredReport => "FISCALIZATION_NOT_DELIVERED_REPORT",
        RecordKind.RejectionReport => "FISCALIZATION_REJECTION_REPORT",
        _ => "FISCALIZATION",
    };

    private static string? ExternalStatus(FiscalRecord? record) =>
        record == null ? null : $"{TypeName(record.Kind)}:{(record.Successful ? "OK" : "ERROR")}";

    private static string Iso(DateTime value) => value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

    private static object InboxItem(StoredDocument d)
    {
        var record = d.Latest(RecordKind.IncomingFiscalization, RecordKind.RejectionReport);
        return new
        {
            documentId = d.Id, documentSenderName = d.SupplierName, documentNumber = d.Number, internalStatus = InboxStatus(d),
            supplierVatNumber = "HR" + d.SupplierOib, supplierGln = (string?)null, customerGln = (string?)null, customerName = d.BuyerName,
            supplierBusinessUnit = d.SupplierBu, customerBusinessUnit = d.BuyerBu,
            amount = d.Amount.ToString(CultureInfo.InvariantCulture), currency = d.Currency,
            created = d.Created, modified = d.Modified, issuedDateTime = Iso(d.IssueDate),
            externalStatus = record == null ? null : new
            {
                responseId = record.ResponseId, requestId = record.RequestId, responseDateTime = record.Timestamp, successful = record.Successful,
                errorCode = record.ErrorCode, errorMessage = record.ErrorMessage, invalidRecordNumber = (int?)null, retryRecommended = false,
            },
        };
    }

    private static object OutboxItem(StoredDocument d) => new
    {
        documentId = d.Id, supplierName = d.SupplierName, documentReceiverName = d.BuyerName, documentNumber = d.Number,
        internalStatus = "OK",
        externalStatus = ExternalStatus(d.Latest(RecordKind.OutgoingFiscalization, RecordKind.PaymentReport, RecordKind.NotDeliveredReport, RecordKind.RejectionReport)),
        supplierVatNumber = "HR" + d.SupplierOib, customerVatNumber = "HR" + d.BuyerOib, supplierGln = (string?)null, customerGln = (string?)null,
        supplierBusinessUnit = d.SupplierBu, customerBusinessUnit = d.BuyerBu,
        amount = d.Amount.ToString(CultureInfo.InvariantCulture), currency = d.Currency,
        created = d.Created, issuedDateTime = Iso(d.IssueDate), modified = d.Modified, documentEdiType = d.Type.ToUpperInvariant(),
    };
}
