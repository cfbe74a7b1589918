/*
 * Plays a COM host calling the service against the Test provider, in a fixed order: it validates
 * the connection settings, sends a UBL document read from disk, and then queries the outbox. Every
 * request gets the same connection fields through Fill. Errors adds each response's errors to that
 * response's console line. The exit code is 0 only when all three responses report success, and 1
 * otherwise.
 */
using System;
using System.IO;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging;

namespace ComHostExample
{
    /// <summary>
    /// Plays the COM host's part: fills the flat COM request objects and calls ComFiscalizationHR20Service with the Test provider.
    /// Usage: mono ComHostExample.exe [invoice-or-credit-note.xml]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // With no argument, Invoice.xml is looked up beside the executable rather than in the
            // working directory.
            var xmlPath = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Invoice.xml");
            var service = new ComFiscalizationHR20Service();
            Console.WriteLine("Version: " + service.GetVersion());

            var validate = new ValidateProviderConfigurationRequest();
            Fill(validate);
            var validated = service.ValidateProviderConfiguration(validate);
            Console.WriteLine("ValidateProviderConfiguration: Success=" + validated.Success + Errors(validated.Errors));

            // The document number and the buyer's endpoint come from the UBL that is sent, an invoice or a credit note
            var xml = File.ReadAllText(xmlPath);
            var ubl = new ElectronicDocument(xml);
            // The code reads CreditNote whenever Invoice is null, so the same lines serve both
            // document kinds.
            var number = ubl.Invoice != null ? ubl.Invoice.ID : ubl.CreditNote.ID;
            var buyer = (ubl.Invoice != null ? ubl.Invoice.AccountingCustomerParty : ubl.CreditNote.AccountingCustomerParty).Party.EndpointID;
            // BuyerId joins the endpoint scheme and value with a colon, e.g. scheme 9934 and value
            // 12345678901 give "9934:12345678901".
            var send = new SendOutgoingDocumentRequest { BuyerId = buyer.schemeID + ":" + buyer.Value, SupplierInvoiceId = number.Value, DocumentXml = xml };
            Fill(send);
            var sent = service.SendOutgoingDocument(send);
            Console.WriteLine("SendOutgoingDocument: Success=" + sent.Success + ", DocumentIdentifier=" + sent.DocumentIdentifier + Errors(sent.Errors));

            var query = new QueryOutboxRequest();
            Fill(query);
            var outbox = service.QueryOutbox(query);
            Console.WriteLine("QueryOutbox: Success=" + outbox.Success + ", Documents=" + outbox.Documents.Length + Errors(outbox.Errors));
            foreach (var document in outbox.Documents)
                Console.WriteLine("  " + document.DocumentId + " " + document.SupplierDocumentId + " -> " + document.BuyerId + " " + document.PayableAmount + " " + document.Currency + " " + document.DocumentStatus);

            // All three results are combined, so a failed validation still lets the send and the
            // query run but makes the exit code 1.
            return validated.Success && sent.Success && outbox.Success ? 0 : 1;
        }

        // The connection envelope every COM request carries (same property names on each request class)
        private static void Fill(dynamic request)
        {
            // The request is dynamic, so these property names are bound at run time, and every
            // request class passed in must expose all five.
            request.ProviderType = FiscalizationProviderType.Test;
            request.ProviderAuthenticationType = ProviderAuthenticationTypeEnum.UsernamePassword;
            request.OrganizationTaxNumber = "12345678901";
            request.AuthenticationUsername = "korisnik";
            request.AuthenticationPassword = "lozinka";
        }

        private static string Errors(Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models.FiscalizationError[] errors)
        {
            // An empty error array yields an empty string, so a successful line ends with no extra
            // text, and each error starts its own indented line.
            var text = "";
            foreach (var error in errors)
                text += Environment.NewLine + "  " + error.Code + ": " + error.Message;
            return text;
        }
    }
}
