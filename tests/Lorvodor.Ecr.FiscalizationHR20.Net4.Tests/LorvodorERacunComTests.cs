/*
 * Runs the COM service facade end to end for the API-token provider against an HTTP server whose
 * base address comes from PROVIDER_SERVER_URL. Every request is built by the reflection helper
 * Request, which fills the shared connection settings. Most tests start by having the seller send
 * a fresh UBL invoice through Send, so each run uses a new document number. The seller's outbox
 * and the buyer's inbox are then read back to see how each operation changed the document on both
 * sides. The server keeps state between calls, so inside a test a status is checked only after the
 * call that changes it.
 */
using System;
using System.Linq;
using System.Text;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models;
using Xunit;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Tests
{
    /// <summary>The Lorvodor eRačun provider through the COM facade against the stand-in server (stubs/ProviderServer) that run-tests.sh starts.</summary>
    public class LorvodorERacunComTests
    {
        /// <summary>
        /// The seller and buyer numbers are the organisations the server knows, and Request derives
        /// each default token from them. NotInAms is expected to be absent from the AMS lookup.
        /// IssueDate repeats the IssueDate and IssueTime written into InvoiceXml, so requests that
        /// name a document by its number and date can find it.
        /// </summary>
        private const string Seller = "66238130370", Buyer = "56723183815", NotInAms = "99999999999", IssueDate = "2025-05-15T12:30:00";
        /// <summary>
        /// The provider's REST path is appended to the server base. If the variable is unset, the
        /// local default is used, so the server must already be listening there.
        /// </summary>
        private static readonly string ApiUrl = (Environment.GetEnvironmentVariable("PROVIDER_SERVER_URL") ?? "http://127.0.0.1:5599") + "/api/rest/v1";
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own service
        /// object.
        /// </summary>
        private readonly ComFiscalizationHR20Service _com = new ComFiscalizationHR20Service();

        /// <summary>A COM request of type T for the organisation, pointed at the stand-in (every COM request carries the same flat settings).</summary>
        private static T Request<T>(string oib, string apiToken = null) where T : new()
        {
            // Properties are set by name through reflection so one helper serves every request
            // type. If a type lacks one of these names, GetProperty returns null and SetValue
            // throws a NullReferenceException.
            var request = new T();
            void Set(string name, object value) => typeof(T).GetProperty(name).SetValue(request, value);
            Set("ProviderType", FiscalizationProviderType.LorvodorERacun);
            Set("ProviderAuthenticationType", ProviderAuthenticationTypeEnum.ApiToken);
            Set("OrganizationTaxNumber", oib);
            // Without a token argument the token is "token-" plus the OIB. The Echo test passes an
            // unknown token to force a refusal, and the organisation test passes a freshly
            // generated API key.
            Set("AuthenticationApiToken", apiToken ?? "token-" + oib);
            // This configuration entry points the provider at ApiUrl.
            Set("ProviderCustomConfiguration", new[] { new ComDictionary("LorvodorEInvoice.CustomApiUrl", ApiUrl) });
            return request;
        }

        /// <summary>
        /// Builds one UBL party block. The tax number appears twice, once as EndpointID under
        /// scheme 9934 and once as CompanyID with the HR prefix. The inbox test reads
        /// RegistrationName back as SupplierRegistrationName.
        /// </summary>
        private static string Party(string role, string oib, string name) =>
            $"<cac:{role}><cac:Party><cbc:EndpointID schemeID=\"9934\">{oib}</cbc:EndpointID>" +
            $"<cac:PartyTaxScheme><cbc:CompanyID>HR{oib}</cbc:CompanyID><cac:TaxScheme><cbc:ID>VAT</cbc:ID></cac:TaxScheme></cac:PartyTaxScheme>" +
            $"<cac:PartyLegalEntity><cbc:RegistrationName>{name}</cbc:RegistrationName></cac:PartyLegalEntity></cac:Party></cac:{role}>";

        /// <summary>
        /// A minimal UBL invoice in which only the number varies. PayableAmount 125.00 is the
        /// amount the outbox test expects and the amount the payment test pays in full.
        /// </summary>
        private static string InvoiceXml(string number) =>
            "<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\" xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\" xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\">" +
            $"<cbc:ID>{number}</cbc:ID><cbc:IssueDate>2025-05-15</cbc:IssueDate><cbc:IssueTime>12:30:00</cbc:IssueTime><cbc:InvoiceTypeCode>380</cbc:InvoiceTypeCode><cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>" +
            Party("AccountingSupplierParty", Seller, "Dobavljač d.o.o.") + Party("AccountingCustomerParty", Buyer, "Kupac d.o.o.") +
            "<cac:LegalMonetaryTotal><cbc:PayableAmount currencyID=\"EUR\">125.00</cbc:PayableAmount></cac:LegalMonetaryTotal></Invoice>";

        /// <summary>Seller sends a new invoice; returns its number and the send response.</summary>
        private (string Number, SendOutgoingDocumentResponse Sent) Send()
        {
            // Ten hex characters of a new GUID make the number unique, so later lookups match
            // exactly one document even when the server holds documents from earlier runs.
            var number = "LOR-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var request = Request<SendOutgoingDocumentRequest>(Seller);
            request.DocumentXml = InvoiceXml(number);
            var sent = _com.SendOutgoingDocument(request);
            // The provider's error messages, joined, become the failure text, so a failed send
            // shows its reasons.
            Assert.True(sent.Success, string.Join("; ", sent.Errors.Select(e => e.Message)));
            return (number, sent);
        }

        /// <summary>
        /// The buyer's inbox is listed with no filter. Single throws if the document is missing or
        /// appears twice, so this both finds the item and asserts it is there once.
        /// </summary>
        private InboxDocumentListItem InboxItem(string id) => _com.QueryInbox(Request<QueryInboxRequest>(Buyer)).Documents.Single(d => d.DocumentId == id);

        /// <summary>
        /// Does the same for the seller's outbox, by provider document id.
        /// </summary>
        private OutboxDocumentListItem OutboxItem(string id) => _com.QueryOutbox(Request<QueryOutboxRequest>(Seller)).Documents.Single(d => d.DocumentId == id);

        [Fact]
        public void Echo_succeeds_with_a_known_token_and_fails_with_an_unknown_one()
        {
            // The default token is accepted. An unknown token must give Success false rather than
            // an exception.
            Assert.True(_com.Echo(Request<EchoRequest>(Seller)).Success);
            Assert.False(_com.Echo(Request<EchoRequest>(Seller, "unknown-token")).Success);
        }

        [Fact]
        public void SendOutgoingDocument_is_listed_in_the_sellers_outbox_and_the_buyers_inbox()
        {
            var (number, sent) = Send();

            var outbox = OutboxItem(sent.DocumentIdentifier);
            // Right after sending, the outbox shows the number, the buyer, 125.00, and both status
            // fields as Received.
            Assert.Equal((number, Buyer, 125.00m, DocumentStatusEnum.Received, ElectronicDocumentStatusEnum.Received),
                (outbox.SupplierDocumentId, outbox.BuyerId, outbox.PayableAmount, outbox.DocumentStatus, outbox.ElectronicDocumentStatus));
            var inbox = InboxItem(sent.DocumentIdentifier);
            // IsNewDocument is still true because the buyer has not fetched the document yet.
            Assert.Equal((number, Seller, "Dobavljač d.o.o.", DocumentStatusEnum.Received, true),
                (inbox.SupplierDocumentId, inbox.SupplierId, inbox.SupplierRegistrationName, inbox.DocumentStatus, inbox.IsNewDocument));
            // StartsWith lets the server append fractions or an offset after the combined date and
            // time.
            Assert.StartsWith("2025-05-15T12:30:00", inbox.DocumentIssueDate);
        }

        [Fact]
        public void GetIncomingDocument_and_GetOutgoingDocument_return_the_UBL_that_was_sent()
        {
            var (number, sent) = Send();
            var incomingRequest = Request<GetIncomingDocumentRequest>(Buyer);
            incomingRequest.DocumentIdentifier = sent.DocumentIdentifier;
            var outgoingRequest = Request<GetOutgoingDocumentRequest>(Seller);
            outgoingRequest.DocumentIdentifier = sent.DocumentIdentifier;

            var incoming = _com.GetIncomingDocument(incomingRequest);
            var outgoing = _com.GetOutgoingDocument(outgoingRequest);

            Assert.True(incoming.Success && outgoing.Success);
            Assert.Equal((sent.DocumentIdentifier, sent.DocumentIdentifier), (incoming.DocumentIdentifier, outgoing.DocumentIdentifier));
            // ProviderRawRequest from the send is the body that was posted, so both fetches must
            // return that same text as the original XML.
            Assert.Equal(sent.ProviderRawRequest, incoming.OriginalDocumentXml);
            Assert.Equal(sent.ProviderRawRequest, outgoing.OriginalDocumentXml);
            Assert.Contains($"<cbc:ID>{number}</cbc:ID>", incoming.DocumentXml);
            // The incoming fetch above moves the inbox status to ReceivingConfirmed.
            Assert.Equal(DocumentStatusEnum.ReceivingConfirmed, InboxItem(sent.DocumentIdentifier).DocumentStatus);
        }

        [Fact]
        public void ChangeIncomingDocumentStatus_rejects_and_both_sides_see_the_rejection()
        {
            var (number, sent) = Send();
            var request = Request<ChangeIncomingDocumentStatusRequest>(Buyer);
            request.DocumentIdentifier = sent.DocumentIdentifier;
            request.DocumentNumber = number;
            request.DocumentIssueDate = IssueDate;
            request.SupplierTaxNumber = Seller;
            // Approved is tried first to show this provider refuses it with code NotSupported. The
            // same request object is then reused with only the status changed.
            request.UpdatedDocumentStatus = DocumentStatusEnum.Approved;
            request.ReasonCode = "N";
            request.Note = "Pogrešan iznos";
            Assert.Equal("NotSupported", _com.ChangeIncomingDocumentStatus(request).Errors.Single().Code);

            request.UpdatedDocumentStatus = DocumentStatusEnum.Rejected;
            var rejected = _com.ChangeIncomingDocumentStatus(request);

            Assert.True(rejected.Success, string.Join("; ", rejected.Errors.Select(e => e.Message)));
            Assert.Equal(DocumentStatusEnum.Rejected, InboxItem(sent.DocumentIdentifier).DocumentStatus);
            // The seller sees the rejection only through the provider status name, which must
            // contain the rejection report's result.
            Assert.Contains("FISCALIZATION_REJECTION_REPORT:OK", OutboxItem(sent.DocumentIdentifier).ProviderStatusName);
            var fiskRequest = Request<GetIncomingDocumentFiskStatusRequest>(Buyer);
            fiskRequest.DocumentIdentifier = sent.DocumentIdentifier;
            var fisk = _com.GetIncomingDocumentFiskStatus(fiskRequest);
            // Both the invoice fiscalization and the rejection report must be Successful. The enum
            // is cast to int because the response holds plain ints.
            Assert.Equal((sent.DocumentIdentifier, (int)FiscalizationStatusEnum.Successful, (int)FiscalizationStatusEnum.Successful),
                (fisk.DocumentIdentifier, fisk.Fiscalization.Status, fisk.RejectionReport.Status));
        }

        [Fact]
        public void MarkInvoiceAsPaid_shows_in_both_lists_and_the_outgoing_fisk_status()
        {
            var (number, sent) = Send();
            var request = Request<MarkInvoiceAsPaidRequest>(Seller);
            request.DocumentIdentifier = sent.DocumentIdentifier;
            request.DocumentNumber = number;
            request.BuyerTaxNumber = Buyer;
            request.DocumentIssueDate = IssueDate;
            // The payment date is the current local time in the same date-time format used for
            // IssueDate.
            request.PaymentDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            request.PaymentMethod = "T";
            // 125 equals PayableAmount, so this is a full payment and should give PaymentFulfilled
            // in the outbox and Paid as the electronic status.
            request.PaidAmount = 125m;

            Assert.True(_com.MarkInvoiceAsPaid(request).Success);

            var outbox = OutboxItem(sent.DocumentIdentifier);
            Assert.Equal((DocumentStatusEnum.PaymentFulfilled, ElectronicDocumentStatusEnum.Paid), (outbox.DocumentStatus, outbox.ElectronicDocumentStatus));
            // The payment is the seller's act, so the buyer's inbox shows ReceivingConfirmed
            // rather than a payment status.
            Assert.Equal(DocumentStatusEnum.ReceivingConfirmed, InboxItem(sent.DocumentIdentifier).DocumentStatus);
            var fiskRequest = Request<GetOutgoingDocumentFiskStatusRequest>(Seller);
            fiskRequest.DocumentIdentifier = sent.DocumentIdentifier;
            var fisk = _com.GetOutgoingDocumentFiskStatus(fiskRequest);
            Assert.Equal((sent.DocumentIdentifier, (int)FiscalizationStatusEnum.Successful, (int)FiscalizationStatusEnum.Successful),
                (fisk.DocumentIdentifier, fisk.Fiscalization.Status, fisk.PaymentReport.Status));
        }

        [Fact]
        public void Organisation_calls_return_what_the_stand_in_stored()
        {
            // Six random digits plus "00001" make an eleven-character number, for example 123456
            // gives "12345600001". This lets each run register a new organisation, though repeats
            // are possible.
            var oib = new Random().Next(100000, 999999) + "00001";
            var register = Request<RegisterOrganizationRequest>(Seller);
            register.CompanyVatNumber = oib;
            register.CompanyName = "Nova tvrtka d.o.o.";
            register.AddressCity = "Zagreb";
            register.MpsRegister = true;
            var registered = _com.RegisterOrganization(register);
            Assert.True(registered.Success);

            var find = Request<FindOrganizationByVatNumberRequest>(Seller);
            find.VatNumber = oib;
            var found = _com.FindOrganizationByVatNumber(find);
            // The number comes back with the HR prefix even though it was registered without one.
            // OrgnizationId is the response's own property name.
            Assert.Equal((registered.OrganizationId, "Nova tvrtka d.o.o.", "HR" + oib), (found.OrgnizationId, found.FullName, found.VatNumber));

            var user = Request<CreateOrganizationUserRequest>(Seller);
            user.OrganizationId = registered.OrganizationId;
            user.VatNumber = oib;
            user.Password = "Lozinka-1";
            user.Email = "ana@nova.hr";
            // Without Username, validation fails with error code Username. A null
            // ProviderRawRequest shows that nothing was sent to the server.
            var noUsername = _com.CreateOrganizationUser(user);
            Assert.Equal("Username", noUsername.Errors.Single().Code);
            Assert.Null(noUsername.ProviderRawRequest);
            user.Username = "ana-" + oib;
            var created = _com.CreateOrganizationUser(user);
            // A created user must get a non-empty id and an https login URL.
            Assert.True(created.Success && !string.IsNullOrEmpty(created.UserId) && created.LoginUrl.StartsWith("https://"));

            var generate = Request<GenerateOrganizationApiKeyRequest>(Seller);
            generate.VatNumber = oib;
            var apiKey = _com.GenerateOrganizationApiKey(generate);
            Assert.True(apiKey.Success);
            // The generated key must work as the new organisation's API token, which shows that
            // the server stored it.
            Assert.True(_com.Echo(Request<EchoRequest>(oib, apiKey.ApiKey)).Success);

            var ams = Request<CheckAmsStatusRequest>(Seller);
            ams.VatNumber = oib;
            // The organisation just registered with MpsRegister true is reported as
            // AMS-registered, while NotInAms is not.
            Assert.True(_com.CheckAmsStatus(ams).IsAmsRegistered);
            ams.VatNumber = NotInAms;
            Assert.False(_com.CheckAmsStatus(ams).IsAmsRegistered);
        }

        [Fact]
        public void GetApiUsageInfo_counts_this_months_documents_and_needs_a_monthly_period()
        {
            // Sending first guarantees at least one sent document in the current month.
            Send();
            var request = Request<GetApiUsageInfoRequest>(Seller);
            request.CompanyVatNumber = Seller;
            request.PeriodType = ApiUsagePeriodTypeEnum.Monthly;
            request.Year = DateTime.Now.Year;
            request.Month = DateTime.Now.Month;

            var usage = _com.GetApiUsageInfo(request);

            Assert.True(usage.Success);
            // Metric values arrive as strings. int.Parse throws on a non-integer, and Single
            // throws if a metric is missing or repeated.
            int Metric(ApiUsageMetricType type) => int.Parse(usage.Metrics.Single(m => m.MetricType == type).MetricValue);
            Assert.True(Metric(ApiUsageMetricType.SentDocuments) >= 1);
            // The total must equal sent plus received, for example 3 sent and 2 received give 5.
            Assert.Equal(Metric(ApiUsageMetricType.TotalDocuments), Metric(ApiUsageMetricType.SentDocuments) + Metric(ApiUsageMetricType.ReceivedDocuments));

            // Only monthly periods are supported, so a Custom period must come back as
            // NotSupported.
            request.PeriodType = ApiUsagePeriodTypeEnum.Custom;
            Assert.Equal("NotSupported", _com.GetApiUsageInfo(request).Errors.Single().Code);
        }

        [Fact]
        public void GetDocumentElectronicId_finds_the_document_by_its_number()
        {
            var (number, sent) = Send();
            var request = Request<GetDocumentElectronicIdRequest>(Buyer);
            // The lookup takes the supplier's invoice number and issue date, asked as the buyer,
            // and must return exactly the identifier from the send.
            request.DocumentId = number;
            request.DocumentIssueDate = IssueDate;

            Assert.Equal(new[] { sent.DocumentIdentifier }, _com.GetDocumentElectronicId(request).ElectronicIds);
        }

        [Fact]
        public void GetDocumentVisualization_returns_a_PDF_of_the_document()
        {
            var (number, sent) = Send();
            var request = Request<GetDocumentVisualizationRequest>(Buyer);
            request.DocumentIdentifier = sent.DocumentIdentifier;

            var pdf = _com.GetDocumentVisualization(request);

            Assert.Equal("application/pdf", pdf.VisualizationMimeType);
            // The Base64 payload is decoded and read as ASCII. This is enough to check the PDF
            // header and to find the invoice number written in plain text.
            var text = Encoding.ASCII.GetString(Convert.FromBase64String(pdf.VisualizationBase64));
            Assert.StartsWith("%PDF-", text);
            Assert.Contains(number, text);
        }

        [Fact]
        public void ReportUndeliveredDocument_and_NotifyImport_are_not_supported()
        {
            var report = Request<ReportUndeliveredDocumentRequest>(Seller);
            report.DocumentXml = InvoiceXml("LOR-1");
            // Both operations answer OperationNotSupported, the undelivered report even when it is
            // given a complete invoice.
            Assert.Equal("OperationNotSupported", _com.ReportUndeliveredDocument(report).Errors.Single().Code);
            Assert.Equal("OperationNotSupported", _com.NotifyImport(Request<NotifyImportRequest>(Buyer)).Errors.Single().Code);
        }
    }
}
