/*
 * Runs the COM facade with the EPoslovanje provider type against the local provider server, whose
 * URL comes from PROVIDER_SERVER_URL or a loopback default. Envelope fills the API-token
 * connection properties by reflection. It also points the provider at that server through the
 * EPoslovanje.CustomApiUrl custom setting. Each test instance gets its own invoice number in
 * _number, which is put into the TestData UBL together with the server's two organisations.
 * Documents left in the server's shared store by other tests or earlier runs therefore never match
 * this test's lookups. Send returns the server's document id, and InboxStatus and OutboxStatus
 * read a status back from the buyer's and the supplier's side so a change can be checked on both.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging;
using Xunit;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Tests
{
    /// <summary>
    /// The COM facade with the ePoslovanje provider against the stand-in server (stubs/ProviderServer) that run-tests.sh starts.
    /// </summary>
    public class EPoslovanjeComTests
    {
        /// <summary>
        /// These are the tax numbers of the two organisations the provider server loads. Envelope's
        /// default token for each is built from its tax number, and the Echo test shows the server
        /// accepts it.
        /// </summary>
        private const string Supplier = "66238130370"; // organisations of stubs/ProviderServer/organizations.json
        private const string Buyer = "56723183815";
        /// <summary>
        /// Passed wherever a status, payment or lookup request needs the document's issue date.
        /// </summary>
        private const string IssueDate = "2025-05-15T12:30:00.000+02:00"; // cbc:IssueDate of TestData/Invoice.xml
        /// <summary>
        /// Read once per test run. The same variable also drives the Fina tests, so both suites
        /// talk to one server.
        /// </summary>
        private static readonly string ServerUrl = Environment.GetEnvironmentVariable("PROVIDER_SERVER_URL") ?? "http://127.0.0.1:5599";

        private readonly ComFiscalizationHR20Service _service = new ComFiscalizationHR20Service();
        /// <summary>
        /// Ten hex characters of a new Guid, which gives each test its own number because xUnit
        /// constructs the class per test.
        /// </summary>
        private readonly string _number = "EP4-" + Guid.NewGuid().ToString("N").Substring(0, 10);

        // Fills the connection envelope every COM request carries: ApiToken of the organisation, software id, the stand-in's URL
        private static T Envelope<T>(string oib, string token = null) where T : new()
        {
            // A null token falls back to "token-" plus the tax number. Passing any other token
            // makes the server answer Unauthorized.
            var request = new T();
            var values = new (string, object)[] { ("ProviderType", FiscalizationProviderType.EPoslovanje), ("ProviderAuthenticationType", ProviderAuthenticationTypeEnum.ApiToken),
                ("OrganizationTaxNumber", oib), ("AuthenticationApiToken", token ?? "token-" + oib), ("SoftwareId", "ecr-tests") };
            foreach (var (name, value) in values)
                typeof(T).GetProperty(name).SetValue(request, value);
            // AddProviderCustomConfiguration is also called by reflection, so every request type
            // used here must have that method taking a key and a value.
            typeof(T).GetMethod("AddProviderCustomConfiguration").Invoke(request, new object[] { "EPoslovanje.CustomApiUrl", ServerUrl });
            return request;
        }

        private static string Errors(Com.Models.FiscalizationError[] errors) => string.Join("; ", errors.Select(e => e.Code + ": " + e.Message));

        // TestData/Invoice.xml between the stand-in's supplier and buyer, under this test's own number
        private string InvoiceXml => File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", "Invoice.xml"))
            .Replace("12345678901", Supplier).Replace("98765432109", Buyer).Replace("7-P1-1", _number);

        /// <summary>
        /// No BuyerId is set, so the buyer comes only from the tax number replaced in the UBL.
        /// InvoiceXml re-reads the file on each use, so the current _number is always in it.
        /// </summary>
        private string Send()
        {
            var request = Envelope<SendOutgoingDocumentRequest>(Supplier);
            request.DocumentXml = InvoiceXml;
            var response = _service.SendOutgoingDocument(request);
            Assert.True(response.Success, Errors(response.Errors));
            return response.DocumentIdentifier;
        }

        /// <summary>
        /// Query requests need a date window. These bounds run a day either side of the UBL's issue
        /// date, and the documents sent moments earlier show up within them.
        /// </summary>
        private T Query<T>(string oib) where T : new()
        {
            var request = Envelope<T>(oib);
            // DateFrom and DateTo are set by reflection, so the request type must have both as
            // string properties.
            typeof(T).GetProperty("DateFrom").SetValue(request, "2025-05-14T00:00:00.000+02:00");
            typeof(T).GetProperty("DateTo").SetValue(request, "2025-05-16T00:00:00.000+02:00");
            return request;
        }

        /// <summary>
        /// Reads the status as the buyer through a full inbox query, filtered locally by id. Single
        /// throws if the id is absent or repeated.
        /// </summary>
        private DocumentStatusEnum InboxStatus(string id) => _service.QueryInbox(Query<QueryInboxRequest>(Buyer)).Documents.Single(d => d.DocumentId == id).DocumentStatus;

        private DocumentStatusEnum OutboxStatus(string id) => _service.QueryOutbox(Query<QueryOutboxRequest>(Supplier)).Documents.Single(d => d.DocumentId == id).DocumentStatus;

        /// <summary>
        /// The default token passes. An unknown token comes back as one EchoFailed error whose
        /// message keeps the server's status and text.
        /// </summary>
        [Fact]
        public void Echo_answers_for_a_known_token_and_reports_an_unknown_one()
        {
            var known = _service.Echo(Envelope<EchoRequest>(Supplier));
            var unknown = _service.Echo(Envelope<EchoRequest>(Supplier, "no-such-token"));

            Assert.True(known.Success, Errors(known.Errors));
            Assert.False(unknown.Success);
            // Single also asserts that the unknown token produces no second error.
            Assert.Equal("EchoFailed", unknown.Errors.Single().Code);
            Assert.Contains("Servis je vratio grešku: Unauthorized - Unknown API token", unknown.Errors.Single().Message);
        }

        [Fact]
        public void SendOutgoingDocument_returns_the_service_id()
        {
            // The id the facade returns for a sent document is all digits.
            Assert.Matches("^[0-9]+$", Send());
        }

        [Fact]
        public void QueryOutbox_and_QueryInbox_list_the_sent_document_on_both_sides()
        {
            // Both boxes are read as their own organisation: the outbox with the supplier's
            // envelope and the inbox with the buyer's.
            var id = Send();

            var outbox = _service.QueryOutbox(Query<QueryOutboxRequest>(Supplier));
            var inbox = _service.QueryInbox(Query<QueryInboxRequest>(Buyer));

            Assert.True(outbox.Success, Errors(outbox.Errors));
            var sent = outbox.Documents.Single(d => d.DocumentId == id);
            Assert.Equal(_number, sent.SupplierDocumentId);
            // This provider reports each party as "HR" followed by its tax number.
            Assert.Equal("HR" + Buyer, sent.BuyerId);
            Assert.Equal(125.00m, sent.PayableAmount);
            Assert.True(inbox.Success, Errors(inbox.Errors));
            var received = inbox.Documents.Single(d => d.DocumentId == id);
            Assert.Equal("HR" + Supplier, received.SupplierId);
            Assert.Equal(DocumentStatusEnum.Received, received.DocumentStatus);
        }

        [Fact]
        public void GetIncomingDocument_and_GetOutgoingDocument_return_the_sent_UBL_and_an_unknown_id_the_service_message()
        {
            // The unknown id is one the server has not issued to this test. Its NotFound answer
            // must surface as GetOutgoingDocumentFailed, with the server text kept in the message.
            var id = Send();
            var incomingRequest = Envelope<GetIncomingDocumentRequest>(Buyer);
            incomingRequest.DocumentIdentifier = id;
            var outgoingRequest = Envelope<GetOutgoingDocumentRequest>(Supplier);
            outgoingRequest.DocumentIdentifier = id;
            var unknownRequest = Envelope<GetOutgoingDocumentRequest>(Supplier);
            // An all-digit id like the real ones, so only the lookup itself fails.
            unknownRequest.DocumentIdentifier = "999999999";

            var incoming = _service.GetIncomingDocument(incomingRequest);
            var outgoing = _service.GetOutgoingDocument(outgoingRequest);
            var unknown = _service.GetOutgoingDocument(unknownRequest);

            Assert.True(incoming.Success, Errors(incoming.Errors));
            Assert.True(outgoing.Success, Errors(outgoing.Errors));
            Assert.Equal(id, incoming.DocumentIdentifier);
            Assert.Equal(id, outgoing.DocumentIdentifier);
            // Both sides must receive identical XML for the same id.
            Assert.Equal(incoming.DocumentXml, outgoing.DocumentXml);
            Assert.Contains("<cbc:ID>" + _number + "</cbc:ID>", incoming.DocumentXml);
            // The inbox status is checked after the buyer's GetIncomingDocument, and by then it
            // must read ReceivingConfirmed rather than Received.
            Assert.Equal(DocumentStatusEnum.ReceivingConfirmed, InboxStatus(id)); // fetched by the buyer
            Assert.False(unknown.Success);
            Assert.Equal("GetOutgoingDocumentFailed", unknown.Errors.Single().Code);
            Assert.Contains("NotFound - Document 999999999 not found", unknown.Errors.Single().Message);
        }

        /// <summary>
        /// Rejecting with reason N succeeds, and both inbox and outbox then show Rejected. Approved
        /// gives NotSupported and reason X gives ChangeIncomingDocumentStatusFailed. In both
        /// failing rows each side stays at Received.
        /// </summary>
        [Theory]
        [InlineData(DocumentStatusEnum.Rejected, "N", null)]
        [InlineData(DocumentStatusEnum.Approved, "N", "NotSupported")]
        [InlineData(DocumentStatusEnum.Rejected, "X", "ChangeIncomingDocumentStatusFailed")]
        public void ChangeIncomingDocumentStatus_rejects_on_both_sides_or_answers_its_local_error(DocumentStatusEnum status, string reasonCode, string expectedCode)
        {
            var id = Send();
            var request = Envelope<ChangeIncomingDocumentStatusRequest>(Buyer);
            request.DocumentIdentifier = id;
            request.DocumentIssueDate = IssueDate;
            request.UpdatedDocumentStatus = status;
            request.ReasonCode = reasonCode;
            request.Note = "Roba nije isporučena";

            var response = _service.ChangeIncomingDocumentStatus(request);

            Assert.Equal(expectedCode == null, response.Success);
            // SingleOrDefault gives null when there is no error, and that null is mapped to "" so
            // a success row compares "" with "". Two or more errors make it throw.
            Assert.Equal(expectedCode ?? "", response.Errors.Select(e => e.Code).SingleOrDefault() ?? "");
            Assert.Equal(expectedCode == null ? DocumentStatusEnum.Rejected : DocumentStatusEnum.Received, InboxStatus(id));
            Assert.Equal(expectedCode == null ? DocumentStatusEnum.Rejected : DocumentStatusEnum.Received, OutboxStatus(id));
        }

        /// <summary>
        /// Method O with the full 125.00 gives PaymentFulfilled, and method T with 25.00 gives
        /// PaymentPartiallyFulfilled. Method X fails with MarkAsPaidFailed and leaves Received.
        /// </summary>
        [Theory]
        [InlineData("O", 125.00, null, DocumentStatusEnum.PaymentFulfilled)]
        [InlineData("T", 25.00, null, DocumentStatusEnum.PaymentPartiallyFulfilled)]
        [InlineData("X", 25.00, "MarkAsPaidFailed", DocumentStatusEnum.Received)]
        public void MarkInvoiceAsPaid_changes_both_sides_or_answers_its_local_error(string method, decimal amount, string expectedCode, DocumentStatusEnum expectedStatus)
        {
            var id = Send();
            var request = Envelope<MarkInvoiceAsPaidRequest>(Supplier);
            request.DocumentIdentifier = id;
            request.DocumentIssueDate = IssueDate;
            request.PaymentDate = "2025-05-20T10:00:00.000+02:00";
            request.PaymentMethod = method;
            request.PaidAmount = amount;

            var response = _service.MarkInvoiceAsPaid(request);

            // The status is then checked on both sides, so a payment must reach the buyer's inbox
            // as well as the supplier's outbox.
            Assert.Equal(expectedCode == null, response.Success);
            Assert.Equal(expectedCode ?? "", response.Errors.Select(e => e.Code).SingleOrDefault() ?? "");
            Assert.Equal(expectedStatus, InboxStatus(id));
            Assert.Equal(expectedStatus, OutboxStatus(id));
        }

        /// <summary>
        /// Before rejection, the incoming fiscalisation is Successful and the rejection report is
        /// None. After rejecting with reason O, the report is Successful and has a date. The
        /// outgoing side shows no payment report, since this test marks no payment.
        /// </summary>
        [Fact]
        public void Fisk_status_shows_fiscalisation_and_the_rejection_and_payment_reports()
        {
            var id = Send();
            var reject = Envelope<ChangeIncomingDocumentStatusRequest>(Buyer);
            reject.DocumentIdentifier = id;
            reject.DocumentIssueDate = IssueDate;
            reject.UpdatedDocumentStatus = DocumentStatusEnum.Rejected;
            reject.ReasonCode = "O";
            var outgoingRequest = Envelope<GetOutgoingDocumentFiskStatusRequest>(Supplier);
            outgoingRequest.DocumentIdentifier = id;
            var incomingRequest = Envelope<GetIncomingDocumentFiskStatusRequest>(Buyer);
            incomingRequest.DocumentIdentifier = id;

            var before = _service.GetIncomingDocumentFiskStatus(incomingRequest);
            // Asserted inline, because the status reads that follow are meaningful only once the
            // rejection has taken effect.
            Assert.True(_service.ChangeIncomingDocumentStatus(reject).Success);
            var incoming = _service.GetIncomingDocumentFiskStatus(incomingRequest);
            var outgoing = _service.GetOutgoingDocumentFiskStatus(outgoingRequest);

            Assert.True(before.Success, Errors(before.Errors));
            Assert.Equal((int)FiscalizationStatusEnum.Successful, before.Fiscalization.Status);
            Assert.Equal((int)FiscalizationStatusEnum.None, before.RejectionReport.Status);
            Assert.Equal((int)FiscalizationStatusEnum.Successful, incoming.RejectionReport.Status);
            Assert.NotNull(incoming.RejectionReport.FiscalizationDate);
            Assert.True(outgoing.Success, Errors(outgoing.Errors));
            Assert.Equal((int)FiscalizationStatusEnum.Successful, outgoing.Fiscalization.Status);
            // Status values are exposed as ints, so the enum is cast for the comparison.
            Assert.Equal((int)FiscalizationStatusEnum.None, outgoing.PaymentReport.Status);
        }

        [Fact]
        public void GetDocumentElectronicId_finds_the_incoming_document_id_by_invoice_number()
        {
            // The lookup runs as the buyer, in the Incoming direction, by this test's own invoice
            // number. The only match is therefore the document just sent.
            var id = Send();
            var request = Envelope<GetDocumentElectronicIdRequest>(Buyer);
            request.DocumentId = _number;
            request.DocumentIssueDate = IssueDate;
            request.DocumentDirection = (int)DocumentDirectionEnum.Incoming;

            var response = _service.GetDocumentElectronicId(request);

            Assert.True(response.Success, Errors(response.Errors));
            Assert.Equal(new[] { id }, response.ElectronicIds);
        }

        /// <summary>
        /// This test sends nothing, so its invoice number is unknown to the server. Each lookup
        /// shows how one path answers when there are no matching documents.
        /// </summary>
        [Fact]
        public void GetDocumentElectronicId_answers_an_empty_window_with_no_ids_and_reports_failed_queries_and_outgoing_lookups()
        {
            // A null token falls back to Envelope's default token for the tax number.
            GetDocumentElectronicIdResponse Lookup(string oib, string token, string issueDate, DocumentDirectionEnum direction)
            {
                var request = Envelope<GetDocumentElectronicIdRequest>(oib, token);
                request.DocumentId = _number;
                request.DocumentIssueDate = issueDate;
                request.DocumentDirection = (int)direction;
                return _service.GetDocumentElectronicId(request);
            }

            // An issue date far from any stored document still succeeds, but returns an empty id
            // list. An unknown token must fail with at least one error. The Outgoing direction
            // must give exactly one NotSupported error.
            var emptyWindow = Lookup(Buyer, null, "2001-01-15T12:00:00.000+01:00", DocumentDirectionEnum.Incoming);
            var unknownToken = Lookup(Buyer, "no-such-token", IssueDate, DocumentDirectionEnum.Incoming);
            var outgoing = Lookup(Supplier, null, IssueDate, DocumentDirectionEnum.Outgoing);

            Assert.True(emptyWindow.Success, Errors(emptyWindow.Errors));
            Assert.Empty(emptyWindow.ElectronicIds);
            Assert.False(unknownToken.Success);
            Assert.NotEmpty(unknownToken.Errors);
            Assert.False(outgoing.Success);
            Assert.Equal("NotSupported", outgoing.Errors.Single().Code);
        }

        /// <summary>
        /// A known organisation given with the HR prefix is registered. An unknown bare number
        /// still succeeds, but answers false instead of an error.
        /// </summary>
        [Theory]
        [InlineData("HR" + Buyer, true)]
        [InlineData("11111111111", false)] // no such organisation
        public void CheckAmsStatus_tells_whether_the_organisation_is_on_AMS(string vatNumber, bool expected)
        {
            var request = Envelope<CheckAmsStatusRequest>(Supplier);
            request.VatNumber = vatNumber;

            var response = _service.CheckAmsStatus(request);

            // Success is asserted in both rows, so "not registered" must never come back as an
            // error.
            Assert.True(response.Success, Errors(response.Errors));
            Assert.Equal(expected, response.IsAmsRegistered);
        }

        [Fact]
        public void GetDocumentVisualization_returns_a_pdf_of_the_document()
        {
            // The document is sent inline, and its visualisation is asked for as the supplier.
            var request = Envelope<GetDocumentVisualizationRequest>(Supplier);
            request.DocumentIdentifier = Send();

            var response = _service.GetDocumentVisualization(request);

            Assert.True(response.Success, Errors(response.Errors));
            Assert.Equal("application/pdf", response.VisualizationMimeType);
            // The Base64 body is decoded as ASCII, so the check needs no PDF parser. It must start
            // with the PDF header and contain the invoice number as plain text.
            var pdf = Encoding.ASCII.GetString(Convert.FromBase64String(response.VisualizationBase64));
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains(_number, pdf);
        }

        /// <summary>
        /// Each of these seven calls must answer with exactly one OperationNotSupported error for
        /// this provider.
        /// </summary>
        [Fact]
        public void Organisation_calls_ReportUndeliveredDocument_and_NotifyImport_are_not_supported()
        {
            var undelivered = Envelope<ReportUndeliveredDocumentRequest>(Supplier);
            undelivered.DocumentXml = InvoiceXml; // the facade reads the UBL before the provider answers
            var errors = new[]
            {
                _service.RegisterOrganization(Envelope<RegisterOrganizationRequest>(Supplier)).Errors,
                _service.GetApiUsageInfo(Envelope<GetApiUsageInfoRequest>(Supplier)).Errors,
                _service.FindOrganizationByVatNumber(Envelope<FindOrganizationByVatNumberRequest>(Supplier)).Errors,
                _service.CreateOrganizationUser(Envelope<CreateOrganizationUserRequest>(Supplier)).Errors,
                _service.GenerateOrganizationApiKey(Envelope<GenerateOrganizationApiKeyRequest>(Supplier)).Errors,
                _service.ReportUndeliveredDocument(undelivered).Errors,
                _service.NotifyImport(Envelope<NotifyImportRequest>(Supplier)).Errors,
            };

            // Assert.Single fails a call that returns no error or more than one.
            Assert.All(errors, e => Assert.Equal("OperationNotSupported", Assert.Single(e).Code));
        }
    }
}
