/*
 * Exposes Croatian e-invoice fiscalization operations through one service, which forwards most
 * calls to a provider object built from the request's own provider settings. The constructor wraps
 * the supplied HttpClient and timeout in a single FiscalizationHttpClient, and
 * FiscalizationProviderFactory passes it to each provider it creates, except the Test provider.
 * Provider selection happens on every call by switching on ProviderType, so one service instance
 * can serve requests aimed at different providers. ValidateProviderConfiguration sends nothing to
 * a provider; it checks the settings against the static SupportedFiscalizationProviders catalog
 * and reports problems as coded errors. GetSupportedProviders and GetAuthentificationTypes expose
 * that same catalog.
 */
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Net8.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Net8.Providers.EPoslovanje;
using Lorvodor.Ecr.FiscalizationHR20.Net8.Providers.Fina;
using Lorvodor.Ecr.FiscalizationHR20.Net8.Providers.LorvodorERacun;
using Lorvodor.Ecr.FiscalizationHR20.Net8.Providers.MojERacun;
using Lorvodor.Ecr.FiscalizationHR20.Net8.Providers.Test;
using System.Net.Http;

namespace Lorvodor.Ecr.FiscalizationHR20.Net8;

public class Fiscalization20HRService : IFiscalization20HRService
{
    /// <summary>
    /// Created once per service and shared by every provider instance the factory builds, so all
    /// HTTP-based providers use the same client and timeout.
    /// </summary>
    private readonly FiscalizationHttpClient _httpClient;

    /// <summary>
    /// The timeout defaults to 30 seconds and is handed to FiscalizationHttpClient, which decides
    /// how it is applied.
    /// </summary>
    public Fiscalization20HRService(HttpClient httpClient, int timeoutSeconds = 30)
    {
        _httpClient = new FiscalizationHttpClient(httpClient, timeoutSeconds);
    }

    /// <summary>
    /// Like the other forwarding methods, this builds a new provider on each call and caches none,
    /// so the request's ProviderSettings alone decide the target. If ProviderSettings is null, the
    /// factory fails when it reads ProviderType.
    /// </summary>
    public ChangeIncomingDocumentStatusResponse ChangeIncomingDocumentStatus(ChangeIncomingDocumentStatusRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).ChangeIncomingDocumentStatus(request);

