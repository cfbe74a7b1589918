// Stand-in for the moj-eRačun service (/apis/v2/…, /api/fiscalization/…, /api/mps/check), not the real service: it answers
// the SDK's MerEInvoiceProvider (Net4 and Net8) from the shared DocumentStore. Every JSON body carries Username, Password,
// SoftwareId, CompanyId and CompanyBu: the caller is the organisation CompanyId names, and its username and password must be
// those in organizations.json (nothing the caller sends is kept). The codes of the fiscal-status answer (ChannelType,
// MessageType, Status) are the numbers of the SDK's Providers.MojEracun.Messaging.Enums.
using System.Globalization;
using System.Text.Json.Nodes;

namespace ProviderServer;

public static class MojERacunEndpoints
{
    private const int ChannelOutgoing = 1, ChannelIncoming = 2;
    private const int MessageFiscalization = 1, MessagePaymentNotification = 2, MessageDeliveryConfirmation = 3, MessageRejectionDocument = 4, MessageStatus = 5;
    private const int StatusOk = 1, StatusError = 2;

    public static void MapMojERacun(this WebApplication app, DocumentStore store)
    {
        app.MapPost("/apis/v2/send", (HttpRequest http) => Answer(http, store, (caller, b) =>
        {
            var file = Text(b, "File") ?? throw new StoreException(400, "File is required");
            var d = store.Send(System.Text.Encoding.UTF8.GetBytes(file), caller.Oib);
            return Results.Json(new
            {
                ElectronicId = int.Parse(d.Id, CultureInfo.InvariantCulture), DocumentNr = d.Number, DocumentTypeId = TypeId(d), DocumentTypeName = d.Type,
                StatusId = "30", StatusName = "Sent", RecipientBusinessNumber = d.BuyerOib, RecipientBusinessUnit = d.BuyerBu, RecipientBusinessName = d.BuyerName,
                Created = Iso(d.Created), Sent = Iso(d.Created), Modified = Iso(d.Modified), Delivered = (string?)null,
            }, Json);
        }));

        app.MapPost("/apis/v2/queryDocumentProcessStatusInbox", (HttpRequest http) => Answer(http, store, (caller, b) =>
            Results.Json(Query(store.Inbox(caller.Oib, Date(Text(b, "From")), Date(Text(b, "To"))), b).Select(d => Item(d, d.SupplierOib, d.SupplierBu, d.SupplierName, "Sender")), Json)));

        app.MapPost("/apis/v2/queryDocumentProcessStatusOutbox", (HttpRequest http) => Answer(http, store, (caller, b) =>
            Results.Json(Query(store.Outbox(caller.Oib, Date(Text(b, "From")), Date(Text(b, "To"))), b).Select(d => Item(d, d.BuyerOib, d.BuyerBu, d.BuyerName, "Receiver")), Json)));

        app.MapPost("/apis/v2/receive", (HttpRequest http) => Answer(http, store, (caller, b) =>
            Results.Bytes(store.Get(Text(b, "ElectronicId"), caller.Oib, fetch: true).Xml, "application/xml")));

        app.MapPost("/apis/v2/UpdateDokumentProcessStatus", (HttpRequest http) => Answer(http, store, (caller, b) =>
        {
            var d = store.Get(Text(b, "ElectronicId"), caller.Oib);
            var statusId = Text(b, "StatusId");
            var now = DateTimeOffset.Now;
            if (statusId == "1") store.Reject(d, caller.Oib, Text(b, "RejectReason"), null, now);
            else store.ChangeState(d, caller.Oib, statusId switch
            {
                "99" => DocumentState.New,
                "4" => DocumentState.Delivered,
                "0" => DocumentState.Approved,
                "2" => DocumentState.Paid,
                "3" => DocumentState.PartiallyPaid,
                _ => throw new StoreException(400, $"StatusId {statusId} is not a document process status"),
            }, Text(b, "RejectReason"), now);
            return Results.Json(new { ElectronicId = d.Id, DokumentProcessStatus = int.Parse(statusId!, CultureInfo.InvariantCulture), UpdateDate = Iso(now) }, Json);
        }));

        // The fiscalization calls answer a refused request in the body (IsSuccess false, Message, TraceId), as the SDK reads them.
        app.MapPost("/api/fiscalization/reject", (HttpRequest http) => Answer(http, store, (caller, b) =>
        {
            var d = store.Get(Text(b, "ElectronicID"), caller.Oib);
            store.Reject(d, caller.Oib, Text(b, "RejectionReasonType"), Text(b, "RejectionReasonDescription"), Date(Text(b, "RejectionDate")) ?? DateTimeOffset.Now);
            return Fiscalized(d.Latest(RecordKind.RejectionReport)!);
        }, errorsInBody: true));

        app.MapPost("/api/fiscalization/markPaid", (HttpRequest http) => Answer(http, store, (caller, b) =>
        {
            var d = store.Get(Text(b, "ElectronicID"), caller.Oib);
            if (!decimal.TryParse(Text(b, "PaymentAmount"), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount)) throw new StoreException(400, "PaymentAmount is not a number");
            store.MarkPaid(d, caller.Oib, amount, Text(b, "PaymentMethod"), Date(Text(b, "PaymentDate")) ?? DateTimeOffset.Now);
            return Fiscalized(d.Latest(RecordKind.PaymentReport)!);
        }, errorsInBody: true));

        app.MapPost("/apis/v2/notifyimport/{id}", (HttpRequest http, string id) => Answer(http, store, (caller, b) =>
        {
            store.MarkImported(store.Get(id, caller.Oib), caller.Oib);
            return Results.Json(new { Status = "ok" }, Json);
        }));

        app.MapPost("/api/mps/check", (HttpRequest http) => Answer(http, store, (caller, b) =>
        {
            if (Text(b, "IdentifierType") != "0") throw new StoreException(400, "Only IdentifierType 0 (OIB) is supported");
            var org = store.FindOrganization(Text(b, "IdentifierValue"));
            // registered in AMS: the identifier's entry; otherwise JSON null
            return org?.AmsRegistered == true
                ? Results.Json(new { IdentifierType = "0", IdentifierValue = org.Oib, Name = org.Name, Endpoint = "9934:" + org.Oib }, Json)
                : Results.Text("null", "application/json");
        }));

        app.MapPost("/api/fiscalization/statusOutbox", (HttpRequest http) => Answer(http, store, (caller, b) => FiscalStatus(store, caller, b, outgoing: true)));
        app.MapPost("/api/fiscalization/statusInbox", (HttpRequest http) => Answer(http, store, (caller, b) => FiscalStatus(store, caller, b, outgoing: false)));
    }

