// Sends a UBL invoice through Fiscalization20HRService with the offline Test provider (no server needed) and lists the outbox.
// Usage: dotnet run --project examples/Net8Example -- <invoice.xml>
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Lorvodor.Ecr.FiscalizationHR20.Net8;

// The exit codes tell the stages apart: 1 for missing arguments, 2 for failed validation, and 3
// for a failed send or query.
if (args.Length < 1)
{
    Console.Error.WriteLine("Usage: Net8Example <invoice.xml>");
    return 1;
}

var document = new ElectronicDocument(File.ReadAllText(args[0]));
// Both endpoints are read from the Invoice element, and the supplier's endpoint value becomes the
// organization tax number below.
var supplier = document.Invoice.AccountingSupplierParty.Party.EndpointID;
var buyer = document.Invoice.AccountingCustomerParty.Party.EndpointID;

var service = new Fiscalization20HRService(new HttpClient(), timeoutSeconds: 30);

// First throws if no Test provider is listed, and the first of that provider's authentication
// types is used.
var providerInfo = service.GetSupportedProviders().First(p => p.ProviderType == FiscalizationProviderType.Test);

var settings = new FiscalizationProviderSettings
{
    ProviderType = FiscalizationProviderType.Test,
    ProviderAuthenticationType = providerInfo.AuthenticationTypes[0].Id,
    IsProduction = false
};
settings.Organization.TaxNumber = supplier.Value; // the sender of the invoice
settings.Authentication.Username = "test";
settings.Authentication.Password = "test";

var validation = service.ValidateProviderConfiguration(new ValidateProviderConfigurationRequest { ProviderSettings = settings });
// A failed validation ends the run with code 2 before anything is sent.
if (!Print($"ValidateProviderConfiguration ({providerInfo.Name})", validation))
    return 2;

var sent = service.SendOutgoingDocument(new SendOutgoingDocumentRequest
{
    ProviderSettings = settings,
    SupplierInvoiceId = document.Invoice.ID.Value,
    BuyerId = $"{buyer.schemeID}:{buyer.Value}",
    Document = document
});
// Print's result is ignored here because sent.Success feeds the exit code at the end.
Print("SendOutgoingDocument", sent);
Console.WriteLine($"  DocumentIdentifier: {sent.DocumentIdentifier}");

var outbox = service.QueryOutbox(new QueryOutboxRequest
{
    ProviderSettings = settings,
    DateFrom = DateTime.Now.AddDays(-7),
    DateTo = DateTime.Now.AddDays(1)
});
Print("QueryOutbox", outbox);
// A null Documents list is treated as empty.
foreach (var item in outbox.Documents ?? new List<OutboxDocumentListItem>())
    Console.WriteLine($"  {item.DocumentId}  {item.SupplierDocumentId}  -> {item.BuyerId} {item.BuyerRegistrationName}  {item.PayableAmount} {item.Currency}  {item.DocumentStatus}");

return sent.Success && outbox.Success ? 0 : 3;

// Writes OK or FAILED and then each error, and returns Success so the caller can branch on it.
static bool Print(string operation, FiscalizationResponseBase response)
{
    Console.WriteLine($"{operation}: {(response.Success ? "OK" : "FAILED")}");
    foreach (var error in response.Errors)
        Console.WriteLine($"  {error.Code}: {error.Message}");
    return response.Success;
}
