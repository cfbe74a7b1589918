/*
 * Runs Fiscalization20HRService with the ePoslovanje provider and API-token authentication against
 * the provider server named by PROVIDER_SERVER_URL. Each test instance gets its own invoice
 * number, so Send posts the template invoice under a number no other test uses and returns the
 * service id that the later calls look up. The supplier's settings send, mark payments and read
 * the outbox, and the buyer's settings read the inbox, fetch, reject and render the document.
 * Several tests change the document's status on the server and then read it again, so the order of
 * calls inside a test decides what the assertions see.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Xunit;

namespace Lorvodor.Ecr.FiscalizationHR20.Net8.Tests
{
    // Fiscalization20HRService with the ePoslovanje provider against the stand-in server (stubs/ProviderServer) that run-tests.sh starts.
    public class EPoslovanjeTests
    {
        /// <summary>
        /// These tax numbers replace the placeholder supplier and buyer numbers in the template,
        /// and each also selects that organisation's default API token in Settings.
        /// </summary>
        private const string Supplier = "66238130370"; // organisations of stubs/ProviderServer/organizations.json
        private const string Buyer = "56723183815";
        /// <summary>
        /// The inbox and outbox helpers search one day either side of this date, so the window
        /// covers three days centred on the template's issue date.
        /// </summary>
        private static readonly DateTime IssueDate = new DateTime(2025, 5, 15); // cbc:IssueDate of TestData/Invoice.xml
        /// <summary>
        /// Falls back to a local port when the environment variable is unset, so the tests also run
        /// against a server started by hand.
        /// </summary>
        private static readonly string ServerUrl = Environment.GetEnvironmentVariable("PROVIDER_SERVER_URL") ?? "http://127.0.0.1:5599";
        /// <summary>
        /// One static HttpClient is shared by every test instance and passed into each new service.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own service and
        /// its own _number.
        /// </summary>
        private readonly Fiscalization20HRService _service = new Fiscalization20HRService(Http);
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, and the first ten are kept, so a
        /// number looks like EP8-3f2a9c01b7 (14 characters) and is unlikely to clash with earlier
        /// runs on the same server.
        /// </summary>
        private readonly string _number = "EP8-" + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// Without a token, the token is "token-" followed by the tax number, which the server must
        /// know. Passing a token such as "no-such-token" lets a test provoke an authentication
        /// failure. The custom API URL key sends every provider call to ServerUrl instead of the
        /// provider's own address.
        /// </summary>
        private static FiscalizationProviderSettings Settings(string oib, string token = null)
        {
            var settings = new FiscalizationProviderSettings
            {
                ProviderType = FiscalizationProviderType.EPoslovanje,
                ProviderAuthenticationType = ProviderAuthenticationTypeEnum.ApiToken,
                IsProduction = false,
                SoftwareId = "ecr-tests",
                ProviderCustomConfiguration = new Dictionary<string, string> { ["EPoslovanje.CustomApiUrl"] = ServerUrl }
            };
            settings.Organization.TaxNumber = oib;
            settings.Authentication.ApiToken = token ?? "token-" + oib;
            return settings;
        }

        /// <summary>
        /// Joins every error as "code: message" to serve as the assertion message, and gives an
        /// empty string when there are no errors.
        /// </summary>
        private static string Errors(FiscalizationResponseBase response) => string.Join("; ", response.Errors.Select(e => e.Code + ": " + e.Message));

        // TestData/Invoice.xml between the stand-in's supplier and buyer, under this test's own number
        private string InvoiceXml => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "TestData", "Invoice.xml"))
            .Replace("12345678901", Supplier).Replace("98765432109", Buyer).Replace("1-P1-1", _number);

        /// <summary>
        /// The request carries only settings and the document, so the provider takes supplier,
        /// buyer and number from the UBL itself. A failed send stops the test right away and shows
        /// the provider errors.
        /// </summary>
        private string Send()
        {
            var response = _service.SendOutgoingDocument(new SendOutgoingDocumentRequest
            {
                ProviderSettings = Settings(Supplier),
                Document = new ElectronicDocument(InvoiceXml)
            });
            Assert.True(response.Success, Errors(response));
            return response.DocumentIdentifier;
        }

        /// <summary>
        /// Single throws unless exactly one inbox entry has this id, so a duplicate or missing
        /// listing fails the test here.
        /// </summary>
        private InboxDocumentListItem InboxItem(string id) =>
            _service.QueryInbox(new QueryInboxRequest { ProviderSettings = Settings(Buyer), DateFrom = IssueDate.AddDays(-1), DateTo = IssueDate.AddDays(1) })
                .Documents.Single(d => d.DocumentId == id);

        /// <summary>
        /// Same lookup as InboxItem but through the supplier's outbox, so both sides can be checked
        /// for one document.
        /// </summary>
        private OutboxDocumentListItem OutboxItem(string id) =>
            _service.QueryOutbox(new QueryOutboxRequest { ProviderSettings = Settings(Supplier), DateFrom = IssueDate.AddDays(-1), DateTo = IssueDate.AddDays(1) })
                .Documents.Single(d => d.DocumentId == id);

        [Fact]
        public void Echo_answers_for_a_known_token_and_reports_an_unknown_one()
        {
            // The same supplier is called with its default token and with a token the server does
            // not know.
            var known = _service.Echo(new EchoRequest { ProviderSettings = Settings(Supplier) });
            var unknown = _service.Echo(new EchoRequest { ProviderSettings = Settings(Supplier, "no-such-token") });

            Assert.True(known.Success, Errors(known));
            // The raw response for a known token names the supplier, which shows the server
            // resolved the token to that organisation.
            Assert.Contains(Supplier, known.ProviderRawResponse);
            Assert.False(unknown.Success);
            // An unknown token surfaces as an HTTP failure, and the server's own message is passed
            // through in the error message.
            Assert.Equal("HttpRequestFailed", unknown.Errors.Single().Code);
            Assert.Contains("Unknown API token", unknown.Errors.Single().Message);
        }

        [Fact]
        public void SendOutgoingDocument_returns_the_service_id_and_the_service_refuses_a_missing_software_id()
        {
            var id = Send();
            var settings = Settings(Supplier);
            // With SoftwareId cleared, the request still goes out, and the refusal comes back in
            // the server's message.
            settings.SoftwareId = null;
            var refused = _service.SendOutgoingDocument(new SendOutgoingDocumentRequest { ProviderSettings = settings, Document = new ElectronicDocument(InvoiceXml) });

            // The service id is all digits, unlike the supplier's own "EP8-" number.
            Assert.Matches("^[0-9]+$", id);
            Assert.False(refused.Success);
            Assert.Contains("softwareId is required", refused.Errors.Single().Message);
        }

        [Fact]
        public void QueryOutbox_and_QueryInbox_list_the_sent_document_on_both_sides()
        {
            var id = Send();

            var sent = OutboxItem(id);
            var received = InboxItem(id);

            // The outbox keeps the supplier's own number but prefixes the buyer's tax number with
            // "HR".
            Assert.Equal(_number, sent.SupplierDocumentId);
            Assert.Equal("HR" + Buyer, sent.BuyerId);
            // 125.00 is the payable amount in the template, and a freshly sent document reads as
            // Received.
            Assert.Equal(125.00m, sent.PayableAmount);
            Assert.Equal(DocumentStatusEnum.Received, sent.DocumentStatus);
            Assert.Equal(_number, received.SupplierDocumentId);
            Assert.Equal("HR" + Supplier, received.SupplierId);
            Assert.Equal(DocumentTypeEnum.Invoice, received.DocumentType);
            // The inbox reports the issue date with a time of day, 12.5 hours past midnight, that
            // is 12:30.
            Assert.Equal(IssueDate.AddHours(12.5), received.DocumentIssueDate);
        }

        [Fact]
        public void GetIncomingDocument_and_GetOutgoingDocument_return_the_sent_UBL_and_an_unknown_id_the_service_message()
        {
            var id = Send();

            var incoming = _service.GetIncomingDocument(new GetIncomingDocumentRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = id });
            var outgoing = _service.GetOutgoingDocument(new GetOutgoingDocumentRequest { ProviderSettings = Settings(Supplier), DocumentIdentifier = id });
            var unknown = _service.GetIncomingDocument(new GetIncomingDocumentRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = "999999999" });

            Assert.True(incoming.Success, Errors(incoming));
            Assert.True(outgoing.Success, Errors(outgoing));
            Assert.Equal(id, incoming.DocumentIdentifier);
            Assert.Equal(id, outgoing.DocumentIdentifier);
            // Both fetched documents are serialised and compared with a local parse of the same
            // XML, so the comparison does not depend on the server's whitespace or attribute
            // order.
            var sentXml = new ElectronicDocument(InvoiceXml).SerializeToXmlString();
            Assert.Equal(sentXml, incoming.Document.SerializeToXmlString());
            Assert.Equal(sentXml, outgoing.Document.SerializeToXmlString());
            Assert.Equal(incoming.OriginalXmlDocument, outgoing.OriginalXmlDocument);
            // This assertion only holds because GetIncomingDocument ran first: the buyer fetching
            // the document moves its inbox status from Received to ReceivingConfirmed.
            Assert.Equal(DocumentStatusEnum.ReceivingConfirmed, InboxItem(id).DocumentStatus); // fetched by the buyer
            Assert.False(unknown.Success);
            Assert.Equal("HttpRequestFailed", unknown.Errors.Single().Code);
            // An id the server does not hold gives an HTTP failure whose message names the id.
            Assert.Contains("Document 999999999 not found", unknown.Errors.Single().Message);
        }

        [Fact]
        public void Rejection_changes_both_sides_status_and_the_buyer_rejection_report()
        {
            var id = Send();

            // The buyer rejects with reason code "U" and a note. The later reads check that the
            // note and the status show up on both sides.
            var response = _service.ChangeIncomingDocumentStatus(new ChangeIncomingDocumentStatusRequest
            {
                ProviderSettings = Settings(Buyer), DocumentIdentifier = id, UpdatedDocumentStatus = DocumentStatusEnum.Rejected,
                ReasonCode = "U", Note = "Pogrešan iznos", StatusChangeDate = DateTime.Now
            });
            // The fiscalisation status is read after the rejection, so its RejectionReport
            // reflects the rejection.
            var incoming = _service.GetIncomingDocumentFiskStatus(new GetIncomingDocumentFiskStatusRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = id });

            Assert.True(response.Success, Errors(response));
            Assert.Equal(id, response.DocumentIdentifier);
            Assert.Equal(DocumentStatusEnum.Rejected, OutboxItem(id).DocumentStatus);
            var received = InboxItem(id);
            Assert.Equal(DocumentStatusEnum.Rejected, received.DocumentStatus);
            Assert.Equal("Pogrešan iznos", received.Note);
            Assert.True(incoming.Success, Errors(incoming));
            // The rejection itself is fiscalised and carries a fiscalisation date.
            Assert.Equal(FiscalizationStatusEnum.Successful, incoming.RejectionReport.Status);
            Assert.NotNull(incoming.RejectionReport.FiscalizationDate);
        }

        /// <summary>
        /// Approved is not a status this provider accepts, and "X" is not an accepted rejection
        /// reason. Both cases are refused with their own error code.
        /// </summary>
        [Theory]
        [InlineData(DocumentStatusEnum.Approved, "U", "NotSupported")]
        [InlineData(DocumentStatusEnum.Rejected, "X", "ChangeIncomingDocumentStatusFailed")]
        public void ChangeIncomingDocumentStatus_answers_unsupported_status_or_reason_without_calling_the_service(DocumentStatusEnum status, string reasonCode, string expectedCode)
        {
            var response = _service.ChangeIncomingDocumentStatus(new ChangeIncomingDocumentStatusRequest
            {
                ProviderSettings = Settings(Buyer), DocumentIdentifier = "1", UpdatedDocumentStatus = status, ReasonCode = reasonCode
            });

            Assert.False(response.Success);
            Assert.Equal(expectedCode, response.Errors.Single().Code);
            // A null raw response shows that no request reached the server, so the id "1" is never
            // looked up.
            Assert.Null(response.ProviderRawResponse);
        }

        [Fact]
        public void Payments_change_both_sides_status_and_the_supplier_payment_report()
        {
            var id = Send();
            // A local helper pays as the supplier against this test's document, with the amount
            // and payment method given by each call.
            MarkInvoiceAsPaidResponse Pay(decimal amount, string method) => _service.MarkInvoiceAsPaid(new MarkInvoiceAsPaidRequest
            {
                ProviderSettings = Settings(Supplier), DocumentIdentifier = id, PaidAmount = amount, PaymentMethod = method, PaymentDate = DateTime.Now
            });

            // An unknown payment method is refused before any server call, so the document's
            // status is unchanged for the next payments.
            var unknownType = Pay(25m, "X");
            // 25 of the 125 payable leaves the invoice partly paid, and the status is captured
            // now, before the second payment.
            var partial = Pay(25m, "T");
            var partialStatus = InboxItem(id).DocumentStatus;
            // 25 plus 100 equals the 125 payable, so after this call both sides read
            // PaymentFulfilled.
            var rest = Pay(100m, "Z");
            var outgoing = _service.GetOutgoingDocumentFiskStatus(new GetOutgoingDocumentFiskStatusRequest { ProviderSettings = Settings(Supplier), DocumentIdentifier = id });

            Assert.False(unknownType.Success);
            Assert.Equal("MarkAsPaidFailed", unknownType.Errors.Single().Code);
            Assert.Null(unknownType.ProviderRawResponse);
            Assert.True(partial.Success, Errors(partial));
            Assert.Equal(DocumentStatusEnum.PaymentPartiallyFulfilled, partialStatus);
            Assert.True(rest.Success, Errors(rest));
            Assert.Equal(DocumentStatusEnum.PaymentFulfilled, InboxItem(id).DocumentStatus);
            Assert.Equal(DocumentStatusEnum.PaymentFulfilled, OutboxItem(id).DocumentStatus);
            // The outgoing fiscalisation status, read after both payments, shows the payment
            // report as fiscalised.
            Assert.Equal(FiscalizationStatusEnum.Successful, outgoing.PaymentReport.Status);
        }

        [Fact]
        public void Fisk_status_of_a_new_document_shows_both_fiscalisations_and_no_reports()
        {
            var id = Send();

            // A document that has only been sent has a fiscalised issue on both sides, while the
            // payment, delivery and rejection reports are still None.
            var outgoing = _service.GetOutgoingDocumentFiskStatus(new GetOutgoingDocumentFiskStatusRequest { ProviderSettings = Settings(Supplier), DocumentIdentifier = id });
            var incoming = _service.GetIncomingDocumentFiskStatus(new GetIncomingDocumentFiskStatusRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = id });

            Assert.True(outgoing.Success, Errors(outgoing));
            Assert.Equal(id, outgoing.DocumentIdentifier);
            Assert.Equal(FiscalizationStatusEnum.Successful, outgoing.Fiscalization.Status);
            Assert.NotNull(outgoing.Fiscalization.FiscalizationDate);
            Assert.Equal(FiscalizationStatusEnum.None, outgoing.PaymentReport.Status);
            Assert.Equal(FiscalizationStatusEnum.None, outgoing.DeliveryReport.Status);
            Assert.True(incoming.Success, Errors(incoming));
            Assert.Equal(id, incoming.DocumentIdentifier);
            Assert.Equal(FiscalizationStatusEnum.Successful, incoming.Fiscalization.Status);
            Assert.Equal(FiscalizationStatusEnum.None, incoming.RejectionReport.Status);
        }

        [Fact]
        public void GetDocumentElectronicId_finds_the_incoming_document_id_by_invoice_number()
        {
            var id = Send();

            // The lookup uses the supplier's invoice number and the issue date from the buyer's
            // side. Because _number is unique, exactly one service id should match.
            var response = _service.GetDocumentElectronicId(new GetDocumentElectronicIdRequest
            {
                ProviderSettings = Settings(Buyer), DocumentId = _number, DocumentIssueDate = IssueDate, DocumentDirection = DocumentDirectionEnum.Incoming
            });

            Assert.True(response.Success, Errors(response));
            Assert.Equal(new[] { id }, response.ElectronicIds);
        }

        [Fact]
        public void GetDocumentElectronicId_reports_an_outgoing_lookup_and_failed_inbox_queries_as_errors()
        {
            // A local helper varies the organisation, the token and the direction while keeping
            // this test's number and the template's issue date.
            GetDocumentElectronicIdResponse Lookup(string oib, string token, DocumentDirectionEnum direction) => _service.GetDocumentElectronicId(new GetDocumentElectronicIdRequest
            {
                ProviderSettings = Settings(oib, token), DocumentId = _number, DocumentIssueDate = IssueDate, DocumentDirection = direction
            });

            // Looking up an outgoing document is refused with NotSupported, and no document has to
            // be sent first.
            var outgoing = Lookup(Supplier, null, DocumentDirectionEnum.Outgoing);
            // An incoming lookup runs an inbox query, so an unknown token makes that query fail
            // with HttpRequestFailed.
            var unknownToken = Lookup(Buyer, "no-such-token", DocumentDirectionEnum.Incoming);

            Assert.False(outgoing.Success);
            Assert.Equal("NotSupported", outgoing.Errors.Single().Code);
            Assert.False(unknownToken.Success);
            Assert.Equal("HttpRequestFailed", unknownToken.Errors.Single().Code);
        }

        /// <summary>
        /// The unknown organisation is given with an "HR" prefix, while the known buyer is given as
        /// plain digits.
        /// </summary>
        [Theory]
        [InlineData(Buyer, true)]
        [InlineData("HR11111111111", false)] // no such organisation
        public void CheckAmsStatus_tells_whether_the_organisation_is_on_AMS(string vatNumber, bool expected)
        {
            var response = _service.CheckAmsStatus(new CheckAmsStatusRequest { ProviderSettings = Settings(Supplier), VatNumber = vatNumber });

            // Both cases succeed. An organisation that is not registered is a valid answer of
            // false, not an error.
            Assert.True(response.Success, Errors(response));
            Assert.Equal(expected, response.IsAmsRegistered);
        }

        [Fact]
        public void GetDocumentVisualization_returns_a_pdf_of_the_document()
        {
            var id = Send();

            // The buyer requests the rendering of the document it received.
            var response = _service.GetDocumentVisualization(new GetDocumentVisualizationRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = id });

            Assert.True(response.Success, Errors(response));
            Assert.Equal("application/pdf", response.VisualizationMimeType);
            // Decoding the bytes as ASCII is enough to check the "%PDF" header and that the
            // invoice number appears as plain text in the file.
            var pdf = System.Text.Encoding.ASCII.GetString(response.Visualization);
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains(_number, pdf);
        }

        [Fact]
        public void Organisation_calls_ReportUndeliveredDocument_and_NotifyImport_are_not_supported()
        {
            // All seven operations share one settings object, and none of the requests sets any
            // field besides ProviderSettings.
            var s = Settings(Supplier);
            var responses = new FiscalizationResponseBase[]
            {
                _service.RegisterOrganization(new RegisterOrganizationRequest { ProviderSettings = s }),
                _service.GetApiUsageInfo(new GetApiUsageInfoRequest { ProviderSettings = s }),
                _service.FindOrganizationByVatNumber(new FindOrganizationByVatNumberRequest { ProviderSettings = s }),
                _service.CreateOrganizationUser(new CreateOrganizationUserRequest { ProviderSettings = s }),
                _service.GenerateOrganizationApiKey(new GenerateOrganizationApiKeyRequest { ProviderSettings = s }),
                _service.ReportUndeliveredDocument(new ReportUndeliveredDocumentRequest { ProviderSettings = s }),
                _service.NotifyImport(new NotifyImportRequest { ProviderSettings = s }),
            };

            // Every operation returns exactly one error, OperationNotSupported, and reports
            // failure.
            Assert.All(responses, r => Assert.Equal("OperationNotSupported", Assert.Single(r.Errors).Code));
            Assert.All(responses, r => Assert.False(r.Success));
        }
    }
}