    private static readonly System.Text.Json.JsonSerializerOptions Json = new() { PropertyNamingPolicy = null };

    /// <summary>Reads the JSON body, checks the credentials it carries and runs the call; refusals become 4xx {Message, TraceId}.</summary>
    private static async Task<IResult> Answer(HttpRequest http, DocumentStore store, Func<Organization, JsonObject, IResult> call, bool errorsInBody = false)
    {
        try
        {
            JsonObject body;
            try
            {
                body = JsonNode.Parse(await new StreamReader(http.Body).ReadToEndAsync(), new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject
                    ?? throw new StoreException(400, "Request body must be a JSON object");
            }
            catch (System.Text.Json.JsonException ex)
            {
                throw new StoreException(400, "Request body is not JSON: " + ex.Message);
            }
            var org = store.FindOrganization(Text(body, "CompanyId"));
            if (org == null || org.Username == null || org.Username != Text(body, "Username") || org.Password != Text(body, "Password"))
                throw new StoreException(401, "Invalid username, password or CompanyId");
            if (string.IsNullOrEmpty(Text(body, "SoftwareId"))) throw new StoreException(400, "SoftwareId is required");
            return call(org, body);
        }
        catch (StoreException ex)
        {
            var traceId = Guid.NewGuid().ToString();
            return errorsInBody && ex.Status != 401
                ? Results.Json(new { IsSuccess = false, FiscalizationTimestamp = (string?)null, EncodedXml = (string?)null, TraceId = traceId, Message = ex.Message }, Json)
                : Results.Json(new { Message = ex.Message, TraceId = traceId }, Json, statusCode: ex.Status);
        }
    }

    /// <summary>A member of the body as text (strings as they are, numbers and booleans as written), null when missing or null.</summary>
    private static string? Text(JsonObject body, string name) =>
        body[name] is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null;

    private static DateTimeOffset? Date(string? value) =>
        DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var date) ? date : null;

