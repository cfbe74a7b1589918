/*
 * Runs the COM facade against the Test provider type, which answers in-process with no server.
 * Each test builds flat request objects through Envelope, which sets the shared connection
 * properties by reflection, then calls one service method and checks the Success flag, the error
 * codes and the returned fields. Send posts the TestData invoice from Supplier to Buyer and
 * returns the document identifier. The other tests feed that identifier into outbox and inbox
 * queries, document reads, a status change and payment marking. The tax number in the envelope
 * chooses whose mailbox a call reads, so one identifier is looked up once from each side. xUnit
 * creates a new instance of the class for each test, so each test gets its own _service.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging;
using Xunit;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Tests
{
    /// <summary>
    /// The COM facade with the Test provider, as a COM host calls it: flat request objects, UBL as a string.
    /// </summary>
    public class ComTestProviderTests
    {
        /// <summary>
        /// Supplier is the party Send sends as. Buyer is the party whose inbox and status calls are
        /// made with its tax number.
        /// </summary>
        private const string Supplier = "12345678901"; // the supplier of TestData/Invoice.xml, known to the Test provider's Echo
        private const string Buyer = "98765432109";
        /// <summary>
        /// UBL common-basic-components namespace, used to read cbc:ID and cbc:PayableAmount out of
        /// the returned XML.
        /// </summary>
        private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        /// <summary>
        /// Read once from the test output folder. Every Send posts this exact string, so every sent
        /// document carries the same cbc:ID and payable amount.
        /// </summary>
        private static readonly string InvoiceXml = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", "Invoice.xml"));

        /// <summary>
        /// Send and the later reads in a test all go through this one instance.
        /// </summary>
        private readonly ComFiscalizationHR20Service _service = new ComFiscalizationHR20Service();

        // Fills the connection envelope every COM request carries
        private static T Envelope<T>(string taxNumber = Supplier, FiscalizationProviderType providerType = FiscalizationProviderType.Test,
            ProviderAuthenticationTypeEnum authenticationType = ProviderAuthenticationTypeEnum.UsernamePassword,
            string username = "korisnik", string password = "lozinka") where T : new()
        {
            // Setting the properties by name lets one helper serve every request type that has
            // these five properties. If a type lacks one, GetProperty returns null and the
            // SetValue call throws.
            var request = new T();
            var values = new (string, object)[] { ("ProviderType", providerType), ("ProviderAuthenticationType", authenticationType),
                ("OrganizationTaxNumber", taxNumber), ("AuthenticationUsername", username), ("AuthenticationPassword", password) };
            foreach (var (name, value) in values)
                typeof(T).GetProperty(name).SetValue(request, value);
            return request;
        }

        /// <summary>
        /// Joins the errors as "Code: Message" pairs for assertion messages, so a failed Success
        /// check shows why. An empty array gives an empty string.
        /// </summary>
        private static string Errors(Com.Models.FiscalizationError[] errors) => string.Join("; ", errors.Select(e => e.Code + ": " + e.Message));

        /// <summary>
        /// Sends the invoice and fails the calling test right here, with the provider's error text,
        /// if the send is not accepted.
        /// </summary>
        private string Send()
        {
            // BuyerId is the buyer's tax number behind a fixed prefix. The outbox test expects the
            // same prefixed form back as the document's BuyerId.
            var request = Envelope<SendOutgoingDocumentRequest>();
            request.BuyerId = "9934:" + Buyer;
            // This matches the cbc:ID already inside Invoice.xml, which the read-back tests
            // compare against.
            request.SupplierInvoiceId = "7-P1-1";
            request.DocumentXml = InvoiceXml;

            var response = _service.SendOutgoingDocument(request);

            Assert.True(response.Success, Errors(response.Errors));
            return response.DocumentIdentifier;
        }

        [Fact]
        public void ValidateProviderConfiguration_accepts_good_test_provider_settings()
        {
            // The default envelope is complete: Test provider, username and password, and the
            // supplier's tax number.
            var response = _service.ValidateProviderConfiguration(Envelope<ValidateProviderConfigurationRequest>());

            Assert.True(response.Success, Errors(response.Errors));
            // Success alone is not enough here: the response must also carry no error entries.
            Assert.Empty(response.Errors);
        }

        /// <summary>
        /// Each row breaks exactly one setting and expects exactly one error code. Worked cases:
        /// casting 77 to the enum gives a value with no named member, so the result is
        /// UnsupportedProvider. A username of a single space counts as missing. The Fina and
        /// ApiToken rows leave out the certificate and the token, since Envelope never sets them.
        /// </summary>
        [Theory]
        [InlineData(FiscalizationProviderType.Test, ProviderAuthenticationTypeEnum.UsernamePassword, "", "korisnik", "lozinka", "OrganizationTaxNumberMissing")]
        [InlineData((FiscalizationProviderType)77, ProviderAuthenticationTypeEnum.UsernamePassword, Supplier, "korisnik", "lozinka", "UnsupportedProvider")]
        [InlineData(FiscalizationProviderType.Test, ProviderAuthenticationTypeEnum.ApiToken, Supplier, "korisnik", "lozinka", "UnsupportedAuthenticationType")]
        [InlineData(FiscalizationProviderType.Test, ProviderAuthenticationTypeEnum.UsernamePassword, Supplier, " ", "lozinka", "UserNameMissing")]
        [InlineData(FiscalizationProviderType.Test, ProviderAuthenticationTypeEnum.UsernamePassword, Supplier, "korisnik", null, "PasswordMissing")]
        [InlineData(FiscalizationProviderType.MojERacun, ProviderAuthenticationTypeEnum.UsernamePassword, Supplier, "korisnik", "lozinka", "SoftwareIdMissing")]
        [InlineData(FiscalizationProviderType.Fina, ProviderAuthenticationTypeEnum.Certificate, Supplier, null, null, "CertificateMissing")]
        [InlineData(FiscalizationProviderType.LorvodorERacun, ProviderAuthenticationTypeEnum.ApiToken, Supplier, null, null, "ApiTokenMissing")]
        public void ValidateProviderConfiguration_reports_each_missing_or_unsupported_setting(FiscalizationProviderType providerType,
            ProviderAuthenticationTypeEnum authenticationType, string taxNumber, string username, string password, string expectedCode)
        {
            // The parameter order differs from Envelope's signature, so the arguments are passed
            // positionally in Envelope's order.
            var request = Envelope<ValidateProviderConfigurationRequest>(taxNumber, providerType, authenticationType, username, password);

            var response = _service.ValidateProviderConfiguration(request);

            // Comparing the whole code array rejects both extra errors and a missing one.
            Assert.False(response.Success);
            Assert.Equal(new[] { expectedCode }, response.Errors.Select(e => e.Code).ToArray());
        }

        [Fact]
        public void Supported_providers_and_authentication_types_are_listed()
        {
            // The Test entry must offer only UsernamePassword. The global list must come in the
            // order UsernamePassword, Certificate, ApiToken.
            var test = _service.GetProviders().Single(p => p.ProviderType == FiscalizationProviderType.Test);
            var authenticationTypes = _service.GetProviderAuthenticationTypes();

            // The provider list holds exactly five entries.
            Assert.Equal(5, _service.GetProviders().Length);
            Assert.True(test.IsTestProvider);
            Assert.Equal(new[] { ProviderAuthenticationTypeEnum.UsernamePassword }, test.AuthenticationTypes.Select(a => a.Type).ToArray());
            Assert.Equal(new[] { ProviderAuthenticationTypeEnum.UsernamePassword, ProviderAuthenticationTypeEnum.Certificate, ProviderAuthenticationTypeEnum.ApiToken },
                authenticationTypes.Select(a => a.Type).ToArray());
            // The JSON forms are checked only for containing a display name as a quoted string.
            Assert.Contains("\"Test Provider\"", _service.GetProvidersJson());
            Assert.Contains("\"" + authenticationTypes[0].Name + "\"", _service.GetProviderAuthenticationTypesJson());
        }

        /// <summary>
        /// Only a tax number the Test provider knows passes Echo. Any other number gives exactly
        /// one InvalidTaxNumber error. A null expected code stands for success with an empty error
        /// array.
        /// </summary>
        [Theory]
        [InlineData(Supplier, null)]
        [InlineData("11111111111", "InvalidTaxNumber")]
        public void Echo_answers_for_known_organizations_only(string taxNumber, string expectedCode)
        {
            var response = _service.Echo(Envelope<EchoRequest>(taxNumber));

            // Success and an empty error list are both asserted, so a success that still carries
            // errors fails this test.
            Assert.Equal(expectedCode == null, response.Success);
            Assert.Equal(expectedCode == null ? new string[0] : new[] { expectedCode }, response.Errors.Select(e => e.Code).ToArray());
        }

        [Fact]
        public void Sent_document_is_in_the_supplier_outbox_and_the_buyer_inbox()
        {
            // The outbox is queried with the supplier's envelope and the inbox with the buyer's,
            // so one document is seen from both sides.
            var documentId = Send();

            var outbox = _service.QueryOutbox(Envelope<QueryOutboxRequest>());
            var inbox = _service.QueryInbox(Envelope<QueryInboxRequest>(Buyer));

            Assert.True(outbox.Success, Errors(outbox.Errors));
            // Filtering by DocumentId with Single fails the test if the document is missing or
            // listed twice.
            var sent = outbox.Documents.Single(d => d.DocumentId == documentId);
            Assert.Equal("9934:" + Buyer, sent.BuyerId);
            // The amount, the party names and the issue date come from the UBL content, not from
            // the request fields. A freshly sent document has status Received.
            Assert.Equal(125.00m, sent.PayableAmount);
            Assert.Equal(DocumentTypeEnum.Invoice, sent.DocumentType);
            Assert.Equal(DocumentStatusEnum.Received, sent.DocumentStatus);
            Assert.Equal("Kupac j.d.o.o.", sent.BuyerRegistrationName);
            // StartsWith leaves the fraction and offset part of the returned date free.
            Assert.StartsWith("2025-05-15T12:30:00", sent.DocumentIssueDate);
            var received = inbox.Documents.Single(d => d.DocumentId == documentId);
            Assert.Equal("9934:" + Supplier, received.SupplierId);
            Assert.Equal("7-P1-1", received.SupplierDocumentId);
            Assert.Equal("Dobavljač d.o.o.", received.SupplierRegistrationName);
            Assert.StartsWith("2025-05-15T12:30:00", received.DocumentIssueDate);
        }

        [Fact]
        public void Outgoing_and_incoming_document_return_the_sent_xml()
        {
            // The buyer's envelope is needed for the incoming read, because that document sits in
            // the buyer's inbox.
            var documentId = Send();
            var outgoingRequest = Envelope<GetOutgoingDocumentRequest>();
            outgoingRequest.DocumentIdentifier = documentId;
            var incomingRequest = Envelope<GetIncomingDocumentRequest>(Buyer);
            incomingRequest.DocumentIdentifier = documentId;

            var outgoing = _service.GetOutgoingDocument(outgoingRequest);
            var incoming = _service.GetIncomingDocument(incomingRequest);

            Assert.True(outgoing.Success, Errors(outgoing.Errors));
            Assert.True(incoming.Success, Errors(incoming.Errors));
            // Both the current XML and the original XML from each side must parse and carry the
            // sent ID. They must also carry the payable amount written with two decimals.
            foreach (var xml in new[] { outgoing.DocumentXml, outgoing.OriginalDocumentXml, incoming.DocumentXml, incoming.OriginalDocumentXml })
            {
                var root = XDocument.Parse(xml).Root;
                Assert.Equal("7-P1-1", root.Element(Cbc + "ID").Value);
                Assert.Equal("125.00", root.Descendants(Cbc + "PayableAmount").Single().Value);
            }
        }

        [Fact]
        public void Buyer_changes_the_incoming_document_status()
        {
            // The buyer changes the status and passes the document's issue date with the request.
            var documentId = Send();
            var request = Envelope<ChangeIncomingDocumentStatusRequest>(Buyer);
            request.DocumentIdentifier = documentId;
            request.UpdatedDocumentStatus = DocumentStatusEnum.Approved;
            request.DocumentIssueDate = "2025-05-15T12:30:00.000+02:00";
            var getRequest = Envelope<GetIncomingDocumentRequest>(Buyer);
            getRequest.DocumentIdentifier = documentId;

            var response = _service.ChangeIncomingDocumentStatus(request);

            Assert.True(response.Success, Errors(response.Errors));
            // The status is read back through a separate GetIncomingDocument call, so the change
            // must be stored by the provider, not only echoed in the response.
            Assert.Equal(DocumentStatusEnum.Approved, _service.GetIncomingDocument(getRequest).DocumentStatus);
        }

        /// <summary>
        /// The invoice total is 125.00. Paying 50.00 gives PaymentPartiallyFulfilled and paying
        /// 125.00 gives PaymentFulfilled. Paying 200.00 exceeds the total, so it fails with
        /// InvalidAmount and the status stays Received.
        /// </summary>
        [Theory]
        [InlineData(50.00, null, DocumentStatusEnum.PaymentPartiallyFulfilled)]
        [InlineData(125.00, null, DocumentStatusEnum.PaymentFulfilled)]
        [InlineData(200.00, "InvalidAmount", DocumentStatusEnum.Received)]
        public void MarkInvoiceAsPaid_sets_partial_or_full_payment(double paidAmount, string expectedCode, DocumentStatusEnum expectedStatus)
        {
            var documentId = Send();
            var request = Envelope<MarkInvoiceAsPaidRequest>();
            request.DocumentIdentifier = documentId;
            // Attribute arguments cannot be decimal in C#, so the amount arrives as a double and
            // is cast here.
            request.PaidAmount = (decimal)paidAmount;
            request.PaymentDate = "2025-05-20T10:00:00.000+02:00";
            request.DocumentIssueDate = "2025-05-15T12:30:00.000+02:00";
            var getRequest = Envelope<GetOutgoingDocumentRequest>();
            getRequest.DocumentIdentifier = documentId;

            var response = _service.MarkInvoiceAsPaid(request);

            Assert.Equal(expectedCode == null, response.Success);
            Assert.Equal(expectedCode == null ? new string[0] : new[] { expectedCode }, response.Errors.Select(e => e.Code).ToArray());
            // The status is read back in every row, which shows that a rejected payment leaves the
            // document unchanged.
            Assert.Equal(expectedStatus, _service.GetOutgoingDocument(getRequest).DocumentStatus);
        }

        [Fact]
        public void Unknown_document_answers_with_the_provider_error_code()
        {
            // A fresh Guid was never issued as a document identifier, so the lookup must fail.
            var request = Envelope<GetIncomingDocumentRequest>(Buyer);
            request.DocumentIdentifier = Guid.NewGuid().ToString();

            var response = _service.GetIncomingDocument(request);

            // The failure must give the single DocumentNotFound code and no XML.
            Assert.False(response.Success);
            Assert.Equal("DocumentNotFound", response.Errors.Single().Code);
            Assert.Null(response.DocumentXml);
        }

        [Fact]
        public void Older_ComFiscalization20Service_sends_and_reads_back_a_document()
        {
            // The older facade class takes the same request types. It must send and read back by
            // the identifier it returned. No SupplierInvoiceId is set, so the cbc:ID read back
            // comes from the UBL itself.
            var service = new ComFiscalization20Service();
            var sendRequest = Envelope<SendOutgoingDocumentRequest>();
            sendRequest.BuyerId = "9934:" + Buyer;
            sendRequest.DocumentXml = InvoiceXml;

            var sent = service.SendOutgoingDocument(sendRequest);
            var getRequest = Envelope<GetOutgoingDocumentRequest>();
            getRequest.DocumentIdentifier = sent.DocumentIdentifier;
            var outgoing = service.GetOutgoingDocument(getRequest);

            // Both results are asserted only after both calls, so a failed send shows up as
            // sent.Success rather than as a lookup error.
            Assert.True(sent.Success, Errors(sent.Errors));
            Assert.True(outgoing.Success, Errors(outgoing.Errors));
            Assert.Equal("7-P1-1", XDocument.Parse(outgoing.DocumentXml).Root.Element(Cbc + "ID").Value);
        }
    }
}
