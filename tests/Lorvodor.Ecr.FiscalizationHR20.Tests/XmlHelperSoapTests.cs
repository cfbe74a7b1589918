/*
 * Tests Fina SOAP handling in XmlHelper: signing an echo request into a WS-Security envelope with
 * a throwaway self-signed certificate, and reading the body of a provider answer. The signing test
 * checks the header fields and the supplier id, verifies the signature, then changes body text and
 * expects verification to fail. The deserialising test reads an accepted send ack and shows that
 * an empty Body gives null.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.SendB2BWebService;
using Lorvodor.Ecr.FiscalizationHR20.Helpers.Xml;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Providers.Fina;
using Xunit;

namespace Lorvodor.Ecr.FiscalizationHR20.Tests
{
    public class XmlHelperSoapTests
    {
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

        private static X509Certificate2 CreateCertificate()
        {
            // The RSA key is disposed after CreateSelfSigned returns a certificate that carries
            // its own private key.
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=FISKAL 1, O=Test d.o.o., C=HR", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // Valid from one day ago to one day ahead, so the certificate is current while the
                // test runs.
                return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            }
        }

        private static bool SignatureVerifies(XmlDocument envelope, X509Certificate2 certificate)
        {
            var signedXml = new SignedXmlWithId(envelope);
            signedXml.LoadXml((XmlElement)envelope.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            // The true argument checks only the signature value and skips chain validation, which
            // a self-signed certificate would fail.
            return signedXml.CheckSignature(certificate, true);
        }

        [Fact]
        public void Signed_envelope_verifies_against_its_certificate_and_fails_once_the_body_is_changed()
        {
            var settings = new FiscalizationProviderSettings();
            settings.Organization.TaxNumberPrefix = "9934";
            settings.Organization.TaxNumber = "12345678901";
            var echo = new FinaMessageHandler(settings).BuildEchoRequest();
            var certificate = CreateCertificate();

            // Preserving whitespace keeps the signed content byte-for-byte as written, so loading
            // does not change the digest.
            var envelope = new XmlDocument { PreserveWhitespace = true };
            envelope.LoadXml(XmlHelper.SignXmlAndBuildEnvelope(echo, certificate));

            var names = new XmlNamespaceManager(envelope.NameTable);
            names.AddNamespace("soap", SoapNs);
            names.AddNamespace("wsse", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            names.AddNamespace("iwsc", "http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1");
            names.AddNamespace("e", "http://fina.hr/eracun/b2b/pki/Echo/v0.1");
            // mustUnderstand is set to "1" on the Security header.
            Assert.Equal("1", envelope.SelectSingleNode("/soap:Envelope/soap:Header/wsse:Security/@soap:mustUnderstand", names).Value);
            // The token must hold the certificate's DER bytes in base64.
            Assert.Equal(Convert.ToBase64String(certificate.RawData), envelope.SelectSingleNode("//wsse:Security/wsse:BinarySecurityToken", names).InnerText);
            // The supplier id joins the prefix and the tax number with a colon, 9934 and
            // 12345678901 giving 9934:12345678901.
            Assert.Equal("9934:12345678901", envelope.SelectSingleNode("/soap:Envelope/soap:Body/e:EchoMsg/iwsc:HeaderSupplier/iwsc:SupplierID", names).InnerText);
            Assert.True(SignatureVerifies(envelope, certificate));

            // Changing signed body text must invalidate the digest, so verification then fails.
            envelope.SelectSingleNode("//e:EchoMsg/e:Data/e:EchoData/e:Echo", names).InnerText = "Changed";
            Assert.False(SignatureVerifies(envelope, certificate));
        }

        [Fact]
        public void DeserializeSoapBody_reads_the_ack_of_the_body_and_null_for_an_empty_body()
        {
            var answer = "<soap:Envelope xmlns:soap=\"" + SoapNs + "\" xmlns:iwsc=\"http://fina.hr/eracun/b2b/invoicewebservicecomponents/v0.1\"><soap:Body>"
                + "<s:SendB2BOutgoingInvoiceAckMsg xmlns:s=\"http://fina.hr/eracun/b2b/pki/SendB2BOutgoingInvoice/v0.1\">"
                + "<iwsc:MessageAck><iwsc:MessageID>1</iwsc:MessageID><iwsc:AckStatus>ACCEPTED</iwsc:AckStatus></iwsc:MessageAck>"
                + "<s:B2BOutgoingInvoiceEnvelope><s:B2BOutgoingInvoiceProcessing><s:CorrectB2BOutgoingInvoice><s:SupplierInvoiceID>1-P1-1</s:SupplierInvoiceID>"
                + "<s:InvoiceID>4711</s:InvoiceID></s:CorrectB2BOutgoingInvoice></s:B2BOutgoingInvoiceProcessing></s:B2BOutgoingInvoiceEnvelope>"
                + "</s:SendB2BOutgoingInvoiceAckMsg></soap:Body></soap:Envelope>";

            var ack = XmlHelper.DeserializeSoapBody<SendB2BOutgoingInvoiceAckMsg>(answer);

            Assert.Equal(AckStatusType.ACCEPTED, ack.MessageAck.AckStatus);
            // Item holds one of several choice types, so the test asserts which one the
            // CorrectB2BOutgoingInvoice element produced.
            var correct = Assert.IsType<SendB2BOutgoingInvoiceAckMsgB2BOutgoingInvoiceEnvelopeB2BOutgoingInvoiceProcessingCorrectB2BOutgoingInvoice>(
                ack.B2BOutgoingInvoiceEnvelope.B2BOutgoingInvoiceProcessing.Item);
            Assert.Equal("4711", correct.InvoiceID);
            // An empty Body gives null rather than an exception.
            Assert.Null(XmlHelper.DeserializeSoapBody<EchoAckMsg>("<soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body/></soap:Envelope>"));
        }
    }
}
