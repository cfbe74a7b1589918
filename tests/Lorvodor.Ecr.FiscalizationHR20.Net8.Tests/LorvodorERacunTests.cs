/*
 * Runs Fiscalization20HRService end to end over HTTP with the Lorvodor eRačun provider. Each test
 * first sends an invoice through the service and then reads the result back through other service
 * calls. Settings builds per-party settings whose API token is derived from the OIB, so the seller
 * and the buyer act as two separately authenticated parties against one provider server. Send
 * creates an invoice with a fresh random number, and InboxItem and OutboxItem find that one
 * document in today's lists. Within a test the order of calls matters, because later reads check
 * status changes made by earlier calls.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Xunit;

namespace Lorvodor.Ecr.FiscalizationHR20.Net8.Tests
{
    /// <summary>The Lorvodor eRačun provider through Fiscalization20HRService against the stand-in server (stubs/ProviderServer) that run-tests.sh starts.</summary>
    public class LorvodorERacunTests
    {
        /// <summary>
        /// Seller and Buyer are the two parties of every invoice built here. NotInAms is used only
        /// as a number that the AMS check is expected not to find.
        /// </summary>
        private const string Seller = "66238130370", Buyer = "56723183815", NotInAms = "99999999999";
        /// <summary>
        /// The provider's API path is appended to the server root, so PROVIDER_SERVER_URL holds the
        /// root alone. When the variable is unset, a local loopback address is used.
        /// </summary>
        private static readonly string ApiUrl = (Environment.GetEnvironmentVariable("PROVIDER_SERVER_URL") ?? "http://127.0.0.1:5599") + "/api/rest/v1";
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own service and
        /// HttpClient. Only the server's state carries over between tests.
        /// </summary>
        private readonly Fiscalization20HRService _service = new Fiscalization20HRService(new HttpClient());

        /// <summary>
        /// Without an explicit token, the token is "token-" followed by the OIB, and the Echo test
        /// shows the server accepting it. Passing any other token is how the failure cases are
        /// produced.
        /// </summary>
        private static FiscalizationProviderSettings Settings(string oib, string apiToken = null)
        {
            var settings = new FiscalizationProviderSettings { ProviderType = FiscalizationProviderType.LorvodorERacun, ProviderAuthenticationType = ProviderAuthenticationTypeEnum.ApiToken, IsProduction = false };
            settings.Organization.TaxNumber = oib;
            settings.Authentication.ApiToken = apiToken ?? "token-" + oib;
            // The custom URL key points the provider at the test server instead of its default
            // endpoint.
            settings.ProviderCustomConfiguration["LorvodorEInvoice.CustomApiUrl"] = ApiUrl;
            return settings;
        }

        /// <summary>
        /// Builds one UBL party block. The OIB appears both as the endpoint id and, with an HR
        /// prefix, as the tax CompanyID. Role names the enclosing element, so the same helper
        /// builds both the supplier and the customer.
        /// </summary>
        private static string Party(string role, string oib, string name) =>
            $"<cac:{role}><cac:Party><cbc:EndpointID schemeID=\"9934\">{oib}</cbc:EndpointID>" +
            $"<cac:PartyTaxScheme><cbc:CompanyID>HR{oib}</cbc:CompanyID><cac:TaxScheme><cbc:ID>VAT</cbc:ID></cac:TaxScheme></cac:PartyTaxScheme>" +
            $"<cac:PartyLegalEntity><cbc:RegistrationName>{name}</cbc:RegistrationName></cac:PartyLegalEntity></cac:Party></cac:{role}>";

        /// <summary>
        /// Builds a minimal UBL invoice whose fields the tests read back. The ID is the given
        /// number, and IssueDate with IssueTime become the DocumentIssueDate that the lists report.
        /// The 125.00 EUR payable amount is what the outbox PayableAmount shows and what
        /// MarkInvoiceAsPaid pays in full.
        /// </summary>
        private static ElectronicDocument Invoice(string number) => new ElectronicDocument(
            "<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\" xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\" xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\">" +
            $"<cbc:ID>{number}</cbc:ID><cbc:IssueDate>2025-05-15</cbc:IssueDate><cbc:IssueTime>12:30:00</cbc:IssueTime><cbc:InvoiceTypeCode>380</cbc:InvoiceTypeCode><cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>" +
            Party("AccountingSupplierParty", Seller, "Dobavljač d.o.o.") + Party("AccountingCustomerParty", Buyer, "Kupac d.o.o.") +
            "<cac:LegalMonetaryTotal><cbc:PayableAmount currencyID=\"EUR\">125.00</cbc:PayableAmount></cac:LegalMonetaryTotal></Invoice>");

        /// <summary>Seller sends a new invoice; returns its number and the provider's document id.</summary>
        private (string Number, SendOutgoingDocumentResponse Sent) Send()
        {
            // Ten hex characters of a new GUID give each invoice a distinct number across tests
            // and runs. For example, "LOR-" plus "3f9a0c1b7e" gives "LOR-3f9a0c1b7e".
            // GetDocumentElectronicId depends on this when it expects exactly one match for a
            // number.
            var number = "LOR-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var sent = _service.SendOutgoingDocument(new SendOutgoingDocumentRequest { ProviderSettings = Settings(Seller), Document = Invoice(number) });
            // On failure, the assertion message joins all provider error messages instead of
            // reporting a bare false.
            Assert.True(sent.Success, string.Join("; ", sent.Errors.Select(e => e.Message)));
            return (number, sent);
        }

        /// <summary>
        /// Single both finds the document and asserts that it is listed exactly once. The window
        /// runs from midnight today to one minute after now, so a document sent moments ago falls
        /// inside it.
        /// </summary>
        private InboxDocumentListItem InboxItem(string id) =>
            _service.QueryInbox(new QueryInboxRequest { ProviderSettings = Settings(Buyer), DateFrom = DateTime.Today, DateTo = DateTime.Now.AddMinutes(1) }).Documents.Single(d => d.DocumentId == id);

        /// <summary>
        /// Does the same lookup as InboxItem, but in the seller's outbox with the seller's
        /// credentials.
        /// </summary>
        private OutboxDocumentListItem OutboxItem(string id) =>
            _service.QueryOutbox(new QueryOutboxRequest { ProviderSettings = Settings(Seller), DateFrom = DateTime.Today, DateTo = DateTime.Now.AddMinutes(1) }).Documents.Single(d => d.DocumentId == id);

        [Fact]
        public void Echo_succeeds_with_a_known_token_and_fails_with_an_unknown_one()
        {
            Assert.True(_service.Echo(new EchoRequest { ProviderSettings = Settings(Seller) }).Success);

            // A token the server does not know comes back as a single HttpRequestFailed error in
            // the response, not as an exception.
            var failed = _service.Echo(new EchoRequest { ProviderSettings = Settings(Seller, "unknown-token") });
            Assert.False(failed.Success);
            Assert.Equal("HttpRequestFailed", failed.Errors.Single().Code);
        }

        [Fact]
        public void SendOutgoingDocument_is_listed_in_the_sellers_outbox_and_the_buyers_inbox()
        {
            var (number, sent) = Send();

            var outbox = OutboxItem(sent.DocumentIdentifier);
            // Right after sending, the outbox shows the buyer, the 125.00 total, and Received in
            // both status fields.
            Assert.Equal((number, Buyer, 125.00m, DocumentStatusEnum.Received, ElectronicDocumentStatusEnum.Received),
                (outbox.SupplierDocumentId, outbox.BuyerId, outbox.PayableAmount, outbox.DocumentStatus, outbox.ElectronicDocumentStatus));
            var inbox = InboxItem(sent.DocumentIdentifier);
            // The inbox's DocumentIssueDate is the UBL IssueDate and IssueTime combined, and the
            // unread document is still flagged as new.
            Assert.Equal((number, Seller, "Dobavljač d.o.o.", new DateTime(2025, 5, 15, 12, 30, 0), DocumentStatusEnum.Received, true),
                (inbox.SupplierDocumentId, inbox.SupplierId, inbox.SupplierRegistrationName, inbox.DocumentIssueDate, inbox.DocumentStatus, inbox.IsNewDocument));
        }

        [Fact]
        public void GetIncomingDocument_and_GetOutgoingDocument_return_the_UBL_that_was_sent()
        {
            var (number, sent) = Send();

            // Both parties fetch by the same provider id: the buyer through the incoming call and
            // the seller through the outgoing one.
            var incoming = _service.GetIncomingDocument(new GetIncomingDocumentRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = sent.DocumentIdentifier });
            var outgoing = _service.GetOutgoingDocument(new GetOutgoingDocumentRequest { ProviderSettings = Settings(Seller), DocumentIdentifier = sent.DocumentIdentifier });

            Assert.True(incoming.Success && outgoing.Success);
            // The raw request recorded by the send is the UBL text, and both fetches must return
            // it unchanged.
            Assert.Equal(sent.ProviderRawRequest, incoming.OriginalXmlDocument);
            Assert.Equal(sent.ProviderRawRequest, outgoing.OriginalXmlDocument);
            Assert.Equal(number, incoming.Document.Invoice.ID.Value);
            // Fetching the incoming document moves the buyer's inbox status to ReceivingConfirmed,
            // so this check only holds after GetIncomingDocument.
            Assert.Equal(DocumentStatusEnum.ReceivingConfirmed, InboxItem(sent.DocumentIdentifier).DocumentStatus);
        }

        [Fact]
        public void ChangeIncomingDocumentStatus_rejects_and_both_sides_see_the_rejection()
        {
            var (number, sent) = Send();
            var request = new ChangeIncomingDocumentStatusRequest
            {
                ProviderSettings = Settings(Buyer), DocumentIdentifier = sent.DocumentIdentifier, DocumentNumber = number, SupplierTaxNumber = Seller,
                UpdatedDocumentStatus = DocumentStatusEnum.Approved, ReasonCode = "N", Note = "Pogrešan iznos",
            };
            // For this provider, Approved is refused with NotSupported. The same request object is
            // then reused with only the status changed.
            Assert.Equal("NotSupported", _service.ChangeIncomingDocumentStatus(request).Errors.Single().Code);

            request.UpdatedDocumentStatus = DocumentStatusEnum.Rejected;
            var rejected = _service.ChangeIncomingDocumentStatus(request);

            Assert.True(rejected.Success, string.Join("; ", rejected.Errors.Select(e => e.Message)));
            // The request sent to the provider carries an issueDate JSON field that starts with
            // the invoice's issue date, even though the request object sets no issue date.
            Assert.Contains("\"issueDate\":\"2025-05-15T", rejected.ProviderRawRequest);
            Assert.Equal(DocumentStatusEnum.Rejected, InboxItem(sent.DocumentIdentifier).DocumentStatus);
            var outbox = OutboxItem(sent.DocumentIdentifier);
            // The seller sees the rejection through the provider status name, and both outbox
            // status fields become Rejected.
            Assert.Contains("FISCALIZATION_REJECTION_REPORT:OK", outbox.ProviderStatusName);
            Assert.Equal((DocumentStatusEnum.Rejected, ElectronicDocumentStatusEnum.Rejected), (outbox.DocumentStatus, outbox.ElectronicDocumentStatus));
            // The buyer's fisk status reports both the original fiscalization and the rejection
            // report as successful.
            var fisk = _service.GetIncomingDocumentFiskStatus(new GetIncomingDocumentFiskStatusRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = sent.DocumentIdentifier });
            Assert.Equal((sent.DocumentIdentifier, FiscalizationStatusEnum.Successful, FiscalizationStatusEnum.Successful),
                (fisk.DocumentIdentifier, fisk.Fiscalization.Status, fisk.RejectionReport.Status));
        }

        [Fact]
        public void MarkInvoiceAsPaid_shows_in_both_lists_and_the_outgoing_fisk_status()
        {
            var (number, sent) = Send();
            // DocumentIssueDate repeats the invoice's issue date and time, and PaidAmount is the
            // full 125 payable.
            var request = new MarkInvoiceAsPaidRequest
            {
                ProviderSettings = Settings(Seller), DocumentIdentifier = sent.DocumentIdentifier, DocumentNumber = number, BuyerTaxNumber = Buyer,
                DocumentIssueDate = new DateTime(2025, 5, 15, 12, 30, 0), PaymentMethod = "T", PaidAmount = 125m,
            };

            Assert.True(_service.MarkInvoiceAsPaid(request).Success);

            // After full payment the seller's outbox shows PaymentFulfilled and Paid, while the
            // buyer's inbox shows ReceivingConfirmed.
            var outbox = OutboxItem(sent.DocumentIdentifier);
            Assert.Equal((DocumentStatusEnum.PaymentFulfilled, ElectronicDocumentStatusEnum.Paid), (outbox.DocumentStatus, outbox.ElectronicDocumentStatus));
            Assert.Equal(DocumentStatusEnum.ReceivingConfirmed, InboxItem(sent.DocumentIdentifier).DocumentStatus);
            // The seller's outgoing fisk status reports both the fiscalization and the payment
            // report as successful.
            var fisk = _service.GetOutgoingDocumentFiskStatus(new GetOutgoingDocumentFiskStatusRequest { ProviderSettings = Settings(Seller), DocumentIdentifier = sent.DocumentIdentifier });
            Assert.Equal((sent.DocumentIdentifier, FiscalizationStatusEnum.Successful, FiscalizationStatusEnum.Successful),
                (fisk.DocumentIdentifier, fisk.Fiscalization.Status, fisk.PaymentReport.Status));
            var incoming = _service.GetIncomingDocumentFiskStatus(new GetIncomingDocumentFiskStatusRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = sent.DocumentIdentifier });
            Assert.Equal(FiscalizationStatusEnum.None, incoming.RejectionReport.Status); // paid, never rejected
        }

        [Fact]
        public void Organisation_calls_return_what_the_stand_in_stored()
        {
            // A random six-digit number followed by five zeros gives an eleven-digit, OIB-shaped
            // value, for example 482913 becomes "48291300000". This makes a clash with an
            // organisation registered in an earlier run unlikely.
            var oib = new Random().Next(100000, 999999) + "00000";
            // The registration is sent with the seller's credentials on behalf of the new company.
            var registered = _service.RegisterOrganization(new RegisterOrganizationRequest
            {
                ProviderSettings = Settings(Seller), CompanyVatNumber = oib, CompanyName = "Nova tvrtka d.o.o.", AddressStreet = "Ilica 1",
                AddressCity = "Zagreb", AddressPostalCode = "10000", AddressCountry = "HR", MpsRegister = true,
            });
            Assert.True(registered.Success);

            var found = _service.FindOrganizationByVatNumber(new FindOrganizationByVatNumberRequest { ProviderSettings = Settings(Seller), VatNumber = oib });
            // The lookup returns the registered id and name, the VAT number with an HR prefix
            // added, and the city under AdditionalData.
            Assert.Equal((registered.OrganizationId, "Nova tvrtka d.o.o.", "HR" + oib, "Zagreb"), (found.OrganizationId, found.FullName, found.VatNumber, found.AdditionalData["AddressCity"]));
            // An unknown number gives a successful lookup with a null id, not an error.
            var notFound = _service.FindOrganizationByVatNumber(new FindOrganizationByVatNumberRequest { ProviderSettings = Settings(Seller), VatNumber = "99999999999" });
            Assert.True(notFound.Success);
            Assert.Null(notFound.OrganizationId);

            var userRequest = new CreateOrganizationUserRequest { ProviderSettings = Settings(Seller), OrganizationId = registered.OrganizationId, VatNumber = oib, Password = "Lozinka-1", Email = "ana@nova.hr", FirstName = "Ana", LastName = "Anić" };
            // Without Username, the call returns a single Username error and sends nothing, so
            // ProviderRawRequest stays null.
            var noUsername = _service.CreateOrganizationUser(userRequest);
            Assert.Equal("Username", noUsername.Errors.Single().Code);
            Assert.Null(noUsername.ProviderRawRequest);
            // A username built from the random OIB stays distinct across runs.
            userRequest.Username = "ana-" + oib;
            var user = _service.CreateOrganizationUser(userRequest);
            Assert.True(user.Success && !string.IsNullOrEmpty(user.UserId) && user.LoginUrl.StartsWith("https://"));

            // The generated key works as the new company's own token: Echo succeeds with the
            // company's OIB and this key.
            var apiKey = _service.GenerateOrganizationApiKey(new GenerateOrganizationApiKeyRequest { ProviderSettings = Settings(Seller), VatNumber = oib });
            Assert.True(apiKey.Success);
            Assert.True(_service.Echo(new EchoRequest { ProviderSettings = Settings(oib, apiKey.ApiKey) }).Success);

            // The newly registered company is reported as AMS-registered. NotInAms gives a
            // successful response with IsAmsRegistered set to false.
            Assert.True(_service.CheckAmsStatus(new CheckAmsStatusRequest { ProviderSettings = Settings(Seller), VatNumber = oib }).IsAmsRegistered);
            var notInAms = _service.CheckAmsStatus(new CheckAmsStatusRequest { ProviderSettings = Settings(Seller), VatNumber = NotInAms });
            Assert.True(notInAms.Success);
            Assert.False(notInAms.IsAmsRegistered);
        }

        [Fact]
        public void GetApiUsageInfo_counts_this_months_documents_and_needs_a_monthly_period()
        {
            // Sending at least one document makes the current month's SentDocuments count
            // non-zero.
            Send();
            var request = new GetApiUsageInfoRequest { ProviderSettings = Settings(Seller), CompanyVatNumber = Seller, PeriodType = ApiUsagePeriodTypeEnum.Monthly, Year = DateTime.Now.Year, Month = DateTime.Now.Month };

            var usage = _service.GetApiUsageInfo(request);

            Assert.True(usage.Success);
            // Parses a metric's string value as an int. Single fails the test if the metric type
            // is missing or repeated.
            int Metric(ApiUsageMetricType type) => int.Parse(usage.Metrics.Single(m => m.MetricType == type).MetricValue);
            Assert.True(Metric(ApiUsageMetricType.SentDocuments) >= 1);
            // The total must equal sent plus received documents for the same month.
            Assert.Equal(Metric(ApiUsageMetricType.TotalDocuments), Metric(ApiUsageMetricType.SentDocuments) + Metric(ApiUsageMetricType.ReceivedDocuments));

            // The Custom period type is refused with NotSupported before any request is made, so
            // ProviderRawRequest stays null.
            request.PeriodType = ApiUsagePeriodTypeEnum.Custom;
            var custom = _service.GetApiUsageInfo(request);
            Assert.Equal("NotSupported", custom.Errors.Single().Code);
            Assert.Null(custom.ProviderRawRequest);
        }

        [Fact]
        public void GetDocumentElectronicId_finds_the_document_by_its_number()
        {
            var (number, sent) = Send();

            // The buyer looks up the document by invoice number alone. Because Send makes the
            // number unique, exactly one electronic id is expected.
            var ids = _service.GetDocumentElectronicId(new GetDocumentElectronicIdRequest { ProviderSettings = Settings(Buyer), DocumentId = number });

            Assert.Equal(new[] { sent.DocumentIdentifier }, ids.ElectronicIds);
        }

        [Fact]
        public void GetDocumentVisualization_returns_a_PDF_of_the_document()
        {
            var (number, sent) = Send();

            var pdf = _service.GetDocumentVisualization(new GetDocumentVisualizationRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = sent.DocumentIdentifier });

            Assert.Equal("application/pdf", pdf.VisualizationMimeType);
            // ASCII decoding is enough here: the test expects both the PDF header and the invoice
            // number to appear as plain text in the returned bytes.
            var text = Encoding.ASCII.GetString(pdf.Visualization);
            Assert.StartsWith("%PDF-", text);
            Assert.Contains(number, text);
        }

        [Fact]
        public void ReportUndeliveredDocument_and_NotifyImport_are_not_supported()
        {
            // Both calls are answered with OperationNotSupported, a different code from the
            // NotSupported returned for unsupported argument values in other tests.
            Assert.Equal("OperationNotSupported", _service.ReportUndeliveredDocument(new ReportUndeliveredDocumentRequest { ProviderSettings = Settings(Seller) }).Errors.Single().Code);
            Assert.Equal("OperationNotSupported", _service.NotifyImport(new NotifyImportRequest { ProviderSettings = Settings(Buyer) }).Errors.Single().Code);
        }
    }
}
