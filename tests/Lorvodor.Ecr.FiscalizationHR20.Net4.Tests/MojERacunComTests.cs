/*
 * Runs the COM service facade for the username-and-password provider, called the way a COM host
 * would, against the HTTP server at PROVIDER_SERVER_URL. Envelope fills each request's connection
 * settings from a tax number. Send posts a UBL invoice with a fresh number, and Inbox, Outbox and
 * Statuses read today's lists so a test can compare the buyer's and seller's view after an
 * operation. ChangeStatus and Pay wrap the buyer's status change and the seller's payment with
 * fixed dates and reason. The server keeps state across calls, so every check follows the call
 * that causes it.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Tests
{
    /// <summary>
    /// The moj-eRačun provider through the COM facade, as a COM host calls it, against the stand-in server (stubs/ProviderServer) that run-tests.sh starts.
    /// </summary>
    public class MojERacunComTests
    {
        /// <summary>
        /// Envelope logs in as the seller's user for Seller and as the buyer's user for any other
        /// number.
        /// </summary>
        private const string Seller = "66238130370", Buyer = "56723183815";
        /// <summary>
        /// The cbc namespace is used to read the invoice ID out of a fetched document with LINQ to
        /// XML.
        /// </summary>
        private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        /// <summary>
        /// Unlike the API-token provider, no path is appended, and the base address goes into the
        /// configuration as it is.
        /// </summary>
        private static readonly string ApiUrl = Environment.GetEnvironmentVariable("PROVIDER_SERVER_URL") ?? "http://127.0.0.1:5599";
        /// <summary>
        /// Matches the IssueDate and IssueTime written into the invoice, so status and payment
        /// calls name the document consistently.
        /// </summary>
        private const string IssueDate = "2025-05-15T12:30:00";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own service.
        /// </summary>
        private readonly ComFiscalizationHR20Service _service = new ComFiscalizationHR20Service();

        // Fills the connection envelope every COM request carries: the organisation's username and password, software id and the stand-in's URL
        private static T Envelope<T>(string taxNumber, string password = null) where T : new()
        {
            var request = new T();
            // Any tax number other than Seller logs in as the buyer's user.
            var username = taxNumber == Seller ? "dobavljac" : "kupac";
            // The default password is the username plus "-lozinka", and the Echo test overrides it
            // to provoke a refusal. Settings are applied as name-value pairs by reflection. A
            // property name missing from T makes GetProperty return null, and SetValue then
            // throws.
            var values = new (string, object)[] { ("ProviderType", FiscalizationProviderType.MojERacun), ("ProviderAuthenticationType", ProviderAuthenticationTypeEnum.UsernamePassword),
                ("OrganizationTaxNumber", taxNumber), ("AuthenticationUsername", username), ("AuthenticationPassword", password ?? username + "-lozinka"), ("SoftwareId", "Test-ERP"),
                ("ProviderCustomConfiguration", new[] { new ComDictionary("MerEInvoice.CustomApiUrl", ApiUrl) }) };
            foreach (var (name, value) in values)
                typeof(T).GetProperty(name).SetValue(request, value);
            return request;
        }

        /// <summary>
        /// Joins each error as "code: message" to use as assertion failure text.
        /// </summary>
        private static string Errors(FiscalizationError[] errors) => string.Join("; ", errors.Select(e => e.Code + ": " + e.Message));

        /// <summary>
        /// This party carries only EndpointID under scheme 9934 and RegistrationName, without the
        /// tax scheme block.
        /// </summary>
        private static string Party(string role, string oib, string name) =>
            $"<cac:{role}><cac:Party><cbc:EndpointID schemeID=\"9934\">{oib}</cbc:EndpointID><cac:PartyLegalEntity><cbc:RegistrationName>{name}</cbc:RegistrationName></cac:PartyLegalEntity></cac:Party></cac:{role}>";

        /// <summary>Seller sends a new invoice; returns its number and the provider's document id.</summary>
        private (string Number, string Id) Send()
        {
            // Ten hex characters of a new GUID keep each run's number unique, so Single lookups by
            // id match exactly one list entry.
            var number = "MERCOM-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var request = Envelope<SendOutgoingDocumentRequest>(Seller);
            request.DocumentXml = "<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\" xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\" xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\">" +
                $"<cbc:ID>{number}</cbc:ID><cbc:IssueDate>2025-05-15</cbc:IssueDate><cbc:IssueTime>12:30:00</cbc:IssueTime><cbc:InvoiceTypeCode>380</cbc:InvoiceTypeCode><cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>" +
                Party("AccountingSupplierParty", Seller, "Dobavljač d.o.o.") + Party("AccountingCustomerParty", Buyer, "Kupac d.o.o.") +
                "<cac:LegalMonetaryTotal><cbc:PayableAmount currencyID=\"EUR\">125.00</cbc:PayableAmount></cac:LegalMonetaryTotal></Invoice>";

            var response = _service.SendOutgoingDocument(request);

            Assert.True(response.Success, Errors(response.Errors));
            // Returns the provider's identifier, which every later call in a test uses to name the
            // document.
            return (number, response.DocumentIdentifier);
        }

        private QueryInboxResponse Inbox()
        {
            var request = Envelope<QueryInboxRequest>(Buyer);
            // Both lists are filtered from today's local date, so documents sent during this run
            // are included.
            request.DateFrom = DateTime.Today.ToString("yyyy-MM-dd");
            return _service.QueryInbox(request);
        }

        private QueryOutboxResponse Outbox()
        {
            var request = Envelope<QueryOutboxRequest>(Seller);
            request.DateFrom = DateTime.Today.ToString("yyyy-MM-dd");
            return _service.QueryOutbox(request);
        }

        /// <summary>
        /// Returns the buyer's status and the seller's status for one document. Single throws if
        /// either list lacks it.
        /// </summary>
        private (DocumentStatusEnum Inbox, DocumentStatusEnum Outbox) Statuses(string id) =>
            (Inbox().Documents.Single(d => d.DocumentId == id).DocumentStatus, Outbox().Documents.Single(d => d.DocumentId == id).DocumentStatus);

        private ChangeIncomingDocumentStatusResponse ChangeStatus(string id, DocumentStatusEnum status)
        {
            // Only the identifier, issue date, status, reason code and note are set. The document
            // number and supplier tax number stay unset.
            var request = Envelope<ChangeIncomingDocumentStatusRequest>(Buyer);
            request.DocumentIdentifier = id;
            request.DocumentIssueDate = IssueDate;
            request.UpdatedDocumentStatus = status;
            request.ReasonCode = "N";
            request.Note = "Pogrešan iznos";
            return _service.ChangeIncomingDocumentStatus(request);
        }

        private MarkInvoiceAsPaidResponse Pay(string id, decimal amount)
        {
            var request = Envelope<MarkInvoiceAsPaidRequest>(Seller);
            request.DocumentIdentifier = id;
            request.DocumentIssueDate = IssueDate;
            // This fixed payment date is later expected as the payment report's fiscalization
            // date.
            request.PaymentDate = "2025-05-20T10:00:00";
            request.PaymentMethod = "T";
            request.PaidAmount = amount;
            return _service.MarkInvoiceAsPaid(request);
        }

        [Fact]
        public void Echo_succeeds_with_the_right_password_and_reports_the_refusal_of_a_wrong_one()
        {
            var echo = _service.Echo(Envelope<EchoRequest>(Seller));
            var refused = _service.Echo(Envelope<EchoRequest>(Seller, "kriva-lozinka"));

            Assert.True(echo.Success, Errors(echo.Errors));
            Assert.False(refused.Success);
            // The refusal arrives as a single error whose message carries HTTP status 401.
            Assert.Contains("401", refused.Errors.Single().Message);
        }

        [Fact]
        public void Sent_document_is_listed_by_both_sides_and_both_fetch_the_same_UBL()
        {
            var (number, id) = Send();
            var outbox = Outbox().Documents.Single(d => d.DocumentId == id);
            var inbox = Inbox().Documents.Single(d => d.DocumentId == id);
            var incomingRequest = Envelope<GetIncomingDocumentRequest>(Buyer);
            incomingRequest.DocumentIdentifier = id;
            var outgoingRequest = Envelope<GetOutgoingDocumentRequest>(Seller);
            outgoingRequest.DocumentIdentifier = id;

            var incoming = _service.GetIncomingDocument(incomingRequest);
            var outgoing = _service.GetOutgoingDocument(outgoingRequest);

            Assert.Equal((number, Buyer, DocumentStatusEnum.Received), (outbox.SupplierDocumentId, outbox.BuyerId, outbox.DocumentStatus));
            Assert.Equal((number, Seller, true), (inbox.SupplierDocumentId, inbox.SupplierId, inbox.IsNewDocument));
            Assert.True(incoming.Success && outgoing.Success, Errors(incoming.Errors) + Errors(outgoing.Errors));
            // The buyer's original XML must equal the seller's document XML, so both sides hold
            // the same UBL.
            Assert.Equal(incoming.OriginalDocumentXml, outgoing.DocumentXml);
            // The fetched XML is parsed and its root cbc:ID must be the number that was sent.
            Assert.Equal(number, XDocument.Parse(incoming.DocumentXml).Root.Element(Cbc + "ID").Value);
            // The incoming fetch above has moved the inbox status to ReceivingConfirmed.
            Assert.Equal(DocumentStatusEnum.ReceivingConfirmed, Inbox().Documents.Single(d => d.DocumentId == id).DocumentStatus);
        }

        [Fact]
        public void Document_identifier_that_is_not_a_number_is_refused_before_reaching_the_server()
        {
            var request = Envelope<GetIncomingDocumentRequest>(Buyer);
            // The value "MER-1" is not numeric, so it should fail local validation.
            request.DocumentIdentifier = "MER-1";

            var response = _service.GetIncomingDocument(request);

            Assert.Equal("InvalidDocumentIdentifier", response.Errors.Single().Code);
            // A null raw request shows that the refusal happened before any HTTP call.
            Assert.Null(response.ProviderRawRequest);
        }

        [Fact]
        public void Buyer_rejects_and_both_sides_and_the_incoming_fisk_status_show_it()
        {
            var (_, id) = Send();

            var rejected = ChangeStatus(id, DocumentStatusEnum.Rejected);

            Assert.True(rejected.Success, Errors(rejected.Errors));
            // Both the buyer's inbox and the seller's outbox must show Rejected.
            Assert.Equal((DocumentStatusEnum.Rejected, DocumentStatusEnum.Rejected), Statuses(id));
            var request = Envelope<GetIncomingDocumentFiskStatusRequest>(Buyer);
            request.DocumentIdentifier = id;
            var fisk = _service.GetIncomingDocumentFiskStatus(request);
            Assert.True(fisk.Success, Errors(fisk.Errors));
            Assert.Equal((id, (int)FiscalizationStatusEnum.Successful), (fisk.DocumentIdentifier, fisk.RejectionReport.Status));
            Assert.NotNull(fisk.RejectionReport.FiscalizationDate);
        }

        [Theory]
        [InlineData(DocumentStatusEnum.ReceivingConfirmed)]
        [InlineData(DocumentStatusEnum.Approved)]
        [InlineData(DocumentStatusEnum.PaymentFulfilled)]
        [InlineData(DocumentStatusEnum.PaymentPartiallyFulfilled)]
        public void Buyer_sets_a_process_status_both_sides_see(DocumentStatusEnum status)
        {
            var (_, id) = Send();

            var changed = ChangeStatus(id, status);

            Assert.True(changed.Success, Errors(changed.Errors));
            // Each process status set by the buyer must appear identically in both lists.
            Assert.Equal((status, status), Statuses(id));
        }

        [Fact]
        public void Seller_marks_paid_and_the_outgoing_fisk_status_shows_the_payment_with_its_date()
        {
            var (_, id) = Send();

            var paid = Pay(id, 125m);
            // The second payment of 1 targets an invoice already paid in full (125) and must fail.
            var tooMuch = Pay(id, 1m);

            Assert.True(paid.Success, Errors(paid.Errors));
            Assert.Equal((DocumentStatusEnum.PaymentFulfilled, DocumentStatusEnum.PaymentFulfilled), Statuses(id));
            Assert.Equal("MarkInvoiceAsPaidFailed", tooMuch.Errors.Single().Code);
            Assert.Contains("already Paid", tooMuch.Errors.Single().Message);
            var request = Envelope<GetOutgoingDocumentFiskStatusRequest>(Seller);
            request.DocumentIdentifier = id;
            var fisk = _service.GetOutgoingDocumentFiskStatus(request);
            Assert.True(fisk.Success, Errors(fisk.Errors));
            // The invoice and the payment report are Successful, while the delivery report stays
            // None because no delivery was reported.
            Assert.Equal(((int)FiscalizationStatusEnum.Successful, (int)FiscalizationStatusEnum.Successful, (int)FiscalizationStatusEnum.None),
                (fisk.Fiscalization.Status, fisk.PaymentReport.Status, fisk.DeliveryReport.Status));
            Assert.StartsWith("2025-05-20T10:00:00", fisk.PaymentReport.FiscalizationDate);
            // The fiscalization date is the day the invoice was sent, which is today.
            Assert.StartsWith(DateTime.Today.ToString("yyyy-MM-dd"), fisk.Fiscalization.FiscalizationDate);
        }

        [Fact]
        public void NotifyImport_by_the_buyer_shows_in_both_lists()
        {
            var (_, id) = Send();
            var request = Envelope<NotifyImportRequest>(Buyer);
            request.DocumentIdentifier = id;

            var imported = _service.NotifyImport(request);

            Assert.True(imported.Success, Errors(imported.Errors));
            // The import flag is checked in each list's raw JSON response. The entry whose
            // ElectronicId matches must have Imported set to true.
            foreach (var raw in new[] { Inbox().ProviderRawResponse, Outbox().ProviderRawResponse })
                Assert.True((bool)JArray.Parse(raw).Single(i => (string)i["ElectronicId"] == id)["Imported"]);
        }

        [Fact]
        public void GetDocumentElectronicId_finds_the_document_in_both_directions()
        {
            var (number, id) = Send();
            GetDocumentElectronicIdResponse Find(string oib, DocumentDirectionEnum direction)
            {
                var request = Envelope<GetDocumentElectronicIdRequest>(oib);
                request.DocumentId = number;
                request.DocumentIssueDate = IssueDate;
                // The direction is sent as its int value. Incoming lookups also name the seller's
                // tax number, and outgoing lookups leave it null.
                request.DocumentDirection = (int)direction;
                request.SupplierVatNumber = direction == DocumentDirectionEnum.Incoming ? Seller : null;
                return _service.GetDocumentElectronicId(request);
            }

            Assert.Equal(new[] { id }, Find(Seller, DocumentDirectionEnum.Outgoing).ElectronicIds);
            Assert.Equal(new[] { id }, Find(Buyer, DocumentDirectionEnum.Incoming).ElectronicIds);
        }

        [Theory]
        [InlineData(Buyer, true)]
        [InlineData("99999999999", false)]
        public void CheckAmsStatus_answers_from_the_stand_ins_organisations(string vatNumber, bool registered)
        {
            // The caller is the seller and the organisation being checked is VatNumber: the buyer
            // is expected to be registered, and the unknown number is not.
            var request = Envelope<CheckAmsStatusRequest>(Seller);
            request.VatNumber = vatNumber;

            var response = _service.CheckAmsStatus(request);

            Assert.True(response.Success, Errors(response.Errors));
            Assert.Equal(registered, response.IsAmsRegistered);
        }
    }
}