    public MarkInvoiceAsPaidResponse MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).MarkInvoiceAsPaid(request);

    public SendOutgoingDocumentResponse SendOutgoingDocument(SendOutgoingDocumentRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).SendOutgoingDocument(request);

    public EchoResponse Echo(EchoRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).Echo(request);

    public GetIncomingDocumentResponse GetIncomingDocument(GetIncomingDocumentRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).GetIncomingDocument(request);

    public GetOutgoingDocumentResponse GetOutgoingDocument(GetOutgoingDocumentRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).GetOutgoingDocument(request);

    public QueryInboxResponse QueryInbox(QueryInboxRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).QueryInbox(request);

    public QueryOutboxResponse QueryOutbox(QueryOutboxRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).QueryOutbox(request);

    /// <summary>
    /// The first three checks (settings, authentication, organization and its tax number) stop at
    /// the first failure and return exactly one error. The later checks add to the list, so one
    /// call can report several problems, for example SoftwareIdMissing together with
    /// PasswordMissing.
    /// </summary>
    public ValidateProviderConfigurationResponse ValidateProviderConfiguration(ValidateProviderConfigurationRequest request)
    {
        var response = new ValidateProviderConfigurationResponse();

        // Errors are gathered in this list and attached to the response only at an exit point.
        FiscalizationProviderSettings? providerSettings = request.ProviderSettings;
        List<FiscalizationError> errors = new List<FiscalizationError>();

        // Settings are read only after this check, so a null value cannot reach the property reads
        // that follow.
        if (providerSettings is null)
        {
            errors.Add(new("ProviderSettingsMissing", "Postavke providera nisu definirane"));
            response.Errors = errors;
            response.Success = false;
            return response;
        }

        // The provider and authentication types are taken from the settings here. They are checked
        // against the catalog further down rather than trusted directly.
        FiscalizationProviderType providerType = providerSettings.ProviderType;
        ProviderAuthenticationTypeEnum authenticationType = providerSettings.ProviderAuthenticationType;

        if (providerSettings != null)
        {
            if (providerSettings.Authentication is null)
            {
                errors.Add(new("AuthenticationMissing", "Postavke autentikacije nisu definirane"));
                response.Errors = errors;
                response.Success = false;
                return response;
            }

            if (providerSettings.Organization is null)
            {
                errors.Add(new("OrganizationMissing", "Podaci o organizaciji nisu definirani"));
                response.Errors = errors;
                response.Success = false;
                return response;
            }

            // A null or empty tax number fails, but a whitespace-only value such as " " passes,
            // because IsNullOrEmpty is used here while the credential checks use
            // IsNullOrWhiteSpace.
            if ((providerSettings.Organization != null) && string.IsNullOrEmpty(providerSettings.Organization.TaxNumber))
            {
                errors.Add(new("OrganizationTaxNumberMissing", "OIB poslovnog subjekta nije definiran"));
                response.Errors = errors;
                response.Success = false;
                return response;
            }

            // List.Find returns the first catalog entry with a matching ProviderType, or null when
            // there is none. A null result leads to UnsupportedProvider, and the software ID and
            // authentication checks are then skipped.
            FiscalizationProviderInfo? providerInfo = SupportedFiscalizationProviders.Providers.
                Find(p => p.ProviderType == providerType);

            if (providerInfo is null)
            {
                errors.Add(new("UnsupportedProvider", "Nepodržani provider"));
            }
            else
            {
                // A software ID is demanded only when the catalog entry for this provider says it
                // is required.
                if (providerInfo.IsSoftwareIdRequired && string.IsNullOrEmpty(providerSettings.SoftwareId))
                {
                    errors.Add(new("SoftwareIdMissing", "Software ID nije definiran"));
                }

                // A provider whose catalog entry lists no authentication types accepts none, so
                // any configured type is reported as unsupported.
                if (providerInfo.AuthenticationTypes == null || providerInfo.AuthenticationTypes.Length == 0)
                {
                    errors.Add(new("UnsupportedAuthenticationType", "Nepodržani tip autentikacije"));
                }
                else if (Array.Exists(providerInfo.AuthenticationTypes, at => at.Id == authenticationType))
                {
                    // This switch runs only when the configured type appears in the provider's
                    // catalog list. It then checks that the credential fields for that type are
                    // filled in; fields for other types are ignored.
                    switch (authenticationType)
                    {
                        case ProviderAuthenticationTypeEnum.UsernamePassword:
                            // Whitespace-only values count as missing. A username of "  " with a
                            // null password produces both UserNameMissing and PasswordMissing.
                            if (string.IsNullOrWhiteSpace(providerSettings.Authentication.Username))
                            {
                                errors.Add(new("UserNameMissing", "Korisničko ime nije definirano"));
                            }

                            if (string.IsNullOrWhiteSpace(providerSettings.Authentication.Password))
                            {
                                errors.Add(new("PasswordMissing", "Lozinka nije definirana"));
                            }

                            break;

                        case ProviderAuthenticationTypeEnum.Certificate:
                            // Only the presence of the certificate is checked. Its contents and
                            // validity are not examined here.
                            if (providerSettings.Authentication.Certificate is null)
                            {
                                errors.Add(new("CertificateMissing", "Certifikat "));
                            }

                            break;

                        case ProviderAuthenticationTypeEnum.ApiToken:
                            if (string.IsNullOrWhiteSpace(providerSettings.Authentication.ApiToken))
                            {
                                errors.Add(new("ApiTokenMissing", "API token nije definiran"));
                            }

                            break;

                        // This catches a type that the provider's catalog entry lists but that has
                        // no credential check above. It reports the same code as a type the
                        // provider does not list.
                        default:
                            errors.Add(new("UnsupportedAuthenticationType", "Nepodržani tip autentikacije"));
                            break;
                    }
                }
                else
                {
                    // The configured authentication type is not among those the provider's catalog
                    // entry accepts.
                    errors.Add(new("UnsupportedAuthenticationType", "Nepodržani tip autentikacije"));
                }
            }
        }

        // Success is true only when no error was collected. On success, Errors is left at whatever
        // the response object holds by default.
        if (errors.Any())
        {
            response.Errors = errors;
            response.Success = false;
        }
        else
        {
            response.Success = true;
        }

        return response;
    }

    /// <summary>
    /// Returns the catalog's Providers list as the property supplies it. This is the same source
    /// that ValidateProviderConfiguration searches.
    /// </summary>
    public List<FiscalizationProviderInfo> GetSupportedProviders()
        => SupportedFiscalizationProviders.Providers;

    /// <summary>
    /// ToList puts the catalog's authentication types into a new list, so adding or removing items
    /// in the result does not change the catalog's own collection.
    /// </summary>
    public List<ProviderAuthenticationType> GetAuthentificationTypes()
        => SupportedFiscalizationProviders.AuthentificationTypes.ToList();

    public RegisterOrganizationResponse RegisterOrganization(RegisterOrganizationRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).RegisterOrganization(request);

    public GetApiUsageInfoResponse GetApiUsageInfo(GetApiUsageInfoRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).GetApiUsageInfo(request);

    public FindOrganizationByVatNumberResponse FindOrganizationByVatNumber(FindOrganizationByVatNumberRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).FindOrganizationByVatNumber(request);

    public CreateOrganizationUserResponse CreateOrganizationUser(CreateOrganizationUserRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).CreateOrganizationUser(request);

    public GenerateOrganizationApiKeyResponse GenerateOrganizationApiKey(GenerateOrganizationApiKeyRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).GenerateOrganizationApiKey(request);

    public ReportUndeliveredDocumentResponse ReportUndeliveredDocument(ReportUndeliveredDocumentRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).ReportUndeliveredDocument(request);

    public NotifyImportResponse NotifyImport(NotifyImportRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).NotifyImport(request);

    public GetDocumentElectronicIdResponse GetDocumentElectronicId(GetDocumentElectronicIdRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).GetDocumentElectronicId(request);

    public CheckAmsStatusResponse CheckAmsStatus(CheckAmsStatusRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).CheckAmsStatus(request);

    public GetOutgoingDocumentFiskStatusResponse GetOutgoingDocumentFiskStatus(GetOutgoingDocumentFiskStatusRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).GetOutgoingDocumentFiskStatus(request);

    public GetIncomingDocumentFiskStatusResponse GetIncomingDocumentFiskStatus(GetIncomingDocumentFiskStatusRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).GetIncomingDocumentFiskStatus(request);

    public GetDocumentVisualizationResponse GetDocumentVisualization(GetDocumentVisualizationRequest request)
        => FiscalizationProviderFactory.Create(_httpClient, request.ProviderSettings).GetDocumentVisualization(request);
}

/// <summary>
/// Maps a settings object to the concrete provider that the service's forwarding methods call into.
/// </summary>
internal static class FiscalizationProviderFactory
{
    /// <summary>
    /// Each supported ProviderType maps to exactly one provider class. The HTTP-based providers
    /// receive the shared client, while the Test provider is built from settings alone. Any other
    /// enum value throws NotSupportedException with the type in the message, so unknown providers
    /// fail at creation before any request is sent.
    /// </summary>
    public static FiscalizationProviderBase Create(FiscalizationHttpClient httpClient, FiscalizationProviderSettings settings)
    => settings.ProviderType switch
    {
        FiscalizationProviderType.MojERacun => new MerEInvoiceProvider(httpClient, settings),
        FiscalizationProviderType.Fina => new FinaEInvoiceProvider(httpClient, settings),
        FiscalizationProviderType.LorvodorERacun => new LorvodorEInvoiceProvider(httpClient, settings),
        FiscalizationProviderType.EPoslovanje => new EPoslovanjeEInvoiceProvider(httpClient, settings),
        FiscalizationProviderType.Test => new TestEInvoiceProvider(settings),
        _ => throw new NotSupportedException($"The provider type '{settings.ProviderType}' is not supported.")
    };
}
