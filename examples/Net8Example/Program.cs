// Sends a UBL invoice through Fiscalization20HRService and lists the outbox.
// Usage: dotnet run --project examples/Net8Example -- <invoice.xml> [provider]
// provider: Test (default, offline, no server needed), MojERacun, LorvodorERacun, EPoslovanje, Fina.
// Real providers read their credentials from FISK_USERNAME, FISK_PASSWORD, FISK_API_TOKEN and FISK_SOFTWARE_ID
// (Fina also needs settings.Authentication.Certificate).
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Lorvodor.Ecr.FiscalizationHR20.Net8;

if (args.Length < 1)
{
    Console.Error.WriteLine("Usage: Net8Example <invoice.xml> [Test|MojERacun|LorvodorERacun|EPoslovanje|Fina]");
    return 1;
}

var document = new ElectronicDocument(File.ReadAllText(args[0]));
var supplier = document.Invoice.AccountingSupplierParty.Party.EndpointID;
var buyer = document.Invoice.AccountingCustomerParty.Party.EndpointID;

var service = new Fiscalization20HRService(new HttpClient(), timeoutSeconds: 30);

var providerType = args.Length > 1 ? Enum.Parse<FiscalizationProviderType>(args[1]) : FiscalizationProviderType.Test;
var providerInfo = service.GetSupportedProviders().First(p => p.ProviderType == providerType);

var settings = new FiscalizationProviderSettings
{
    ProviderType = providerType,
    ProviderAuthenticationType = providerInfo.AuthenticationTypes[0].Id,
    IsProduction = false,
    SoftwareId = Environment.GetEnvironmentVariable("FISK_SOFTWARE_ID")
};
settings.Organization.TaxNumber = supplier.Value; // the sender of the invoice
settings.Authentication.Username = Environment.GetEnvironmentVariable("FISK_USERNAME") ?? "test";
settings.Authentication.Password = Environment.GetEnvironmentVariable("FISK_PASSWORD") ?? "test";
settings.Authentication.ApiToken = Environment.GetEnvironmentVariable("FISK_API_TOKEN");

var validation = service.ValidateProviderConfiguration(new ValidateProviderConfigurationRequest { ProviderSettings = settings });
if (!Print($"ValidateProviderConfiguration ({providerInfo.Name})", validation))
    return 2;

var sent = service.SendOutgoingDocument(new SendOutgoingDocumentRequest
{
    ProviderSettings = settings,
    SupplierInvoiceId = document.Invoice.ID.Value,
    BuyerId = $"{buyer.schemeID}:{buyer.Value}",
    Document = document
});
Print("SendOutgoingDocument", sent);
Console.WriteLine($"  DocumentIdentifier: {sent.DocumentIdentifier}");

var outbox = service.QueryOutbox(new QueryOutboxRequest
{
    ProviderSettings = settings,
    DateFrom = DateTime.Now.AddDays(-7),
    DateTo = DateTime.Now.AddDays(1)
});
Print("QueryOutbox", outbox);
foreach (var item in outbox.Documents ?? new List<OutboxDocumentListItem>())
    Console.WriteLine($"  {item.DocumentId}  {item.SupplierDocumentId}  -> {item.BuyerId} {item.BuyerRegistrationName}  {item.PayableAmount} {item.Currency}  {item.DocumentStatus}");

return sent.Success && outbox.Success ? 0 : 3;

static bool Print(string operation, FiscalizationResponseBase response)
{
    Console.WriteLine($"{operation}: {(response.Success ? "OK" : "FAILED")}");
    foreach (var error in response.Errors)
        Console.WriteLine($"  {error.Code}: {error.Message}");
    return response.Success;
}
