/*
 * Exposes the fiscalization e-invoice operations as one service. Each operation method builds a
 * fresh provider from the request's ProviderSettings through FiscalizationProviderFactory, passes
 * the same request to it, and returns the provider's response unchanged. No provider instance or
 * other state is kept between calls, so every call works only with the settings carried by its own
 * request. ValidateProviderConfiguration works differently: it calls no provider and checks the
 * settings locally against the SupportedFiscalizationProviders catalogue, collecting
 * FiscalizationError entries. The two lookup methods also read that static catalogue directly.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Net4
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lorvodor.Ecr.FiscalizationHR20.Enums;
    using Lorvodor.Ecr.FiscalizationHR20.Messaging;
    using Lorvodor.Ecr.FiscalizationHR20.Models;

    /// <summary>
    /// Stateless facade: every public operation depends only on its argument, so one instance can
    /// serve requests with different provider settings.
    /// </summary>
    public class Fiscalization20HRService : IFiscalization20HRService
    {
        /// <summary>
        /// Adds a license key to the Rebex library's key collection each time the service is
        /// constructed, before any provider can be created through it.
        /// </summary>
        public Fiscalization20HRService()
        {
            Rebex.Licensing.Keys.Add("REBEX-LICENSE-KEY-PLACEHOLDER");
        }
        
        public ChangeIncomingDocumentStatusResponse ChangeIncomingDocumentStatus(ChangeIncomingDocumentStatusRequest request)
        {
            // The request itself supplies the settings. A null request throws
            // NullReferenceException here, null ProviderSettings throws inside the factory, and an
            // unknown ProviderType throws NotSupportedException, all before any provider call.
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);

            return provider.ChangeIncomingDocumentStatus(request);
        }
        
        public EchoResponse Echo(EchoRequest request)
        {
            // Follows the same create-then-delegate pattern as the other operations; the provider
            // is dropped once the call returns.
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);

            return provider.Echo(request);
        }
        
        public GetIncomingDocumentResponse GetIncomingDocument(GetIncomingDocumentRequest request)
        {
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);

            return provider.GetIncomingDocument(request);
        }

        public GetOutgoingDocumentResponse GetOutgoingDocument(GetOutgoingDocumentRequest request)
        {
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);

            return provider.GetOutgoingDocument(request);
        }

        public MarkInvoiceAsPaidResponse MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest request)
        {
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);

            return provider.MarkInvoiceAsPaid(request);
        }

        public QueryInboxResponse QueryInbox(QueryInboxRequest request)
        {
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);

            return provider.QueryInbox(request);
        }

        public QueryOutboxResponse QueryOutbox(QueryOutboxRequest request)
        {
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);

            return provider.QueryOutbox(request);
        }

        public SendOutgoingDocumentResponse SendOutgoingDocument(SendOutgoingDocumentRequest request)
        {
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);

            return provider.SendOutgoingDocument(request);
        }

        public GetDocumentVisualizationResponse GetDocumentVisualization(GetDocumentVisualizationRequest request)
        {
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);

            return provider.GetDocumentVisualization(request);
        }

        /// <summary>
        /// Checks the settings in two stages. Missing settings, authentication, organization or tax
        /// number each stop at once with a single error. After that point, the provider, software
        /// ID and credential checks keep adding errors, so the caller gets all of them together.
        /// </summary>
        public ValidateProviderConfigurationResponse ValidateProviderConfiguration(ValidateProviderConfigurationRequest request)
        {
            var response = new ValidateProviderConfigurationResponse();

            var settings = request.ProviderSettings;

            var errors = new List<FiscalizationError>();

            if (settings == null)
            {
                errors.Add(new FiscalizationError("ProviderSettingsMissing", "Postavke providera nisu definirane"));
                response.Errors = errors;
                response.Success = false;
                return response;
            }

            // Read only after the null check above, since reading them from null settings would
            // throw.
            var providerType = settings.ProviderType;
            var authenticationType = settings.ProviderAuthenticationType;

            if (settings != null)
            {
                if (settings.Authentication == null)
                {
                    errors.Add(new FiscalizationError("AuthenticationMissing", "Postavke autentikacije nisu definirane"));
                    response.Errors = errors;
                    response.Success = false;
                    return response;
                }

                if (settings.Organization == null)
                {
                    errors.Add(new FiscalizationError("OrganizationMissing", "Podaci o organizaciji nisu definirani"));
                    response.Errors = errors;
                    response.Success = false;
                    return response;
                }

                if (settings.Organization != null && string.IsNullOrEmpty(settings.Organization.TaxNumber))
                {
                    errors.Add(new FiscalizationError("OrganizationTaxNumberMissing", "OIB poslovnog subjekta nije definiran"));
                    response.Errors = errors;
                    response.Success = false;
                    return response;
                }

                // Find returns the first catalogue entry with a matching ProviderType, or null if
                // there is none. Null gives UnsupportedProvider and skips the software ID and
                // authentication checks.
                var providerInfo = SupportedFiscalizationProviders.Providers.Find(p => p.ProviderType == providerType);

                if (providerInfo == null)
                {
                    errors.Add(new FiscalizationError("UnsupportedProvider", "Nepodržani provider"));
                }
                else
                {
                    // Only providers flagged IsSoftwareIdRequired need SoftwareId. An empty string
                    // counts as missing here but whitespace does not, unlike the credential checks
                    // below, which use IsNullOrWhiteSpace.
                    if (providerInfo.IsSoftwareIdRequired && string.IsNullOrEmpty(settings.SoftwareId))
                    {
                        errors.Add(new FiscalizationError("SoftwareIdMissing", "Software ID nije definiran"));
                    }

                    // A provider with a null or empty AuthenticationTypes array rejects every
                    // authentication type.
                    if (providerInfo.AuthenticationTypes == null || providerInfo.AuthenticationTypes.Length == 0)
                    {
                        errors.Add(new FiscalizationError("UnsupportedAuthenticationType", "Nepodržani tip autentikacije"));
                    }
                    else if (Array.Exists(providerInfo.AuthenticationTypes, at => at.Id == authenticationType))
                    {
                        // The chosen type must be listed for the provider and also be one of the
                        // three handled cases. Example: the provider lists UsernamePassword,
                        // Username is "  " and Password is null, which gives UserNameMissing and
                        // PasswordMissing, so the response ends with Success false and two errors.
                        switch (authenticationType)
                        {
                            case ProviderAuthenticationTypeEnum.UsernamePassword:
                                if (string.IsNullOrWhiteSpace(settings.Authentication.Username))
                                {
                                    errors.Add(new FiscalizationError("UserNameMissing", "Korisničko ime nije definirano"));
                                }

                                if (string.IsNullOrWhiteSpace(settings.Authentication.Password))
                                {
                                    errors.Add(new FiscalizationError("PasswordMissing", "Lozinka nije definirana"));
                                }
                                break;
                            case ProviderAuthenticationTypeEnum.Certificate:
                                // For certificates only presence is checked here; nothing inside
                                // the certificate is inspected.
                                if (settings.Authentication.Certificate == null)
                                {
                                    errors.Add(new FiscalizationError("CertificateMissing", "Certifikat "));
                                }
                                break;
                            case ProviderAuthenticationTypeEnum.ApiToken:
                                if (string.IsNullOrWhiteSpace(settings.Authentication.ApiToken))
                                {
                                    errors.Add(new FiscalizationError("ApiTokenMissing", "API token nije definiran"));
                                }
                                break;
                            // Reached when the provider lists an authentication type that has no
                            // credential check in this switch.
                            default:
                                errors.Add(new FiscalizationError("UnsupportedAuthenticationType", "Nepodržani tip autentikacije"));
                                break;
                        }
                    }
                    else
                    {
                        // The type is not offered by this provider, for example Certificate chosen
                        // for a provider whose list holds only ApiToken.
                        errors.Add(new FiscalizationError("UnsupportedAuthenticationType", "Nepodržani tip autentikacije"));
                    }
                }
            }

            // Errors is assigned only on failure; on success it keeps whatever default the
            // response object has.
            if (errors.Any())
            {
                response.Errors = errors;
                response.Success = false;
            } else
            {
                response.Success = true;
            }

            return response;
        }

        /// <summary>
        /// Returns the same catalogue that ValidateProviderConfiguration searches, so the list
        /// shown to callers matches what validation accepts.
        /// </summary>
        public List<FiscalizationProviderInfo> GetSupportedProviders()
        {
            return SupportedFiscalizationProviders.Providers;
        }

        /// <summary>
        /// ToList builds a new list on every call, so adding or removing items in the result leaves
        /// the catalogue's AuthentificationTypes collection untouched.
        /// </summary>
        public List<ProviderAuthenticationType> GetAuthentificationTypes()
        {
            return SupportedFiscalizationProviders.AuthentificationTypes.ToList();
        }

        public RegisterOrganizationResponse RegisterOrganization(RegisterOrganizationRequest request)
        {
            // Organization and account management operations from here on use the same per-request
            // provider pattern as the document operations above.
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);
            return provider.RegisterOrganization(request);
        }

        public GetApiUsageInfoResponse GetApiUsageInfo(GetApiUsageInfoRequest request)
        {
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);
            return provider.GetApiUsageInfo(request);
        }

        public FindOrganizationByVatNumberResponse FindOrganizationByVatNumber(FindOrganizationByVatNumberRequest request)
        {
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);
            return provider.FindOrganizationByVatNumber(request);
        }

        public CreateOrganizationUserResponse CreateOrganizationUser(CreateOrganizationUserRequest request)
        {
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);
            return provider.CreateOrganizationUser(request);
        }

        public GenerateOrganizationApiKeyResponse GenerateOrganizationApiKey(GenerateOrganizationApiKeyRequest request)
        {
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);
            return provider.GenerateOrganizationApiKey(request);
        }

        public ReportUndeliveredDocumentResponse ReportUndeliveredDocument(ReportUndeliveredDocumentRequest request)
        {
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);
            return provider.ReportUndeliveredDocument(request);
        }

        public NotifyImportResponse NotifyImport(NotifyImportRequest request)
        {
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);
            return provider.NotifyImport(request);
        }

        public GetDocumentElectronicIdResponse GetDocumentElectronicId(GetDocumentElectronicIdRequest request)
        {
            // Electronic ID lookup is passed through unchanged; any error reporting comes from the
            // provider's response.
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);
            return provider.GetDocumentElectronicId(request);
        }

        public CheckAmsStatusResponse CheckAmsStatus(CheckAmsStatusRequest request)
        {
            // Status checks below carry their own ProviderSettings, so one call may query a
            // different provider than the previous one.
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);
            return provider.CheckAmsStatus(request);
        }

        public GetOutgoingDocumentFiskStatusResponse GetOutgoingDocumentFiskStatus(GetOutgoingDocumentFiskStatusRequest request)
        {
            // Fiscal status lookups for outgoing and incoming documents are separate provider
            // calls, each built from its own request.
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);
            return provider.GetOutgoingDocumentFiskStatus(request);
        }

        public GetIncomingDocumentFiskStatusResponse GetIncomingDocumentFiskStatus(GetIncomingDocumentFiskStatusRequest request)
        {
            var provider = FiscalizationProviderFactory.Create(request.ProviderSettings);
            return provider.GetIncomingDocumentFiskStatus(request);
        }
    }
}
