/*
 * Runs Fiscalization20HRService with the FINA provider and certificate authentication. The
 * signing, sending and receiving services are all directed to the provider server named by
 * PROVIDER_SERVER_URL. Send builds the template UBL with a fresh number, posts it as the supplier
 * and returns both the service id and that number. Tests then read or change the document through
 * the buyer's settings (inbox, incoming) or the supplier's settings (outbox, outgoing). Inbox and
 * outbox items are found here by document id rather than by a date window. Several tests change
 * the status on the server and read it back afterwards, so the order of calls inside a test
 * decides what the assertions see.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Xunit;

namespace Lorvodor.Ecr.FiscalizationHR20.Net8.Tests
{
    // Fiscalization20HRService with the FINA provider against the stand-in server (stubs/ProviderServer, PROVIDER_SERVER_URL):
    // SOAP with WS-Security to the send and receive services, the UBL signed by the stand-in signing service.
    public class FinaTests
    {
        /// <summary>
        /// These tax numbers replace the template's placeholder supplier and buyer numbers, and
        /// each selects the organisation used in Settings.
        /// </summary>
        private const string Supplier = "66238130370"; // organisations of stubs/ProviderServer/organizations.json
        private const string Buyer = "56723183815";
        /// <summary>
        /// UBL basic components hold the invoice ID and PayableAmount, which the tests read back.
        /// </summary>
        private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        /// <summary>
        /// UBL extensions are where the signed document carries its signature.
        /// </summary>
        private static readonly XNamespace Ext = "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";
        /// <summary>
        /// The XML-DSig namespace is used to find the Signature element inside the last UBL
        /// extension.
        /// </summary>
        private static readonly XNamespace Ds = "http://www.w3.org/2000/09/xmldsig#";
        private static readonly string Server = Environment.GetEnvironmentVariable("PROVIDER_SERVER_URL") ?? "http://127.0.0.1:5599";
        /// <summary>
        /// The PKCS#12 file is loaded once and shared by every Settings call. It is loaded as
        /// exportable, with its password given here and again in the settings.
        /// </summary>
        private static readonly X509Certificate2 Certificate = X509CertificateLoader.LoadPkcs12(
            Convert.FromBase64String(Convert.ToBase64String(File.ReadAllBytes(TestData("fina-test.pfx")))), "fina-test", X509KeyStorageFlags.Exportable);

        /// <summary>
        /// Each test instance builds its own HttpClient and service.
        /// </summary>
        private readonly Fiscalization20HRService _service = new Fiscalization20HRService(new HttpClient());

        private static string TestData(string name) => Path.Combine(AppContext.BaseDirectory, "TestData", name);

        /// <summary>
        /// The three URL keys direct signing, sending and receiving to paths on the server.
        /// Authentication uses the shared certificate and its password rather than a token.
        /// </summary>
        private static FiscalizationProviderSettings Settings(string taxNumber)
        {
            var settings = new FiscalizationProviderSettings
            {
                ProviderType = FiscalizationProviderType.Fina,
                ProviderAuthenticationType = ProviderAuthenticationTypeEnum.Certificate,
                IsProduction = false,
                ProviderCustomConfiguration = new Dictionary<string, string>
                {
                    ["Fina.SignService.Url"] = Server + "/api/ubl/sign-document",
                    ["Fina.SendService.Url"] = Server + "/SendB2BOutgoingInvoicePKIWebService/services/SendB2BOutgoingInvoicePKIWebService",
                    ["Fina.ReceiveService.Url"] = Server + "/B2BFinaInvoiceWebService/services/B2BFinaInvoiceWebService",
                }
            };
            settings.Organization.TaxNumber = taxNumber;
            settings.Authentication.Certificate = Certificate;
            settings.Authentication.CertificatePassword = "fina-test";
            return settings;
        }

        // The test UBL from the supplier to the buyer, with a number of its own
        private static ElectronicDocument Document(string number, string file = "Invoice.xml")
        {
            // The placeholder tax numbers are replaced first. The root cbc:ID is then overwritten
            // with the given number, so the same number and file always give the same XML, which
            // the content comparison in the signing test relies on.
            var xml = XDocument.Parse(File.ReadAllText(TestData(file)).Replace("12345678901", Supplier).Replace("98765432109", Buyer));
            xml.Root.Element(Cbc + "ID").Value = number;
            return new ElectronicDocument(xml.ToString());
        }

        private static string Errors(FiscalizationResponseBase response) => string.Join("; ", response.Errors.Select(e => e.Code + ": " + e.Message));

        /// <summary>
        /// Each call makes its own "F8-" number from ten hex digits of a new GUID, so one test can
        /// send several distinct documents.
        /// </summary>
        private (string Id, string Number) Send(string file = "Invoice.xml")
        {
            var number = "F8-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // Unlike the ePoslovanje tests, supplier, buyer and invoice number are passed
            // explicitly beside the document.
            var response = _service.SendOutgoingDocument(new SendOutgoingDocumentRequest
            {
                ProviderSettings = Settings(Supplier),
                SupplierId = Supplier,
                SupplierInvoiceId = number,
                BuyerId = Buyer,
                Document = Document(number, file)
            });
            Assert.True(response.Success, Errors(response));
            return (response.DocumentIdentifier, number);
        }

        /// <summary>
        /// The buyer's inbox is queried for this one id, and Single fails unless exactly one entry
        /// comes back.
        /// </summary>
        private InboxDocumentListItem Incoming(string id) =>
            _service.QueryInbox(new QueryInboxRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = id }).Documents.Single();

        /// <summary>
        /// The same lookup as Incoming, but through the supplier's outbox.
        /// </summary>
        private OutboxDocumentListItem Outgoing(string id) =>
            _service.QueryOutbox(new QueryOutboxRequest { ProviderSettings = Settings(Supplier), DocumentIdentifier = id }).Documents.Single();

        [Theory]
        [InlineData(Supplier, null)]
        [InlineData("11111111111", "EchoNotAccepted")]
        public void Echo_is_accepted_for_a_known_organisation_only(string taxNumber, string expectedCode)
        {
            var response = _service.Echo(new EchoRequest { ProviderSettings = Settings(taxNumber) });

            Assert.Equal(expectedCode == null, response.Success);
            // A known organisation gives an empty error list, and an unknown one gives exactly the
            // single code EchoNotAccepted.
            Assert.Equal(expectedCode == null ? new string[0] : new[] { expectedCode }, response.Errors.Select(e => e.Code).ToArray());
        }

        [Theory]
        [InlineData("Invoice.xml", DocumentTypeEnum.Invoice)]
        [InlineData("CreditNote.xml", DocumentTypeEnum.CreditNote)]
        public void Sent_document_arrives_signed_and_both_sides_read_the_same_content(string file, DocumentTypeEnum type)
        {
            var (id, number) = Send(file);

            var incoming = _service.GetIncomingDocument(new GetIncomingDocumentRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = id });
            var outgoing = _service.GetOutgoingDocument(new GetOutgoingDocumentRequest { ProviderSettings = Settings(Supplier), DocumentIdentifier = id });

            Assert.True(incoming.Success, Errors(incoming));
            Assert.True(outgoing.Success, Errors(outgoing));
            // Both sides return identical raw XML, so the buyer receives exactly what was stored
            // for the supplier.
            Assert.Equal(incoming.OriginalXmlDocument, outgoing.OriginalXmlDocument);
            var received = XDocument.Parse(incoming.OriginalXmlDocument).Root;
            // The expected values come from rebuilding the same document locally, because the
            // received XML also contains the added signature.
            var sent = XDocument.Parse(Document(number, file).SerializeToXmlString()).Root;
            Assert.Equal(number, received.Element(Cbc + "ID").Value);
            Assert.Equal(sent.Descendants(Cbc + "PayableAmount").Single().Value, received.Descendants(Cbc + "PayableAmount").Single().Value);
            // The last UBL extension must hold exactly one ds:Signature, which shows the document
            // was signed on its way through.
            Assert.Single(received.Element(Ext + "UBLExtensions").Elements(Ext + "UBLExtension").Last().Descendants(Ds + "Signature"));
            Assert.Equal(new[] { type, type }, new[] { incoming.Document.DocumentType, outgoing.Document.DocumentType });
            // A freshly received document reads as Received from the buyer's side.
            Assert.Equal((id, DocumentStatusEnum.Received), (incoming.DocumentIdentifier, incoming.DocumentStatus));
        }

        [Fact]
        public void QueryInbox_and_QueryOutbox_filter_by_dates_status_and_document_id()
        {
            var (id, number) = Send();
            // The window is ten minutes around the current time, not around the issue date, yet
            // the filtered outbox query still finds the document just sent.
            var from = DateTime.Now.AddMinutes(-5);
            var to = DateTime.Now.AddMinutes(5);

            var outbox = _service.QueryOutbox(new QueryOutboxRequest { ProviderSettings = Settings(Supplier), DateFrom = from, DateTo = to, DocumentStatus = DocumentStatusEnum.Received });
            var rejected = _service.QueryInbox(new QueryInboxRequest { ProviderSettings = Settings(Buyer), DateFrom = from, DateTo = to, DocumentStatus = DocumentStatusEnum.Rejected });
            var inboxItem = Incoming(id);

            Assert.True(outbox.Success, Errors(outbox));
            var sent = outbox.Documents.Single(d => d.DocumentId == id);
            // FINA reports parties as "9934:" followed by the tax number, unlike the "HR" prefix
            // seen with ePoslovanje.
            Assert.Equal(("9934:" + Buyer, number, 125.00m, DocumentStatusEnum.Received), (sent.BuyerId, sent.SupplierDocumentId, sent.PayableAmount, sent.DocumentStatus));
            Assert.True(rejected.Success, Errors(rejected));
            // The Rejected filter must leave out the document, which is still Received.
            Assert.DoesNotContain(rejected.Documents, d => d.DocumentId == id);
            Assert.Equal(("9934:" + Supplier, number, "EUR", new DateTime(2025, 5, 15)), (inboxItem.SupplierId, inboxItem.SupplierDocumentId, inboxItem.Currency, inboxItem.DocumentIssueDate));
        }

        /// <summary>
        /// Reason codes map U to VAT_REASON, N to NOT_VAT_REASON and X to OTHER_REASON. Approving
        /// without a reason leaves the reason code null.
        /// </summary>
        [Theory]
        [InlineData(DocumentStatusEnum.Rejected, "U", "VAT_REASON")]
        [InlineData(DocumentStatusEnum.Rejected, "N", "NOT_VAT_REASON")]
        [InlineData(DocumentStatusEnum.Rejected, "X", "OTHER_REASON")]
        [InlineData(DocumentStatusEnum.Approved, null, null)]
        public void Buyer_changes_the_status_with_its_reason_and_both_sides_see_it(DocumentStatusEnum status, string reasonCode, string expectedReason)
        {
            var (id, _) = Send();

            var response = _service.ChangeIncomingDocumentStatus(new ChangeIncomingDocumentStatusRequest
            {
                ProviderSettings = Settings(Buyer), DocumentIdentifier = id, UpdatedDocumentStatus = status, ReasonCode = reasonCode, Note = "Napomena kupca"
            });

            Assert.True(response.Success, Errors(response));
            var received = Incoming(id);
            // The buyer's inbox shows the new status, the mapped reason and the note, and the
            // supplier's outbox shows the same status.
            Assert.Equal((status, expectedReason, "Napomena kupca"), (received.DocumentStatus, received.DocumentReasonCode, received.Note));
            Assert.Equal(status, Outgoing(id).DocumentStatus);
        }

        /// <summary>
        /// The amounts are doubles because attribute arguments cannot be decimal constants, and
        /// they are cast to decimal when the request is built. 125.00 equals the payable amount,
        /// while 200.00 exceeds it and is refused.
        /// </summary>
        [Theory]
        [InlineData(125.00, null)]
        [InlineData(200.00, "ChangeOutgoingInvoiceStatusNotAccepted")]
        public void Supplier_marks_the_invoice_paid_and_both_sides_see_it(double amount, string expectedCode)
        {
            var (id, _) = Send();

            var response = _service.MarkInvoiceAsPaid(new MarkInvoiceAsPaidRequest
            {
                ProviderSettings = Settings(Supplier), DocumentIdentifier = id, PaidAmount = (decimal)amount, PaymentDate = DateTime.Today, PaymentMethod = "30"
            });
            var status = _service.GetOutgoingDocumentFiskStatus(new GetOutgoingDocumentFiskStatusRequest { ProviderSettings = Settings(Supplier), DocumentIdentifier = id });
            var fulfilled = _service.QueryOutbox(new QueryOutboxRequest
            {
                ProviderSettings = Settings(Supplier), DateFrom = DateTime.Now.AddMinutes(-5), DateTo = DateTime.Now.AddMinutes(5), DocumentStatus = DocumentStatusEnum.PaymentFulfilled
            });

            // SingleOrDefault gives null when there are no errors, which matches the null expected
            // code of a successful payment.
            Assert.Equal(expectedCode, response.Errors.SingleOrDefault()?.Code);
            // A refused payment leaves both sides at Received, and an accepted one moves both to
            // PaymentFulfilled.
            var expected = expectedCode == null ? DocumentStatusEnum.PaymentFulfilled : DocumentStatusEnum.Received;
            Assert.Equal((expected, expected), (Outgoing(id).DocumentStatus, Incoming(id).DocumentStatus));
            Assert.True(status.Success, Errors(status));
            Assert.Equal((id, FiscalizationStatusEnum.Successful), (status.DocumentIdentifier, status.Fiscalization.Status));
            // The payment report is fiscalised only when the payment was accepted, otherwise it
            // stays None.
            Assert.Equal(expectedCode == null ? FiscalizationStatusEnum.Successful : FiscalizationStatusEnum.None, status.PaymentReport.Status);
            Assert.True(fulfilled.Success, Errors(fulfilled));
            // The PaymentFulfilled outbox filter lists the document only after an accepted
            // payment.
            Assert.Equal(expectedCode == null, fulfilled.Documents.Any(d => d.DocumentId == id));
        }

        [Fact]
        public void Incoming_fiscalization_status_shows_the_rejection_report()
        {
            var (id, _) = Send();
            var request = new GetIncomingDocumentFiskStatusRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = id };

            var before = _service.GetIncomingDocumentFiskStatus(request);
            // The rejection's response is not checked. The second status read alone shows whether
            // the rejection report was fiscalised.
            _service.ChangeIncomingDocumentStatus(new ChangeIncomingDocumentStatusRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = id, UpdatedDocumentStatus = DocumentStatusEnum.Rejected, ReasonCode = "N" });
            var after = _service.GetIncomingDocumentFiskStatus(request);

            Assert.True(before.Success, Errors(before));
            Assert.Equal((FiscalizationStatusEnum.Successful, FiscalizationStatusEnum.None), (before.Fiscalization.Status, before.RejectionReport.Status));
            Assert.Equal((FiscalizationStatusEnum.Successful, FiscalizationStatusEnum.Successful), (after.Fiscalization.Status, after.RejectionReport.Status));
        }

        [Theory]
        [InlineData(Supplier, null)]
        [InlineData(Buyer, "SendB2BOutgoingInvoiceReportingNotAccepted")]
        public void ReportUndeliveredDocument_is_accepted_for_the_suppliers_own_document_only(string supplierId, string expectedCode)
        {
            // The document is never sent. It is only reported as undelivered, under a fresh
            // number.
            var number = "F8-" + Guid.NewGuid().ToString("N").Substring(0, 10);

            // The same tax number serves as both the caller's organisation and SupplierId. Since
            // the document's supplier is always Supplier, the call with Buyer reports another
            // organisation's document and is refused.
            var response = _service.ReportUndeliveredDocument(new ReportUndeliveredDocumentRequest
            {
                ProviderSettings = Settings(supplierId), SupplierId = supplierId, SupplierInvoiceId = number, BuyerId = Buyer, Document = Document(number)
            });

            Assert.Equal(expectedCode, response.Errors.SingleOrDefault()?.Code);
            Assert.Equal(expectedCode == null, response.Success);
        }

        [Theory]
        [InlineData(DocumentDirectionEnum.Outgoing, Supplier)]
        [InlineData(DocumentDirectionEnum.Incoming, Buyer)]
        public void GetDocumentElectronicId_finds_the_document_by_number_and_issue_date(DocumentDirectionEnum direction, string taxNumber)
        {
            var (id, number) = Send();

            // SupplierVatNumber is set for both directions, and the issue date matches the
            // template's. Because the number is unique, a single service id should match.
            var response = _service.GetDocumentElectronicId(new GetDocumentElectronicIdRequest
            {
                ProviderSettings = Settings(taxNumber), DocumentId = number, DocumentIssueDate = new DateTime(2025, 5, 15), DocumentDirection = direction, SupplierVatNumber = Supplier
            });

            Assert.True(response.Success, Errors(response));
            Assert.Equal(new[] { id }, response.ElectronicIds);
        }

        [Fact]
        public void CheckAmsStatus_answers_registered_and_other_calls_stay_unsupported_without_a_server_call()
        {
            // CheckAmsStatus reports the buyer as registered with a null raw request, so no
            // provider request is made for this check.
            var ams = _service.CheckAmsStatus(new CheckAmsStatusRequest { ProviderSettings = Settings(Supplier), VatNumber = Buyer });
            var notify = _service.NotifyImport(new NotifyImportRequest { ProviderSettings = Settings(Buyer) });
            var visualization = _service.GetDocumentVisualization(new GetDocumentVisualizationRequest { ProviderSettings = Settings(Buyer) });

            Assert.True(ams.Success && ams.IsAmsRegistered);
            Assert.Null(ams.ProviderRawRequest);
            // NotifyImport and GetDocumentVisualization each return exactly one
            // OperationNotSupported error.
            Assert.Equal(new[] { "OperationNotSupported", "OperationNotSupported" }, new[] { notify.Errors.Single().Code, visualization.Errors.Single().Code });
        }
    }
}
