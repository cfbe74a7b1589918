/*
 * Tests run Fiscalization20HRService against the Test provider, covering configuration checks, the
 * provider and authentication lists, echo, and the life of one sent invoice. Settings builds a
 * valid baseline in which only the tax number differs, and that number alone decides whether a
 * call acts as supplier, as buyer or as an unknown organisation. Most tests first call Send, which
 * posts TestData/Invoice.xml from Supplier to Buyer and returns the identifier the service
 * assigned. Later calls look that document up by identifier, so assertions pick it out with a
 * predicate rather than counting whole inboxes or outboxes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Lorvodor.Ecr.FiscalizationHR20.Net8;
using Xunit;

namespace Lorvodor.Ecr.FiscalizationHR20.Net8.Tests
{
    // Fiscalization20HRService with the offline Test provider. Its store is static, so every test works on its own documents.
    public class TestProviderServiceTests
    {
        private const string Supplier = "12345678901"; // supplier of TestData/Invoice.xml, known to the Test provider
        private const string Buyer = "98765432109";    // buyer of TestData/Invoice.xml, unknown to the Test provider

        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own service,
        /// while sent documents still persist in the provider's static store.
        /// </summary>
        private readonly Fiscalization20HRService _service = new Fiscalization20HRService(new HttpClient());

        /// <summary>
        /// Read again on every access from the TestData folder beside the test assembly, so the
        /// file must be copied to the build output.
        /// </summary>
        private static string InvoiceXml => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "TestData", "Invoice.xml"));

        private static FiscalizationProviderSettings Settings(string taxNumber)
        {
            var settings = new FiscalizationProviderSettings
            {
                ProviderType = FiscalizationProviderType.Test,
                ProviderAuthenticationType = ProviderAuthenticationTypeEnum.UsernamePassword,
                IsProduction = false
            };
            settings.Organization.TaxNumber = taxNumber;
            settings.Authentication.Username = "user";
            settings.Authentication.Password = "pass";
            return settings;
        }

        /// <summary>
        /// The buyer goes in as "9934:" plus the tax number, the same form the inbox and outbox
        /// later report for both parties.
        /// </summary>
        private string Send()
        {
            var response = _service.SendOutgoingDocument(new SendOutgoingDocumentRequest
            {
                ProviderSettings = Settings(Supplier),
                SupplierInvoiceId = "1-P1-1",
                BuyerId = "9934:" + Buyer,
                Document = new ElectronicDocument(InvoiceXml)
            });
            // Asserted here so that a failed send stops the calling test at its cause, not at a
            // later lookup.
            Assert.True(response.Success);
            return response.DocumentIdentifier;
        }

        [Fact]
        public void ValidateProviderConfiguration_accepts_good_settings()
        {
            var response = _service.ValidateProviderConfiguration(new ValidateProviderConfigurationRequest { ProviderSettings = Settings(Supplier) });

            Assert.True(response.Success);
            Assert.Empty(response.Errors);
        }

        [Theory]
        [InlineData("ProviderSettingsMissing")]
        [InlineData("AuthenticationMissing")]
        [InlineData("OrganizationMissing")]
        [InlineData("OrganizationTaxNumberMissing")]
        [InlineData("UnsupportedProvider")]
        [InlineData("SoftwareIdMissing")]
        [InlineData("UnsupportedAuthenticationType")]
        [InlineData("UserNameMissing")]
        [InlineData("PasswordMissing")]
        [InlineData("CertificateMissing")]
        [InlineData("ApiTokenMissing")]
        public void ValidateProviderConfiguration_names_the_error(string expectedCode)
        {
            var settings = Settings(Supplier);
            switch (expectedCode)
            {
                // A null settings object must come back as an error response, not as an exception.
                case "ProviderSettingsMissing": settings = null; break;
                case "AuthenticationMissing": settings.Authentication = null; break;
                case "OrganizationMissing": settings.Organization = null; break;
                case "OrganizationTaxNumberMissing": settings.Organization.TaxNumber = ""; break;
                // An integer cast to the enum, which the service must reject as an unsupported
                // provider.
                case "UnsupportedProvider": settings.ProviderType = (FiscalizationProviderType)42; break;
                // Switching only the provider to MojERacun, with no custom configuration, must be
                // reported as a missing software id.
                case "SoftwareIdMissing": settings.ProviderType = FiscalizationProviderType.MojERacun; break;
                case "UnsupportedAuthenticationType": settings.ProviderAuthenticationType = ProviderAuthenticationTypeEnum.ApiToken; break;
                // A whitespace-only user name counts as missing, not only null or empty.
                case "UserNameMissing": settings.Authentication.Username = " "; break;
                case "PasswordMissing": settings.Authentication.Password = null; break;
                // Fina with certificate authentication, but no certificate is set on the baseline.
                case "CertificateMissing":
                    settings.ProviderType = FiscalizationProviderType.Fina;
                    settings.ProviderAuthenticationType = ProviderAuthenticationTypeEnum.Certificate;
                    break;
                // LorvodorERacun with token authentication, but the baseline sets no token.
                case "ApiTokenMissing":
                    settings.ProviderType = FiscalizationProviderType.LorvodorERacun;
                    settings.ProviderAuthenticationType = ProviderAuthenticationTypeEnum.ApiToken;
                    break;
            }

            var response = _service.ValidateProviderConfiguration(new ValidateProviderConfigurationRequest { ProviderSettings = settings });

            Assert.False(response.Success);
            // Assert.Single fails if there are zero errors or more than one, and returns the only
            // one for the code comparison.
            Assert.Equal(expectedCode, Assert.Single(response.Errors).Code);
        }

        [Fact]
        public void GetSupportedProviders_and_GetAuthentificationTypes_list_the_test_provider_and_all_types()
        {
            // The predicate form requires exactly one Test entry in the list.
            var test = Assert.Single(_service.GetSupportedProviders(), p => p.ProviderType == FiscalizationProviderType.Test);

            Assert.True(test.IsTestProvider);
            Assert.Equal(new[] { ProviderAuthenticationTypeEnum.UsernamePassword }, test.AuthenticationTypes.Select(a => a.Id));
            // Assert.Equal compares sequences in order, so all three types must appear in exactly
            // this order.
            Assert.Equal(new[] { ProviderAuthenticationTypeEnum.UsernamePassword, ProviderAuthenticationTypeEnum.Certificate, ProviderAuthenticationTypeEnum.ApiToken },
                _service.GetAuthentificationTypes().Select(a => a.Id));
        }

        [Fact]
        public void Echo_answers_a_known_organisation_and_rejects_an_unknown_one()
        {
            // Supplier's tax number is known to the Test provider and Buyer's is not, so the same
            // call succeeds for one and fails for the other.
            Assert.True(_service.Echo(new EchoRequest { ProviderSettings = Settings(Supplier) }).Success);

            var unknown = _service.Echo(new EchoRequest { ProviderSettings = Settings(Buyer) });
            Assert.False(unknown.Success);
            Assert.Equal("InvalidTaxNumber", Assert.Single(unknown.Errors).Code);
        }

        [Fact]
        public void SendOutgoingDocument_shows_in_the_suppliers_outbox_and_the_buyers_inbox()
        {
            var id = Send();

            var outbox = _service.QueryOutbox(new QueryOutboxRequest { ProviderSettings = Settings(Supplier) });
            var sent = Assert.Single(outbox.Documents, d => d.DocumentId == id);
            // One tuple comparison checks five outbox fields, all taken from the invoice XML, plus
            // the status Received that a new send starts with.
            Assert.Equal(("1-P1-1", "9934:" + Buyer, "Kupac j.d.o.o.", 125.00m, DocumentStatusEnum.Received),
                (sent.SupplierDocumentId, sent.BuyerId, sent.BuyerRegistrationName, sent.PayableAmount, sent.DocumentStatus));
            // The issue date combines the invoice's IssueDate and IssueTime, which are 2025-05-15
            // and 12:30:00.
            Assert.Equal(new DateTime(2025, 5, 15, 12, 30, 0), sent.DocumentIssueDate);

            var inbox = _service.QueryInbox(new QueryInboxRequest { ProviderSettings = Settings(Buyer) });
            var received = Assert.Single(inbox.Documents, d => d.DocumentId == id);
            Assert.Equal(("9934:" + Supplier, "Dobavljač d.o.o."), (received.SupplierId, received.SupplierRegistrationName));
            // The supplier's own inbox must not list the document, so an inbox shows only
            // documents whose buyer is the caller.
            Assert.DoesNotContain(_service.QueryInbox(new QueryInboxRequest { ProviderSettings = Settings(Supplier) }).Documents, d => d.DocumentId == id);
        }

        [Fact]
        public void GetIncomingDocument_and_GetOutgoingDocument_return_the_document_sent()
        {
            var id = Send();

            var incoming = _service.GetIncomingDocument(new GetIncomingDocumentRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = id });
            var outgoing = _service.GetOutgoingDocument(new GetOutgoingDocumentRequest { ProviderSettings = Settings(Supplier), DocumentIdentifier = id });

            Assert.True(incoming.Success);
            Assert.Equal("1-P1-1", incoming.Document.Invoice.ID.Value);
            // OriginalXmlDocument is parsed again to prove that the raw XML, not only the parsed
            // Document, is returned.
            Assert.Equal("1-P1-1", new ElectronicDocument(incoming.OriginalXmlDocument).Invoice.ID.Value);
            Assert.True(outgoing.Success);
            Assert.Equal((id, "1-P1-1"), (outgoing.DocumentIdentifier, outgoing.Document.Invoice.ID.Value));
            Assert.Equal("1-P1-1", new ElectronicDocument(outgoing.OriginalXmlDocument).Invoice.ID.Value);
        }

        [Fact]
        public void GetIncomingDocument_is_refused_for_an_unknown_document_and_for_anyone_but_the_buyer()
        {
            var id = Send();

            var unknown = _service.GetIncomingDocument(new GetIncomingDocumentRequest { ProviderSettings = Settings(Buyer), DocumentIdentifier = "no-such-id" });
            // A known document asked for by its supplier is refused as Unauthorized, not reported
            // as missing.
            var notBuyer = _service.GetIncomingDocument(new GetIncomingDocumentRequest { ProviderSettings = Settings(Supplier), DocumentIdentifier = id });

            Assert.Equal("DocumentNotFound", Assert.Single(unknown.Errors).Code);
            Assert.Equal("Unauthorized", Assert.Single(notBuyer.Errors).Code);
        }

        [Fact]
        public void ChangeIncomingDocumentStatus_by_the_buyer_changes_the_status_and_is_refused_to_the_supplier()
        {
            var id = Send();
            // A local function gives both callers identical requests that differ only in tax
            // number.
            ChangeIncomingDocumentStatusRequest Change(string taxNumber) => new ChangeIncomingDocumentStatusRequest
            {
                ProviderSettings = Settings(taxNumber), DocumentIdentifier = id, UpdatedDocumentStatus = DocumentStatusEnum.Approved
            };

            var bySupplier = _service.ChangeIncomingDocumentStatus(Change(Supplier));
            var byBuyer = _service.ChangeIncomingDocumentStatus(Change(Buyer));

            Assert.Equal("Unauthorized", Assert.Single(bySupplier.Errors).Code);
            Assert.True(byBuyer.Success);
            // Filtering the inbox by Approved and finding the document proves that the buyer's
            // change was stored.
            var approved = _service.QueryInbox(new QueryInboxRequest { ProviderSettings = Settings(Buyer), DocumentStatus = DocumentStatusEnum.Approved });
            Assert.Contains(approved.Documents, d => d.DocumentId == id);
        }

        /// <summary>
        /// xUnit converts the double attribute values to the decimal parameter, because attributes
        /// cannot hold decimals; 50.00 of the 125.00 payable amount is partial payment, and 125.00
        /// is full payment.
        /// </summary>
        [Theory]
        [InlineData(50.00, DocumentStatusEnum.PaymentPartiallyFulfilled)]
        [InlineData(125.00, DocumentStatusEnum.PaymentFulfilled)]
        public void MarkInvoiceAsPaid_by_the_supplier_sets_the_payment_status(decimal paidAmount, DocumentStatusEnum expectedStatus)
        {
            var id = Send();

            var response = _service.MarkInvoiceAsPaid(new MarkInvoiceAsPaidRequest { ProviderSettings = Settings(Supplier), DocumentIdentifier = id, PaidAmount = paidAmount });

            Assert.True(response.Success);
            var outgoing = _service.GetOutgoingDocument(new GetOutgoingDocumentRequest { ProviderSettings = Settings(Supplier), DocumentIdentifier = id });
            Assert.Equal(expectedStatus, outgoing.DocumentStatus);
        }

        /// <summary>
        /// Only the supplier may mark payment, and together with the previous test this shows the
        /// accepted amount lies above 0.00 and at most 125.00.
        /// </summary>
        [Theory]
        [InlineData(Buyer, 50.00, "Unauthorized")]
        [InlineData(Supplier, 0.00, "InvalidAmount")]
        [InlineData(Supplier, 125.01, "InvalidAmount")]
        public void MarkInvoiceAsPaid_is_refused_to_the_buyer_and_for_an_amount_outside_the_payable_amount(string taxNumber, decimal paidAmount, string expectedCode)
        {
            var id = Send();

            var response = _service.MarkInvoiceAsPaid(new MarkInvoiceAsPaidRequest { ProviderSettings = Settings(taxNumber), DocumentIdentifier = id, PaidAmount = paidAmount });

            Assert.False(response.Success);
            Assert.Equal(expectedCode, Assert.Single(response.Errors).Code);
        }

        [Fact]
        public void Documents_in_the_configured_folder_are_loaded_into_the_buyers_inbox()
        {
            // A new uniquely named temporary folder, so runs do not pick up each other's files.
            var folder = Directory.CreateTempSubdirectory("net8-test-provider-").FullName;
            // The ID is renamed so that the folder copy can be told apart from invoices sent as
            // 1-P1-1.
            File.WriteAllText(Path.Combine(folder, "Invoice.xml"), InvoiceXml.Replace("<cbc:ID>1-P1-1</cbc:ID>", "<cbc:ID>FOLDER-1</cbc:ID>"));
            var settings = Settings(Buyer);
            // This custom configuration key points the Test provider at the folder for this
            // buyer's query.
            settings.ProviderCustomConfiguration["TestEInvoiceProvider.FolderPath"] = folder;

            var inbox = _service.QueryInbox(new QueryInboxRequest { ProviderSettings = settings });

            // The folder is deleted before asserting, so a failed assertion still leaves no folder
            // behind.
            Directory.Delete(folder, true);
            // The supplier id and amount can only come from the file's content, which proves the
            // folder file was parsed.
            Assert.Contains(inbox.Documents, d => d.SupplierId == "9934:" + Supplier && d.SupplierDocumentId == "FOLDER-1" && d.PayableAmount == 125.00m);
        }
    }
}
