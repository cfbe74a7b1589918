/*
 * Holds a static catalogue of five built-in fiscalization providers: MojERacun, Fina,
 * LorvodorERacun, EPoslovanje and Test. For each provider it records a display name, whether it is
 * a test provider, whether a software ID is required, which authentication method it accepts and
 * which optional capabilities it offers. A second array lists the three authentication types that
 * the catalogue uses. Static initializers fill both members when the class is first used, and
 * nothing shown here changes them afterwards.
 */
using System.Collections.Generic;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Models;

namespace Lorvodor.Ecr.FiscalizationHR20
{
    /// <summary>
    /// Capabilities do not remove methods: every provider deriving from FiscalizationProviderBase
    /// still implements all of its abstract operations, so code that needs a provider's supported
    /// features has to read this catalogue.
    /// </summary>
    public static class SupportedFiscalizationProviders
    {
        /// <summary>
        /// Readonly protects only the reference, so callers can still add, remove or edit entries
        /// in the list, and every other reader would see the change. Each entry names exactly one
        /// authentication type. Each entry also lists exactly one of the two undelivered-document
        /// reporting capabilities: Fina and Test use manual reporting, and the other three use
        /// automatic reporting.
        /// </summary>
        public static readonly List<FiscalizationProviderInfo> Providers = new List<FiscalizationProviderInfo>
        {
            new FiscalizationProviderInfo
            {
                // IsSoftwareIdRequired is set only here and on the EPoslovanje entry; the other
                // entries omit it and keep whatever default FiscalizationProviderInfo gives the
                // property. Only the Test entry sets IsTestProvider to true.
                ProviderType = FiscalizationProviderType.MojERacun,
                Name = "moj-eRačun",
                IsTestProvider = false,
                IsSoftwareIdRequired = true,
                AuthenticationTypes = new ProviderAuthenticationType[]{ ProviderAuthenticationType.UserNamePassword },
                Capabilities = new FiscalizationProviderCapability[]
                {
                    FiscalizationProviderCapability.UndelivedDocumentAutomaticReporting,
                    FiscalizationProviderCapability.NotifyImport,
                    FiscalizationProviderCapability.CheckOrganizationAmsStatus,
                    FiscalizationProviderCapability.ConfirmIncomingDocumentReceived
                }
            },
            new FiscalizationProviderInfo
            {
                ProviderType = FiscalizationProviderType.Fina,
                Name = "FINA",
                IsTestProvider = false,
                AuthenticationTypes = new ProviderAuthenticationType[]{ ProviderAuthenticationType.Certificate },
                Capabilities = new FiscalizationProviderCapability[]
                {
                    FiscalizationProviderCapability.UndelivedDocumentManualReporting,
                    FiscalizationProviderCapability.ConfirmIncomingDocumentReceived
                }
            },
            new FiscalizationProviderInfo
            {
                ProviderType = FiscalizationProviderType.LorvodorERacun,
                Name = "Lorvodor E-Račun",
                IsTestProvider = false,
                AuthenticationTypes = new ProviderAuthenticationType[]{ ProviderAuthenticationType.ApiToken },
                Capabilities = new FiscalizationProviderCapability[]
                {
                    FiscalizationProviderCapability.RegisterOrganization,
                    FiscalizationProviderCapability.GetApiUsageInfo,
                    FiscalizationProviderCapability.FindOrganizationByVatNumber,
                    FiscalizationProviderCapability.CreateOrganizationUser,
                    FiscalizationProviderCapability.UndelivedDocumentAutomaticReporting,
                    FiscalizationProviderCapability.CheckOrganizationAmsStatus,
                    FiscalizationProviderCapability.GetDocumentVisualization
                }
            },
            new FiscalizationProviderInfo
            {
                ProviderType = FiscalizationProviderType.EPoslovanje,
                Name = "ePoslovanje",
                IsTestProvider = false,
                IsSoftwareIdRequired = true,
                AuthenticationTypes = new ProviderAuthenticationType[]{ ProviderAuthenticationType.ApiToken },
                Capabilities = new FiscalizationProviderCapability[]
                {
                    FiscalizationProviderCapability.CheckOrganizationAmsStatus,
                    FiscalizationProviderCapability.GetDocumentVisualization,
                    FiscalizationProviderCapability.UndelivedDocumentAutomaticReporting
                }
            },
            new FiscalizationProviderInfo
            {
                ProviderType = FiscalizationProviderType.Test,
                Name = "Test Provider",
                IsTestProvider = true,
                AuthenticationTypes = new ProviderAuthenticationType[]{ ProviderAuthenticationType.UserNamePassword },
                Capabilities = new FiscalizationProviderCapability[]
                {
                    FiscalizationProviderCapability.UndelivedDocumentManualReporting
                }
            }
        };

        /// <summary>
        /// Lists each authentication type once, in the order UserNamePassword, Certificate,
        /// ApiToken. These are the same three types used by the Providers entries, but the array is
        /// written out separately. An authentication type added to an entry does not appear here
        /// unless it is also added to this array.
        /// </summary>
        public static readonly ProviderAuthenticationType[] AuthentificationTypes = new[]
        {
            ProviderAuthenticationType.UserNamePassword,
            ProviderAuthenticationType.Certificate,
            ProviderAuthenticationType.ApiToken
        };
    }
}