    private static string Iso(DateTimeOffset value) => value.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture);

    private static string TypeId(StoredDocument d) => d.Type == "CreditNote" ? "381" : d.TypeCode ?? "380";

    /// <summary>The list filtered by InvoiceNumber (the supplier's document number) and InvoiceYear (its issue year) when they are sent.</summary>
    private static IEnumerable<StoredDocument> Query(List<StoredDocument> documents, JsonObject b)
    {
        var number = Text(b, "InvoiceNumber");
        var year = Text(b, "InvoiceYear");
        var electronicId = Text(b, "ElectronicId");
        return documents.Where(d => (number == null || d.Number == number)
            && (year == null || d.IssueDate.Year.ToString(CultureInfo.InvariantCulture) == year)
            && (electronicId == null || d.Id == electronicId));
    }

    /// <summary>DocumentProcessStatusId: 99 new, 4 receiving confirmed, 0 approved, 1 rejected, 2 paid, 3 partially paid.</summary>
    private static string ProcessStatus(StoredDocument d) => d.State switch
    {
        DocumentState.Delivered => "4",
        DocumentState.Approved => "0",
        DocumentState.Rejected => "1",
        DocumentState.Paid => "2",
        DocumentState.PartiallyPaid => "3",
        _ => "99",
    };

    private static readonly Dictionary<string, string> ProcessStatusNames = new()
    {
        ["99"] = "Zaprimljen", ["4"] = "Potvrda zaprimanja", ["0"] = "Prihvaćen", ["1"] = "Odbijen", ["2"] = "Plaćen", ["3"] = "Djelomično plaćen",
    };

    /// <summary>An inbox (party = the sender) or outbox (party = the receiver) item; Imported says whether the buyer noted the import.</summary>
    private static Dictionary<string, object?> Item(StoredDocument d, string partyOib, string? partyBu, string? partyName, string party)
    {
        var processStatus = ProcessStatus(d);
        var rejection = d.History.LastOrDefault(h => h.State == DocumentState.Rejected);
        return new Dictionary<string, object?>
        {
            ["ElectronicId"] = int.Parse(d.Id, CultureInfo.InvariantCulture), ["DocumentNr"] = d.Number, ["DocumentTypeId"] = TypeId(d), ["DocumentTypeName"] = d.Type,
            ["StatusId"] = d.Delivered == null ? "30" : "40", ["StatusName"] = d.Delivered == null ? "Sent" : "Delivered",
            ["IssueDate"] = d.IssueDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture),
            [party + "BusinessNumber"] = partyOib, [party + "BusinessUnit"] = partyBu, [party + "BusinessName"] = partyName,
            ["Created"] = Iso(d.Created), ["Updated"] = Iso(d.Modified), ["Sent"] = Iso(d.Created), ["Delivered"] = d.Delivered == null ? null : Iso(d.Delivered.Value),
            ["DocumentProcessStatusId"] = processStatus, ["DocumentProcessStatusName"] = ProcessStatusNames[processStatus],
            ["AdditionalDokumentStatusId"] = null, ["RejectReason"] = rejection == null ? null : rejection.Note ?? rejection.Code,
            ["Imported"] = d.Imported != null,
        };
    }

    private static IResult Fiscalized(FiscalRecord record) =>
        Results.Json(new { IsSuccess = record.Successful, FiscalizationTimestamp = Iso(record.Timestamp), EncodedXml = (string?)null, TraceId = (string?)null, Message = (string?)null }, Json);

    /// <summary>
    /// The document's fiscal records as two channels: Outgoing holds the supplier's fiscalization and the rejection document
    /// it got back; Incoming holds the buyer's fiscalization, the delivery confirmation, payment notifications and the rejection status.
    /// </summary>
    private static IResult FiscalStatus(DocumentStore store, Organization caller, JsonObject b, bool outgoing)
    {
        var d = store.Get(Text(b, "ElectronicId"), caller.Oib);
        if ((outgoing ? d.SupplierOib : d.BuyerOib) != caller.Oib) throw new StoreException(404, $"Document {d.Id} is not in the {(outgoing ? "outbox" : "inbox")} of {caller.Oib}");

        object Message(FiscalRecord r, int type) => new
        {
            Status = r.Successful ? StatusOk : StatusError, StatusDescription = r.Successful ? "Ok" : "Error", FiscalizationRequestId = r.RequestId,
            DateOfFiscalization = Iso(r.Timestamp), EncodedXml = (string?)null, ErrorCode = r.ErrorCode, ErrorCodeDescription = r.ErrorMessage,
            MessageType = type, MessageTypeDescription = MessageTypeNames[type],
        };
        var outgoingMessages = new List<object>();
        var incomingMessages = new List<object>();
        foreach (var r in d.Records)
        {
            switch (r.Kind)
            {
                case RecordKind.OutgoingFiscalization: outgoingMessages.Add(Message(r, MessageFiscalization)); break;
                case RecordKind.IncomingFiscalization: incomingMessages.Add(Message(r, MessageFiscalization)); break;
                case RecordKind.PaymentReport: incomingMessages.Add(Message(r, MessagePaymentNotification)); break;
                case RecordKind.RejectionReport:
                    outgoingMessages.Add(Message(r, MessageRejectionDocument));
                    incomingMessages.Add(Message(r, MessageStatus));
                    break;
            }
        }
        if (d.Delivered != null)
            incomingMessages.Add(Message(new FiscalRecord(RecordKind.IncomingFiscalization, true, d.Delivered.Value, null, null, d.Id + "-delivery", d.Id + "-delivery"), MessageDeliveryConfirmation));

        object Channel(int type, List<object> messages) => new
        {
            ElectronicID = d.Id, RecipientIdentificationValue = d.BuyerOib, RecipientName = d.BuyerName,
            ChannelType = type, ChannelTypeDescription = type == ChannelOutgoing ? "Outgoing" : "Incoming", BusinessStatusReason = d.History.Last().Note,
            Messages = messages,
        };
        return Results.Json(new[] { Channel(ChannelOutgoing, outgoingMessages), Channel(ChannelIncoming, incomingMessages) }, Json);
    }

    private static readonly Dictionary<int, string> MessageTypeNames = new()
    {
        [MessageFiscalization] = "Fiscalization", [MessagePaymentNotification] = "PaymentNotification", [MessageDeliveryConfirmation] = "DeliveryConfirmation",
        [MessageRejectionDocument] = "RejectionDocument", [MessageStatus] = "Status",
    };
}
