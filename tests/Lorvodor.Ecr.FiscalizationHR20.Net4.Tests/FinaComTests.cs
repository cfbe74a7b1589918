/*
 * Runs the COM facade with the Fina provider type and certificate authentication against the local
 * provider server. Envelope puts the PFX test certificate in as Base64 with its password. It also
 * routes the signing, send and receive service URLs to that server through three
 * ProviderCustomConfiguration entries. Send builds a UBL from TestData with the server's two
 * organisations and a fresh invoice number, sends it from Supplier, and returns the server's id
 * together with that number. Incoming and Outgoing read one document's list entry from the buyer's
 * inbox or the supplier's outbox. They query a window of five minutes either side of the current
 * local time, so documents sent moments earlier are listed. The tests then check signing,
 * read-back, status changes, payment, fiscalisation reports and id lookup on both sides.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models;
using Xunit;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Tests
{
    /// <summary>
    /// The COM facade with the FINA provider against the stand-in server (stubs/ProviderServer, PROVIDER_SERVER_URL):
    /// the certificate goes in as Base64 PFX with its password, SOAP with WS-Security, the UBL signed by the stand-in signing service.
    /// </summary>
    public class FinaComTests
    {
        /// <summary>
        /// These are the tax numbers of the two organisations the provider server loads. They
        /// replace the ones written in the TestData files.
        /// </summary>
        private const string Supplier = "66238130370"; // organisations of stubs/ProviderServer/organizations.json
        private const string Buyer = "56723183815";
        /// <summary>
        /// Server paths of the send and receive SOAP services. The signing service path is written
        /// inline in Envelope.
        /// </summary>
        private const string SendPath = "/SendB2BOutgoingInvoicePKIWebService/services/SendB2BOutgoingInvoicePKIWebService";
        private const string ReceivePath = "/B2BFinaInvoiceWebService/services/B2BFinaInvoiceWebService";
        /// <summary>
        /// The UBL basic and extension namespaces and the XML signature namespace, used to find the
        /// ID, the amount and the signature in the returned documents.
        /// </summary>
        private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        private static readonly XNamespace Ext = "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";
        private static readonly XNamespace Ds = "http://www.w3.org/2000/09/xmldsig#";
        private static readonly string Server = Environment.GetEnvironmentVariable("PROVIDER_SERVER_URL") ?? "http://127.0.0.1:5599";
        /// <summary>
        /// The PFX is loaded once, so every request carries the same certificate bytes.
        /// </summary>
        private static readonly string CertificateBase64 = Convert.ToBase64String(File.ReadAllBytes(TestData("fina-test.pfx")));

        private readonly ComFiscalizationHR20Service _service = new ComFiscalizationHR20Service();

        private static string TestData(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", name);

        /// <summary>
        /// Local time with no offset and no fraction, the form used here for query windows and the
        /// payment date.
        /// </summary>
        private static string Date(DateTime value) => value.ToString("yyyy-MM-dd'T'HH:mm:ss");

        // Fills the connection envelope every COM request carries
        private static T Envelope<T>(string taxNumber) where T : new()
        {
            // ProviderCustomConfiguration is set as one whole array of ComDictionary key and value
            // pairs. GetProperty must find all six names on the request type, or SetValue throws.
            var request = new T();
            var values = new (string, object)[]
            {
                ("ProviderType", FiscalizationProviderType.Fina), ("ProviderAuthenticationType", ProviderAuthenticationTypeEnum.Certificate),
                ("OrganizationTaxNumber", taxNumber), ("AuthenticationCertificateBase64", CertificateBase64), ("AuthenticationCertificatePassword", "fina-test"),
                ("ProviderCustomConfiguration", new[]
                {
                    new ComDictionary("Fina.SignService.Url", Server + "/api/ubl/sign-document"),
                    new ComDictionary("Fina.SendService.Url", Server + SendPath),
                    new ComDictionary("Fina.ReceiveService.Url", Server + ReceivePath),
                }),
            };
            foreach (var (name, value) in values)
                typeof(T).GetProperty(name).SetValue(request, value);
            return request;
        }

        // The test UBL from the supplier to the buyer, with a number of its own
        private static string DocumentXml(string number, string file = "Invoice.xml")
        {
            // The tax numbers are replaced as text, and the invoice number is then written into
            // the root's own cbc:ID element through the XML tree. Element returns null, and the
            // assignment throws, if the root has no direct cbc:ID.
            var xml = XDocument.Parse(File.ReadAllText(TestData(file)).Replace("12345678901", Supplier).Replace("98765432109", Buyer));
            xml.Root.Element(Cbc + "ID").Value = number;
            // XDocument.ToString returns the document without its XML declaration.
            return xml.ToString();
        }

        /// <summary>
        /// "F4-" plus ten hex characters, new on every call, so repeated sends never share a number
        /// in the server's store.
        /// </summary>
        private static string NewNumber() => "F4-" + Guid.NewGuid().ToString("N").Substring(0, 10);

        private static string Errors(FiscalizationError[] errors) => string.Join("; ", errors.Select(e => e.Code + ": " + e.Message));

        /// <summary>
        /// Supplier, buyer and invoice number are set on the request as bare values as well as
        /// inside the UBL. The outbox later reports the buyer with a "9934:" prefix.
        /// </summary>
        private (string Id, string Number) Send(string file = "Invoice.xml")
        {
            var request = Envelope<SendOutgoingDocumentRequest>(Supplier);
            request.SupplierId = Supplier;
            request.SupplierInvoiceId = NewNumber();
            request.BuyerId = Buyer;
            request.DocumentXml = DocumentXml(request.SupplierInvoiceId, file);

            var response = _service.SendOutgoingDocument(request);

            Assert.True(response.Success, Errors(response.Errors));
            return (response.DocumentIdentifier, request.SupplierInvoiceId);
        }

        /// <summary>
        /// Single fails the test if the document is missing from the window or listed twice.
        /// </summary>
        private InboxDocumentListItem Incoming(string id)
        {
            var request = Envelope<QueryInboxRequest>(Buyer);
            // The window is taken from the clock at the time of the query, so a read long after
            // the send would miss the document.
            request.DateFrom = Date(DateTime.Now.AddMinutes(-5));
            request.DateTo = Date(DateTime.Now.AddMinutes(5));
            return _service.QueryInbox(request).Documents.Single(d => d.DocumentId == id);
        }

        private OutboxDocumentListItem Outgoing(string id)
        {
            var request = Envelope<QueryOutboxRequest>(Supplier);
            request.DateFrom = Date(DateTime.Now.AddMinutes(-5));
            request.DateTo = Date(DateTime.Now.AddMinutes(5));
            return _service.QueryOutbox(request).Documents.Single(d => d.DocumentId == id);
        }

        /// <summary>
        /// A known tax number passes. An unknown one is answered with one EchoNotAccepted error.
        /// </summary>
        [Theory]
        [InlineData(Supplier, null)]
        [InlineData("11111111111", "EchoNotAccepted")]
        public void Echo_is_accepted_for_a_known_organisation_only(string taxNumber, string expectedCode)
        {
            var response = _service.Echo(Envelope<EchoRequest>(taxNumber));

            // Checked in both rows: the raw request is signed whether or not the server then
            // accepts the organisation.
            Assert.Contains("http://www.w3.org/2001/04/xmldsig-more#rsa-sha256", response.ProviderRawRequest); // Mono signed with the PFX's RSA key
            Assert.Equal(expectedCode == null, response.Success);
            Assert.Equal(expectedCode == null ? new string[0] : new[] { expectedCode }, response.Errors.Select(e => e.Code).ToArray());
        }

        /// <summary>
        /// Invoice.xml and CreditNote.xml differ in their root element, whose local name must equal
        /// the expected enum member's name.
        /// </summary>
        [Theory]
        [InlineData("Invoice.xml", DocumentTypeEnum.Invoice)]
        [InlineData("CreditNote.xml", DocumentTypeEnum.CreditNote)]
        public void Sent_document_arrives_signed_and_both_sides_read_the_same_content(string file, DocumentTypeEnum type)
        {
            var (id, number) = Send(file);
            var incomingRequest = Envelope<GetIncomingDocumentRequest>(Buyer);
            incomingRequest.DocumentIdentifier = id;
            var outgoingRequest = Envelope<GetOutgoingDocumentRequest>(Supplier);
            outgoingRequest.DocumentIdentifier = id;

            var incoming = _service.GetIncomingDocument(incomingRequest);
            var outgoing = _service.GetOutgoingDocument(outgoingRequest);

            Assert.True(incoming.Success, Errors(incoming.Errors));
            Assert.True(outgoing.Success, Errors(outgoing.Errors));
            var received = XDocument.Parse(incoming.OriginalDocumentXml).Root;
            Assert.Equal(type.ToString(), received.Name.LocalName);
            // The last UBLExtension of the received original must hold exactly one ds:Signature.
            Assert.Single(received.Element(Ext + "UBLExtensions").Elements(Ext + "UBLExtension").Last().Descendants(Ds + "Signature"));
            foreach (var root in new[] { received, XDocument.Parse(incoming.DocumentXml).Root, XDocument.Parse(outgoing.DocumentXml).Root })
            {
                Assert.Equal(number, root.Element(Cbc + "ID").Value);
                // The expected amount is rebuilt from the same file, so the check holds for the
                // invoice and the credit note alike.
                Assert.Equal(XDocument.Parse(DocumentXml(number, file)).Root.Descendants(Cbc + "PayableAmount").Single().Value, root.Descendants(Cbc + "PayableAmount").Single().Value);
            }
            Assert.Equal((id, DocumentStatusEnum.Received), (incoming.DocumentIdentifier, incoming.DocumentStatus));
        }

        /// <summary>
        /// A Received-filtered outbox must list the new document. A Rejected-filtered inbox must
        /// leave it out, since nothing rejected it.
        /// </summary>
        [Fact]
        public void QueryInbox_and_QueryOutbox_filter_by_dates_and_status()
        {
            var (id, number) = Send();
            var outboxRequest = Envelope<QueryOutboxRequest>(Supplier);
            outboxRequest.DateFrom = Date(DateTime.Now.AddMinutes(-5));
            outboxRequest.DateTo = Date(DateTime.Now.AddMinutes(5));
            outboxRequest.DocumentStatus = DocumentStatusEnum.Received;
            var rejectedRequest = Envelope<QueryInboxRequest>(Buyer);
            rejectedRequest.DateFrom = outboxRequest.DateFrom;
            rejectedRequest.DateTo = outboxRequest.DateTo;
            rejectedRequest.DocumentStatus = DocumentStatusEnum.Rejected;

            var outbox = _service.QueryOutbox(outboxRequest);
            var rejected = _service.QueryInbox(rejectedRequest);
            var received = Incoming(id);

            Assert.True(outbox.Success, Errors(outbox.Errors));
            var sent = outbox.Documents.Single(d => d.DocumentId == id);
            Assert.Equal(("9934:" + Buyer, number, 125.00m), (sent.BuyerId, sent.SupplierDocumentId, sent.PayableAmount));
            Assert.True(rejected.Success, Errors(rejected.Errors));
            // The buyer's own list entry must show the supplier with the "9934:" prefix, the
            // number, EUR and Received.
            Assert.DoesNotContain(rejected.Documents, d => d.DocumentId == id);
            Assert.Equal(("9934:" + Supplier, number, "EUR", DocumentStatusEnum.Received), (received.SupplierId, received.SupplierDocumentId, received.Currency, received.DocumentStatus));
        }

        /// <summary>
        /// Each reason code maps to a reason name in the buyer's list entry: U to VAT_REASON, N to
        /// NOT_VAT_REASON and X to OTHER_REASON. Approval carries no reason and reads back as null.
        /// The buyer's note comes back unchanged.
        /// </summary>
        [Theory]
        [InlineData(DocumentStatusEnum.Rejected, "U", "VAT_REASON")]
        [InlineData(DocumentStatusEnum.Rejected, "N", "NOT_VAT_REASON")]
        [InlineData(DocumentStatusEnum.Rejected, "X", "OTHER_REASON")]
        [InlineData(DocumentStatusEnum.Approved, null, null)]
        public void Buyer_changes_the_status_with_its_reason_and_both_sides_see_it(DocumentStatusEnum status, string reasonCode, string expectedReason)
        {
            var (id, _) = Send();
            var request = Envelope<ChangeIncomingDocumentStatusRequest>(Buyer);
            request.DocumentIdentifier = id;
            // Only the date part is given here, not a full timestamp.
            request.DocumentIssueDate = "2025-05-15";
            request.UpdatedDocumentStatus = status;
            request.ReasonCode = reasonCode;
            request.Note = "Napomena kupca";

            var response = _service.ChangeIncomingDocumentStatus(request);

            Assert.True(response.Success, Errors(response.Errors));
            var received = Incoming(id);
            // The status, reason and note are compared in one tuple, so any one of them differing
            // fails the test.
            Assert.Equal((status, expectedReason, "Napomena kupca"), (received.DocumentStatus, received.DocumentReasonCode, received.Note));
            Assert.Equal(status, Outgoing(id).DocumentStatus);
        }

        /// <summary>
        /// Paying the full 125.00 succeeds. Paying 200.00 exceeds the total and comes back as
        /// ChangeOutgoingInvoiceStatusNotAccepted, which leaves both sides at Received and no
        /// payment report.
        /// </summary>
        [Theory]
        [InlineData(125.00, null)]
        [InlineData(200.00, "ChangeOutgoingInvoiceStatusNotAccepted")]
        public void Supplier_marks_the_invoice_paid_and_both_sides_see_it(double amount, string expectedCode)
        {
            var (id, _) = Send();
            var request = Envelope<MarkInvoiceAsPaidRequest>(Supplier);
            request.DocumentIdentifier = id;
            request.DocumentIssueDate = "2025-05-15";
            request.PaidAmount = (decimal)amount;
            request.PaymentDate = Date(DateTime.Today);
            request.PaymentMethod = "30";
            var statusRequest = Envelope<GetOutgoingDocumentFiskStatusRequest>(Supplier);
            statusRequest.DocumentIdentifier = id;

            // The fiscalisation status is read right after marking the payment. Fiscalisation
            // stays Successful in both rows, and only the payment report follows the outcome.
            var response = _service.MarkInvoiceAsPaid(request);
            var status = _service.GetOutgoingDocumentFiskStatus(statusRequest);

            Assert.Equal(expectedCode, response.Errors.SingleOrDefault()?.Code);
            var expected = expectedCode == null ? DocumentStatusEnum.PaymentFulfilled : DocumentStatusEnum.Received;
            Assert.Equal((expected, expected), (Outgoing(id).DocumentStatus, Incoming(id).DocumentStatus));
            Assert.True(status.Success, Errors(status.Errors));
            Assert.Equal((id, (int)FiscalizationStatusEnum.Successful), (status.DocumentIdentifier, status.Fiscalization.Status));
            // The int status is compared with the enum cast to int, in the same way the other
            // status assertions do.
            Assert.Equal((int)(expectedCode == null ? FiscalizationStatusEnum.Successful : FiscalizationStatusEnum.None), status.PaymentReport.Status);
        }

        [Fact]
        public void Incoming_fiscalization_status_shows_the_rejection_report()
        {
            // The fiscalisation status is read as the buyer before and after a rejection with
            // reason N.
            var (id, _) = Send();
            var statusRequest = Envelope<GetIncomingDocumentFiskStatusRequest>(Buyer);
            statusRequest.DocumentIdentifier = id;
            var reject = Envelope<ChangeIncomingDocumentStatusRequest>(Buyer);
            reject.DocumentIdentifier = id;
            reject.DocumentIssueDate = "2025-05-15";
            reject.UpdatedDocumentStatus = DocumentStatusEnum.Rejected;
            reject.ReasonCode = "N";

            var before = _service.GetIncomingDocumentFiskStatus(statusRequest);
            _service.ChangeIncomingDocumentStatus(reject);
            var after = _service.GetIncomingDocumentFiskStatus(statusRequest);

            Assert.True(before.Success, Errors(before.Errors));
            // The rejection must move only the rejection report status, from 0 to 1. The
            // fiscalisation status stays at 1.
            Assert.Equal((1, 0), (before.Fiscalization.Status, before.RejectionReport.Status));
            Assert.Equal((1, 1), (after.Fiscalization.Status, after.RejectionReport.Status));
        }

        /// <summary>
        /// Reporting an undelivered document succeeds as the UBL's supplier. In the other row,
        /// Buyer's identity is used and Buyer is set as SupplierId while the UBL still names
        /// Supplier. That row is refused with SendB2BOutgoingInvoiceReportingNotAccepted.
        /// </summary>
        [Theory]
        [InlineData(Supplier, null)]
        [InlineData(Buyer, "SendB2BOutgoingInvoiceReportingNotAccepted")]
        public void ReportUndeliveredDocument_is_accepted_for_the_suppliers_own_document_only(string supplierId, string expectedCode)
        {
            // The tax number in the envelope and SupplierId are both the row's value, so the
            // second row speaks as Buyer throughout.
            var request = Envelope<ReportUndeliveredDocumentRequest>(supplierId);
            request.SupplierId = supplierId;
            request.SupplierInvoiceId = NewNumber();
            request.BuyerId = Buyer;
            request.DocumentXml = DocumentXml(request.SupplierInvoiceId);

            var response = _service.ReportUndeliveredDocument(request);

            Assert.Equal(expectedCode, response.Errors.SingleOrDefault()?.Code);
            Assert.Equal(expectedCode == null, response.Success);
        }

        /// <summary>
        /// The document is found by invoice number and issue date from either side, and the result
        /// must list only its own id.
        /// </summary>
        [Theory]
        [InlineData(DocumentDirectionEnum.Outgoing, Supplier)]
        [InlineData(DocumentDirectionEnum.Incoming, Buyer)]
        public void GetDocumentElectronicId_finds_the_document_by_number_and_issue_date(DocumentDirectionEnum direction, string taxNumber)
        {
            var (id, number) = Send();
            var request = Envelope<GetDocumentElectronicIdRequest>(taxNumber);
            request.DocumentId = number;
            request.DocumentIssueDate = "2025-05-15";
            request.DocumentDirection = (int)direction;
            // SupplierVatNumber is the bare supplier tax number, set for both directions.
            request.SupplierVatNumber = Supplier;

            var response = _service.GetDocumentElectronicId(request);

            Assert.True(response.Success, Errors(response.Errors));
            Assert.Equal(new[] { id }, response.ElectronicIds);
        }

        /// <summary>
        /// CheckAmsStatus must answer registered. NotifyImport and GetDocumentVisualization each
        /// give exactly one OperationNotSupported.
        /// </summary>
        [Fact]
        public void CheckAmsStatus_answers_registered_and_other_calls_stay_unsupported_without_a_server_call()
        {
            var amsRequest = Envelope<CheckAmsStatusRequest>(Supplier);
            amsRequest.VatNumber = Buyer;

            var ams = _service.CheckAmsStatus(amsRequest);
            var notify = _service.NotifyImport(Envelope<NotifyImportRequest>(Buyer));
            var visualization = _service.GetDocumentVisualization(Envelope<GetDocumentVisualizationRequest>(Buyer));

            Assert.True(ams.Success && ams.IsAmsRegistered, Errors(ams.Errors));
            // A null ProviderRawRequest is how this test checks that no SOAP request was built for
            // the AMS check.
            Assert.Null(ams.ProviderRawRequest);
            Assert.Equal(new[] { "OperationNotSupported", "OperationNotSupported" }, new[] { notify.Errors.Single().Code, visualization.Errors.Single().Code });
        }
    }
}
