/*
 * Tests ElectronicDocument reading and writing: a round trip of an invoice and a credit note,
 * values read from the parsed invoice, the signature-excluding constructor flag, unwrapping from a
 * StandardBusinessDocument, byte input with a BOM, and empty input. Shape flattens a document into
 * one string per element, and comparing two such lists catches any added, missing or reordered
 * element, any changed attribute or any changed leaf text. It ignores namespace prefixes,
 * namespace declarations, attribute order and whitespace between elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Xunit;

namespace Lorvodor.Ecr.FiscalizationHR20.Tests
{
    public class ElectronicDocumentTests
    {
        /// <summary>
        /// Reads a file from the TestData folder copied beside the test assembly.
        /// </summary>
        private static string ReadTestData(string name) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "TestData", name));

        // Every element in document order: expanded name, attributes (without xmlns declarations) and the text of leaf elements
        private static List<string> Shape(string xml) => XDocument.Parse(xml).Root.DescendantsAndSelf()
            .Select(e => e.Name + " " + string.Join(" ", e.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => a.Name + "=" + a.Value).OrderBy(a => a))
                         + (e.HasElements ? "" : " '" + e.Value + "'"))
            .ToList();

        [Theory]
        [InlineData("Invoice.xml", DocumentTypeEnum.Invoice)]
        [InlineData("CreditNote.xml", DocumentTypeEnum.CreditNote)]
        public void Deserialize_then_serialize_keeps_every_element_in_order(string file, DocumentTypeEnum expectedType)
        {
            var xml = ReadTestData(file);

            var document = new ElectronicDocument(xml);
            var serialized = document.SerializeToXmlString();

            // DocumentType must be detected from the root element, Invoice or CreditNote.
            Assert.Equal(expectedType, document.DocumentType);
            Assert.Equal(Shape(xml), Shape(serialized));
        }

        [Fact]
        public void Invoice_values_read_by_the_providers_come_from_the_document()
        {
            var invoice = new ElectronicDocument(ReadTestData("Invoice.xml")).Invoice;

            Assert.Equal("1-P1-1", invoice.ID.Value);
            Assert.Equal(new DateTime(2025, 5, 15), invoice.IssueDate.Value);
            // IssueDate and IssueTime are separate fields; only the date part of one and the time
            // of day of the other are meaningful.
            Assert.Equal(new TimeSpan(12, 30, 0), invoice.IssueTime.Value.TimeOfDay);
            Assert.Equal(125.00m, invoice.LegalMonetaryTotal.PayableAmount.Value);
            Assert.Equal("9934", invoice.AccountingSupplierParty.Party.EndpointID.schemeID);
            // The VAT registration carries the HR prefix before the 11 digits.
            Assert.Equal("HR12345678901", invoice.AccountingSupplierParty.Party.PartyTaxScheme.Single(s => s.TaxScheme.ID.Value == "VAT").CompanyID.Value);
            Assert.Equal("Kupac j.d.o.o.", invoice.AccountingCustomerParty.Party.PartyLegalEntity[0].RegistrationName.Value);
            Assert.Equal("Kupac j.d.o.o.", invoice.AccountingCustomerParty.Party.PartyName[0].Name.Value);

            // A date and a time with an offset read as written, whatever the machine's time zone
            var withOffset = new ElectronicDocument(ReadTestData("Invoice.xml")
                .Replace(">2025-05-15<", ">2026-12-01+14:00<").Replace(">12:30:00<", ">00:30:00+14:00<")).Invoice;
            // 2026-12-01+14:00 would become 2026-11-30 if converted to UTC, so the date must stay
            // as written.
            Assert.Equal(new DateTime(2026, 12, 1), withOffset.IssueDate.Value);
            // 00:30:00+14:00 is 10:30 UTC on the previous day, so reading 00:30 proves the offset
            // was not applied.
            Assert.Equal(new TimeSpan(0, 30, 0), withOffset.IssueTime.Value.TimeOfDay);
        }

        [Fact]
        public void ExcludeSignature_removes_extensions_without_HRFISK20Data_and_keeps_the_rest()
        {
            var xml = ReadTestData("Invoice.xml");
            var expected = XDocument.Parse(xml);
            // The expected document is the original minus every UBLExtension that has no
            // HRFISK20Data below it.
            expected.Descendants().Where(e => e.Name.LocalName == "UBLExtension" && !e.Descendants().Any(d => d.Name.LocalName == "HRFISK20Data")).Remove();

            // The second argument turns on signature exclusion, as the test name states.
            var serialized = new ElectronicDocument(xml, true).SerializeToXmlString();

            var extensions = XDocument.Parse(serialized).Descendants().Where(e => e.Name.LocalName == "UBLExtension").ToList();
            // The test invoice holds exactly one extension carrying HRFISK20Data, so exactly one
            // must survive.
            Assert.Single(extensions);
            Assert.Contains(extensions[0].Descendants(), e => e.Name.LocalName == "HRFISK20Data");
            Assert.Equal(Shape(expected.ToString()), Shape(serialized));
        }

        [Fact]
        public void Invoice_wrapped_in_StandardBusinessDocument_is_unwrapped()
        {
            var xml = ReadTestData("Invoice.xml");
            XNamespace sbd = "http://www.unece.org/cefact/namespaces/StandardBusinessDocumentHeader";
            var wrapped = new XElement(sbd + "StandardBusinessDocument",
                new XElement(sbd + "StandardBusinessDocumentHeader", new XElement(sbd + "HeaderVersion", "1.0")),
                XDocument.Parse(xml).Root).ToString();

            var document = new ElectronicDocument(wrapped);

            Assert.Equal(DocumentTypeEnum.Invoice, document.DocumentType);
            // Serialising writes the invoice alone, so its shape equals the unwrapped original.
            Assert.Equal(Shape(xml), Shape(document.SerializeToXmlString()));
        }

        [Fact]
        public void Byte_array_with_BOM_is_read()
        {
            var xml = ReadTestData("CreditNote.xml");
            // The UTF-8 preamble is placed before the encoded text, as files saved with a BOM have
            // it.
            var bytes = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(xml)).ToArray();

            var document = new ElectronicDocument(bytes);

            Assert.Equal(DocumentTypeEnum.CreditNote, document.DocumentType);
            Assert.Equal("2-P1-1", document.CreditNote.ID.Value);
        }

        [Fact]
        public void Empty_input_is_rejected()
        {
            // A whitespace-only string and a zero-length array must both throw ArgumentException.
            Assert.Throws<ArgumentException>(() => new ElectronicDocument(" "));
            Assert.Throws<ArgumentException>(() => new ElectronicDocument(new byte[0]));
        }
    }
}
