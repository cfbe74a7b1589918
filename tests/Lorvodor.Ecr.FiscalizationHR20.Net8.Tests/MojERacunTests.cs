/*
 * Runs Fiscalization20HRService end to end over HTTP with the moj-eRačun provider, logging in a
 * seller and a buyer by username and password against one provider server. Send creates a uniquely
 * numbered invoice as the seller. The Inbox, Outbox and Statuses helpers read it back from both
 * sides, so each test can check what each party sees after a call. StatusChange and Pay build the
 * buyer's status-change request and the seller's payment request with fixed dates, and later
 * assertions compare reported dates against them. Several tests also inspect the raw JSON
 * exchanged with the provider, and some check that malformed identifiers are refused before any
 * request is sent.
 */
using System;
using System.Linq;
using System.Net.Http;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lorvodor.Ecr.FiscalizationHR20.Net8.Tests
{
    /// <summary>The moj-eRačun provider through Fiscalization20HRService against the stand-in server (stubs/ProviderServer) that run-tests.sh starts.</summary>
    public class MojERacunTests
    {
        /// <summary>
        /// Settings gives the seller's OIB its own username and logs any other OIB in as the buyer.
        /// NotInAms serves as a supplier or VAT number that should match nothing.
        /// </summary>
        private const string Seller = "66238130370", Buyer = "56723183815", NotInAms = "99999999999";
        /// <summary>
        /// No API path is appended here: the provider receives the server root, or a local loopback
        /// address when the variable is unset.
        /// </summary>
        private static readonly string ApiUrl = Environment.GetEnvironmentVariable("PROVIDER_SERVER_URL") ?? "http://127.0.0.1:5599";
        private readonly Fiscalization20HRService _service = new Fiscalization20HRService(new HttpClient());

        /// <summary>
        /// The password defaults to the username followed by "-lozinka". Passing a different
        /// password is how the refused Echo is produced.
        /// </summary>
        private static FiscalizationProviderSettings Settings(string oib, string password = null)
        {
            var settings = new FiscalizationProviderSettings { ProviderType = FiscalizationProviderType.MojERacun, ProviderAuthenticationType = ProviderAuthenticationTypeEnum.UsernamePassword, IsProduction = false, SoftwareId = "Test-ERP" };
            settings.Organization.TaxNumber = oib;
            settings.Authentication.Username = oib == Seller ? "dobavljac" : "kupac";
            settings.Authentication.Password = password ?? settings.Authentication.Username + "-lozinka";
            // The custom URL key points the provider at the test server instead of its default
            // endpoint.
            settings.ProviderCustomConfiguration["MerEInvoice.CustomApiUrl"] = ApiUrl;
            return settings;
        }

        /// <summary>
        /// Builds one UBL party block: the OIB is the endpoint id and, with an HR prefix, the tax
        /// CompanyID. Role names the enclosing element, so the same helper builds both supplier and
        /// customer.
        /// </summary>
        private static string Party(string role, string oib, string name) =>
            $"<cac:{role}><cac:Party><cbc:EndpointID schemeID=\"9934\">{oib}</cbc:EndpointID>" +
            $"<cac:PartyTaxScheme><cbc:CompanyID>HR{oib}</cbc:CompanyID><cac:TaxScheme><cbc:ID>VAT</cbc:ID></cac:TaxScheme></cac:PartyTaxScheme>" +
            $"<cac:PartyLegalEntity><cbc:RegistrationName>{name}</cbc:RegistrationName></cac:PartyLegalEntity></cac:Party></cac:{role}>";

        /// <summary>
        /// The number, the issue date and time, the party names and the 125.00 EUR total in this
        /// UBL are the values the list, payment and lookup tests check against.
        /// </summary>
        private static ElectronicDocument Invoice(string number) => new ElectronicDocument(
            "<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\" xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\" xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\">" +
            $"<cbc:ID>{number}</cbc:ID><cbc:IssueDate>2025-05-15</cbc:IssueDate><cbc:IssueTime>12:30:00</cbc:IssueTime><cbc:InvoiceTypeCode>380</cbc:InvoiceTypeCode><cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>" +
            Party("AccountingSupplierParty", Seller, "Dobavljač d.o.o.") + Party("AccountingCustomerParty", Buyer, "Kupac d.o.o.") +
            "<cac:LegalMonetaryTotal><cbc:PayableAmount currencyID=\"EUR\">125.00</cbc:PayableAmount></cac:LegalMonetaryTotal></Invoice>");

        /// <summary>
        /// Joins every error as "code: message", so a failed assertion shows why the call failed.
        /// </summary>
        private static string Errors(FiscalizationResponseBase response) => string.Join("; ", response.Errors.Select(e => e.Code + ": " + e.Message));

        /// <summary>Seller sends a new invoice; returns its number and the provider's document id.</summary>
        private (string Number, SendOutgoingDocumentResponse Sent) Send()
        {
            // "MER-" plus ten GUID hex characters keeps invoice numbers distinct across tests and
            // runs, which the number-based electronic id lookup depends on.
            var number = "MER-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var sent = _service.SendOutgoingDocument(new SendOutgoingDocumentRequest { ProviderSettings = Settings(Seller), Document = Invoice(number) });
            Assert.True(sent.Success, Errors(sent));
            return (number, sent);
        }

        /// <summary>
        /// Lists the buyer's inbox from midnight today to one minute after now, which covers
        /// documents sent during the test.
        /// </summary>
        private QueryInboxResponse Inbox() =>
            _service.QueryInbox(new QueryInboxRequest { ProviderSettings = Settings(Buyer), DateFrom = DateTime.Today, DateTo = DateTime.Now.AddMinutes(1) });

        /// <summary>
        /// Lists the seller's outbox over the same window as Inbox.
        /// </summary>
        private QueryOutboxResponse Outbox() =>
            _service.QueryOutbox(new QueryOutboxRequest { ProviderSettings = Settings(Seller), DateFrom = DateTime.Today, DateTo = DateTime.Now.AddMinutes(1) });

        /// <summary>
        /// Returns the document's status as the buyer sees it, then as the seller sees it. Single
        /// fails if the document is missing or listed twice on either side.
        /// </summary>
        private (DocumentStatusEnum Inbox, DocumentStatusEnum Outbox) Statuses(string id) =>
            (Inbox().Documents.Single(d => d.DocumentId == id).DocumentStatus, Outbox().Documents.Single(d => d.DocumentId == id).DocumentStatus);

        /// <summary>
        /// Builds a request made with the buyer's credentials, with reason code and note set
        /// whatever the status. Its fixed StatusChangeDate is what the rejection report date is
        /// later compared against.
        /// </summary>
        private ChangeIncomingDocumentStatusRequest StatusChange(string id, DocumentStatusEnum status) => new ChangeIncomingDocumentStatusRequest
        {
            ProviderSettings = Settings(Buyer), DocumentIdentifier = id, UpdatedDocumentStatus = status, StatusChangeDate = new DateTime(2025, 5, 21, 9, 0, 0), ReasonCode = "N", Note = "Pogrešan iznos",
        };

        /// <summary>
        /// Builds a payment made with the seller's credentials. Its fixed PaymentDate is what the
        /// outgoing fisk status later reports as the payment report date.
        /// </summary>
        private MarkInvoiceAsPaidResponse Pay(string id, decimal amount) => _service.MarkInvoiceAsPaid(new MarkInvoiceAsPaidRequest
        {
            ProviderSettings = Settings(Seller), DocumentIdentifier = id, PaymentDate = new DateTime(2025, 5, 20, 10, 0, 0), PaymentMethod = "T", PaidAmount = amount,
        });

        [Fact]
        public void Echo_succeeds_with_the_right_password_and_reports_the_refusal_of_a_wrong_one()
        {
            Assert.True(_service.Echo(new EchoRequest { ProviderSettings = Settings(Seller) }).Success);

            // A wrong password comes back as a single HttpRequestFailed error whose message
            // carries the server's refusal text.
            var refused = _service.Echo(new EchoRequest { ProviderSettings = Settings(Seller, "kriva-lozinka") });
            Assert.False(refused.Success);
            Assert.Equal("HttpRequestFailed", refused.Errors.Single().Code);
            Assert.Contains("Invalid username, password", refused.Errors.Single().Message);
        }

        [Fact]
        public void SendOutgoingDocument_is_listed_in_the_sellers_outbox_and_the_buyers_inbox()
        {
            var (number, sent) = Send();

            var outbox = Outbox().Documents.Single(d => d.DocumentId == sent.DocumentIdentifier);
            // The outbox lists the buyer's id and name, the Invoice type, and an issue date built
            // from the UBL date and time.
            Assert.Equal((number, Buyer, "Kupac d.o.o.", DocumentTypeEnum.Invoice, DocumentStatusEnum.Received, new DateTime(2025, 5, 15, 12, 30, 0)),
                (outbox.SupplierDocumentId, outbox.BuyerId, outbox.BuyerRegistrationName, outbox.DocumentType, outbox.DocumentStatus, outbox.DocumentIssueDate));
            var inbox = Inbox().Documents.Single(d => d.DocumentId == sent.DocumentIdentifier);
            // A document the buyer has not fetched is flagged as new and has provider status id
            // "30".
            Assert.Equal((number, Seller, "Dobavljač d.o.o.", DocumentStatusEnum.Received, true, "30"),
                (inbox.SupplierDocumentId, inbox.SupplierId, inbox.SupplierRegistrationName, inbox.DocumentStatus, inbox.IsNewDocument, inbox.ProviderStatusId));
        }

        [Fact]
        public void GetIncomingDocument_and_GetOutgoingDocument_return_the_UBL_that_was_sent_and_check_the_identifier_locally()
        {
            var (number, sent) = Send();
            // The send's raw request is JSON, and its File property holds the UBL text that both
            // fetches are expected to return.
            var file = (string)JObject.Parse(sent.ProviderRawRequest)["File"];

            var incoming = _service.GetIncomingDocument(new GetIncomingDocumentRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = sent.DocumentIdentifier });
            var outgoing = _service.GetOutgoingDocument(new GetOutgoingDocumentRequest { ProviderSettings = Settings(Seller), DocumentIdentifier = sent.DocumentIdentifier });

            Assert.True(incoming.Success && outgoing.Success, Errors(incoming) + Errors(outgoing));
            Assert.Equal((file, file), (incoming.OriginalXmlDocument, outgoing.OriginalXmlDocument));
            Assert.Equal(number, incoming.Document.Invoice.ID.Value);
            var fetched = Inbox().Documents.Single(d => d.DocumentId == sent.DocumentIdentifier);
            // After the buyer's fetch the inbox item becomes ReceivingConfirmed and no longer new,
            // and its provider status id changes from "30" to "40".
            Assert.Equal((DocumentStatusEnum.ReceivingConfirmed, false, "40"), (fetched.DocumentStatus, fetched.IsNewDocument, fetched.ProviderStatusId));

            // A non-numeric identifier is refused locally with InvalidDocumentIdentifier, so
            // nothing is sent and ProviderRawRequest stays null.
            var notANumber = _service.GetIncomingDocument(new GetIncomingDocumentRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = "MER-1" });
            Assert.Equal("InvalidDocumentIdentifier", notANumber.Errors.Single().Code);
            Assert.Null(notANumber.ProviderRawRequest);
        }

        [Fact]
        public void ChangeIncomingDocumentStatus_rejects_and_both_sides_see_the_rejection()
        {
            var (_, sent) = Send();

            var rejected = _service.ChangeIncomingDocumentStatus(StatusChange(sent.DocumentIdentifier, DocumentStatusEnum.Rejected));

            Assert.True(rejected.Success, Errors(rejected));
            // Both sides see Rejected, and the seller's outbox carries the note the buyer gave.
            Assert.Equal((DocumentStatusEnum.Rejected, DocumentStatusEnum.Rejected), Statuses(sent.DocumentIdentifier));
            Assert.Equal("Pogrešan iznos", Outbox().Documents.Single(d => d.DocumentId == sent.DocumentIdentifier).Note);
            // Rejecting a second time is refused by the provider and reported as
            // ChangeIncomingDocumentStatusFailed with the server's message.
            var again = _service.ChangeIncomingDocumentStatus(StatusChange(sent.DocumentIdentifier, DocumentStatusEnum.Rejected));
            Assert.Equal("ChangeIncomingDocumentStatusFailed", again.Errors.Single().Code);
            Assert.Contains("already Rejected", again.Errors.Single().Message);
        }

        /// <summary>
        /// Each case pairs a status with the StatusId value the request sent to the provider must
        /// contain. Rejected is covered by the rejection test instead.
        /// </summary>
        [Theory]
        [InlineData(DocumentStatusEnum.ReceivingConfirmed, "\"StatusId\":4")]
        [InlineData(DocumentStatusEnum.Approved, "\"StatusId\":0")]
        [InlineData(DocumentStatusEnum.PaymentFulfilled, "\"StatusId\":2")]
        [InlineData(DocumentStatusEnum.PaymentPartiallyFulfilled, "\"StatusId\":3")]
        public void ChangeIncomingDocumentStatus_sets_the_process_status_both_sides_see(DocumentStatusEnum status, string statusId)
        {
            var (_, sent) = Send();

            var changed = _service.ChangeIncomingDocumentStatus(StatusChange(sent.DocumentIdentifier, status));

            Assert.True(changed.Success, Errors(changed));
            Assert.Contains(statusId, changed.ProviderRawRequest);
            // The status the buyer set is what both the inbox and the outbox then report.
            Assert.Equal((status, status), Statuses(sent.DocumentIdentifier));
        }

        [Fact]
        public void ChangeIncomingDocumentStatus_checks_the_identifier_locally_and_the_seller_may_not_change_it()
        {
            var (_, sent) = Send();

            // The malformed identifier fails locally with no raw request. The seller's attempt
            // reaches the provider and is refused there, so it comes back as HttpRequestFailed.
            var notANumber = _service.ChangeIncomingDocumentStatus(StatusChange("MER-1", DocumentStatusEnum.Approved));
            var request = StatusChange(sent.DocumentIdentifier, DocumentStatusEnum.Approved);
            // Only the credentials change from the buyer's to the seller's, so the refusal depends
            // on who makes the call.
            request.ProviderSettings = Settings(Seller);
            var bySeller = _service.ChangeIncomingDocumentStatus(request);

            Assert.Equal(("InvalidDocumentIdentifier", null), (notANumber.Errors.Single().Code, notANumber.ProviderRawRequest));
            Assert.Equal("HttpRequestFailed", bySeller.Errors.Single().Code);
            Assert.Contains("Only the buyer", bySeller.Errors.Single().Message);
        }

        [Fact]
        public void MarkInvoiceAsPaid_partly_then_fully_shows_on_both_sides_and_refuses_more_than_is_owed()
        {
            var (_, sent) = Send();

            // The invoice owes 125. Paying 25 leaves 100 owed, so both sides show
            // PaymentPartiallyFulfilled.
            Assert.True(Pay(sent.DocumentIdentifier, 25m).Success);
            Assert.Equal((DocumentStatusEnum.PaymentPartiallyFulfilled, DocumentStatusEnum.PaymentPartiallyFulfilled), Statuses(sent.DocumentIdentifier));
            // Sent while 100 is still owed, so 200 is refused. Its result is checked only after
            // the final payment, so the calls run in the order 25, 200, 100.
            var tooMuch = Pay(sent.DocumentIdentifier, 200m);
            // This payment covers the remaining 100 and settles the invoice.
            Assert.True(Pay(sent.DocumentIdentifier, 100m).Success);

            Assert.Equal((DocumentStatusEnum.PaymentFulfilled, DocumentStatusEnum.PaymentFulfilled), Statuses(sent.DocumentIdentifier));
            Assert.Equal("MarkInvoiceAsPaidFailed", tooMuch.Errors.Single().Code);
            Assert.Contains("at most 100", tooMuch.Errors.Single().Message);
        }

        [Fact]
        public void NotifyImport_by_the_buyer_shows_in_both_lists_and_is_refused_to_the_seller()
        {
            var (_, sent) = Send();
            // Reads this document's Imported flag from a raw list response, which is a JSON array
            // of items keyed by ElectronicId.
            bool Imported(string raw) => (bool)JArray.Parse(raw).Single(i => (string)i["ElectronicId"] == sent.DocumentIdentifier)["Imported"];
            Assert.False(Imported(Inbox().ProviderRawResponse));

            var imported = _service.NotifyImport(new NotifyImportRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = sent.DocumentIdentifier });
            // The seller's import notice is sent after the buyer's and is refused by the provider.
            var bySeller = _service.NotifyImport(new NotifyImportRequest { ProviderSettings = Settings(Seller), DocumentIdentifier = sent.DocumentIdentifier });

            Assert.True(imported.Success, Errors(imported));
            // The buyer's import notice becomes visible in both the buyer's and the seller's raw
            // lists.
            Assert.True(Imported(Inbox().ProviderRawResponse) && Imported(Outbox().ProviderRawResponse));
            Assert.Equal("HttpRequestFailed", bySeller.Errors.Single().Code);
        }

        [Fact]
        public void GetDocumentElectronicId_finds_the_document_by_number_and_year_in_both_directions()
        {
            var (number, sent) = Send();
            // Looks up this invoice number as the party with the given OIB, in the given direction
            // and issue year, optionally limited to one supplier.
            GetDocumentElectronicIdResponse Find(string oib, DocumentDirectionEnum direction, int year, string supplier = null) => _service.GetDocumentElectronicId(new GetDocumentElectronicIdRequest
            {
                ProviderSettings = Settings(oib), DocumentId = number, DocumentIssueDate = new DateTime(year, 5, 15), DocumentDirection = direction, SupplierVatNumber = supplier,
            });

            Assert.Equal(new[] { sent.DocumentIdentifier }, Find(Seller, DocumentDirectionEnum.Outgoing, 2025).ElectronicIds);
            Assert.Equal(new[] { sent.DocumentIdentifier }, Find(Buyer, DocumentDirectionEnum.Incoming, 2025, Seller).ElectronicIds);
            // A supplier that does not match, or the wrong year, gives an empty id list.
            Assert.Empty(Find(Buyer, DocumentDirectionEnum.Incoming, 2025, NotInAms).ElectronicIds);
            Assert.Empty(Find(Seller, DocumentDirectionEnum.Outgoing, 2024).ElectronicIds);
        }

        [Fact]
        public void CheckAmsStatus_answers_from_the_stand_ins_organisations()
        {
            // Buyer is one of the server's organisations, so it is reported as registered.
            // NotInAms gives a successful response with IsAmsRegistered set to false.
            var registered = _service.CheckAmsStatus(new CheckAmsStatusRequest { ProviderSettings = Settings(Seller), VatNumber = Buyer });
            var notRegistered = _service.CheckAmsStatus(new CheckAmsStatusRequest { ProviderSettings = Settings(Seller), VatNumber = NotInAms });

            Assert.True(registered.Success && registered.IsAmsRegistered);
            Assert.True(notRegistered.Success);
            Assert.False(notRegistered.IsAmsRegistered);
        }

        [Fact]
        public void GetOutgoingDocumentFiskStatus_shows_fiscalization_delivery_and_payment_each_with_its_own_date()
        {
            var (_, sent) = Send();
            var request = new GetOutgoingDocumentFiskStatusRequest { ProviderSettings = Settings(Seller), DocumentIdentifier = sent.DocumentIdentifier };
            var before = _service.GetOutgoingDocumentFiskStatus(request);
            // The buyer's fetch is what the delivery report reflects, and the full payment is what
            // the payment report reflects. These are the only two differences between before and
            // after.
            _service.GetIncomingDocument(new GetIncomingDocumentRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = sent.DocumentIdentifier });
            Pay(sent.DocumentIdentifier, 125m);

            var after = _service.GetOutgoingDocumentFiskStatus(request);

            Assert.True(before.Success && after.Success, Errors(before) + Errors(after));
            // Before the fetch and the payment, only the fiscalization itself has a status.
            Assert.Equal((FiscalizationStatusEnum.Successful, FiscalizationStatusEnum.None, FiscalizationStatusEnum.None), (before.Fiscalization.Status, before.DeliveryReport.Status, before.PaymentReport.Status));
            Assert.Equal((sent.DocumentIdentifier, FiscalizationStatusEnum.Successful, FiscalizationStatusEnum.Successful, FiscalizationStatusEnum.Successful),
                (after.DocumentIdentifier, after.Fiscalization.Status, after.DeliveryReport.Status, after.PaymentReport.Status));
            // The payment report date is Pay's PaymentDate, and the later events leave the
            // fiscalization date unchanged.
            Assert.Equal(new DateTime(2025, 5, 20, 10, 0, 0), after.PaymentReport.FiscalizationDate);
            Assert.Equal(before.Fiscalization.FiscalizationDate, after.Fiscalization.FiscalizationDate);
            // The same request made with the buyer's credentials is refused by the provider.
            Assert.Equal("HttpRequestFailed", _service.GetOutgoingDocumentFiskStatus(new GetOutgoingDocumentFiskStatusRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = sent.DocumentIdentifier }).Errors.Single().Code);
        }

        [Fact]
        public void GetIncomingDocumentFiskStatus_shows_the_rejection()
        {
            var (_, sent) = Send();
            var request = new GetIncomingDocumentFiskStatusRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = sent.DocumentIdentifier };
            var before = _service.GetIncomingDocumentFiskStatus(request);
            // The rejection uses StatusChange's fixed date, which the rejection report then shows.
            _service.ChangeIncomingDocumentStatus(StatusChange(sent.DocumentIdentifier, DocumentStatusEnum.Rejected));

            var after = _service.GetIncomingDocumentFiskStatus(request);

            Assert.True(before.Success && after.Success, Errors(before) + Errors(after));
            // Before the rejection there is no rejection report.
            Assert.Equal(FiscalizationStatusEnum.None, before.RejectionReport.Status);
            Assert.Equal((sent.DocumentIdentifier, FiscalizationStatusEnum.Successful, FiscalizationStatusEnum.Successful, new DateTime(2025, 5, 21, 9, 0, 0)),
                (after.DocumentIdentifier, after.Fiscalization.Status, after.RejectionReport.Status, after.RejectionReport.FiscalizationDate));
        }

        [Fact]
        public void Calls_moj_eRacun_does_not_offer_are_not_supported()
        {
            var settings = Settings(Seller);
            // Each request carries little beyond the settings, and each call is still expected to
            // return exactly one OperationNotSupported error.
            var responses = new FiscalizationResponseBase[]
            {
                _service.RegisterOrganization(new RegisterOrganizationRequest { ProviderSettings = settings }),
                _service.GetApiUsageInfo(new GetApiUsageInfoRequest { ProviderSettings = settings }),
                _service.FindOrganizationByVatNumber(new FindOrganizationByVatNumberRequest { ProviderSettings = settings, VatNumber = Buyer }),
                _service.CreateOrganizationUser(new CreateOrganizationUserRequest { ProviderSettings = settings }),
                _service.GenerateOrganizationApiKey(new GenerateOrganizationApiKeyRequest { ProviderSettings = settings }),
                _service.ReportUndeliveredDocument(new ReportUndeliveredDocumentRequest { ProviderSettings = settings }),
                _service.GetDocumentVisualization(new GetDocumentVisualizationRequest { ProviderSettings = settings }),
            };

            Assert.All(responses, r => Assert.Equal("OperationNotSupported", r.Errors.Single().Code));
        }
    }
}
