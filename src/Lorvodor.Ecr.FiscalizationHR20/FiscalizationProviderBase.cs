/*
 * Defines the contract every fiscalization provider implementation must fulfil, with one abstract
 * operation per request type, each taking a request object and returning its matching response,
 * and no shared behaviour in the base. The only state is the provider type and settings, which the
 * protected two-argument constructor captures once and exposes read-only to subclasses. A subclass
 * built through the parameterless constructor gets null settings and the enum's zero value as its
 * type, so it must not rely on those two properties.
 */
using System.Security.Cryptography.X509Certificates;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;

namespace Lorvodor.Ecr.FiscalizationHR20
{
    /// <summary>
    /// Base class which should be extended by all implementors of fiscalization API providers
    /// </summary>
    public abstract class FiscalizationProviderBase
    {
        /// <summary>
        /// Assigned only by the two-argument constructor, so it stays null for providers created
        /// through the parameterless one.
        /// </summary>
        private FiscalizationProviderSettings _providerSettings;
        /// <summary>
        /// Left at default(FiscalizationProviderType), the enum value 0, when the parameterless
        /// constructor is used.
        /// </summary>
        private FiscalizationProviderType _providerType;

        /// <summary>
        /// Default (implicit) constructor used for custom (external) fiscalization providers - providers that do not have their permanent place in the fiscalization service
        /// </summary>
        protected FiscalizationProviderBase()
        {

        }

        /// <summary>
        /// Explicit constructor used for standard (internal) fiscalization providers
        /// </summary>
        protected FiscalizationProviderBase(FiscalizationProviderType providerType, FiscalizationProviderSettings providerSettings)
        {
            _providerType = providerType;
            _providerSettings = providerSettings;
        }

        /// <summary>
        /// There is no setter, so subclasses can read the settings but cannot replace them after
        /// construction.
        /// </summary>
        protected FiscalizationProviderSettings ProviderSettings { get { return _providerSettings; } }
        protected FiscalizationProviderType ProviderType { get { return _providerType; } }

        /// <summary>
        /// The base supplies no default bodies, so a concrete provider must implement every
        /// operation below, including ones its entry in SupportedFiscalizationProviders does not
        /// list as a capability.
        /// </summary>
        public abstract EchoResponse Echo(EchoRequest request);

        public abstract SendOutgoingDocumentResponse SendOutgoingDocument(SendOutgoingDocumentRequest request);
        public abstract QueryInboxResponse QueryInbox(QueryInboxRequest request);
        public abstract GetIncomingDocumentResponse GetIncomingDocument(GetIncomingDocumentRequest request);
        public abstract QueryOutboxResponse QueryOutbox(QueryOutboxRequest request);
        public abstract GetOutgoingDocumentResponse GetOutgoingDocument(GetOutgoingDocumentRequest request);
        public abstract ChangeIncomingDocumentStatusResponse ChangeIncomingDocumentStatus(ChangeIncomingDocumentStatusRequest request);
        public abstract MarkInvoiceAsPaidResponse MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest request);

        /// <summary>
        /// Four of these five operations match capabilities that only the LorvodorERacun entry in
        /// SupportedFiscalizationProviders lists; GenerateOrganizationApiKey has no matching
        /// capability there.
        /// </summary>
        public abstract RegisterOrganizationResponse RegisterOrganization(RegisterOrganizationRequest request);
        public abstract GetApiUsageInfoResponse GetApiUsageInfo(GetApiUsageInfoRequest request);
        public abstract FindOrganizationByVatNumberResponse FindOrganizationByVatNumber(FindOrganizationByVatNumberRequest request);
        public abstract CreateOrganizationUserResponse CreateOrganizationUser(CreateOrganizationUserRequest request);
        public abstract GenerateOrganizationApiKeyResponse GenerateOrganizationApiKey(GenerateOrganizationApiKeyRequest request);

        /// <summary>
        /// Each catalogue entry lists either UndelivedDocumentAutomaticReporting or
        /// UndelivedDocumentManualReporting, but every provider still has to implement this method.
        /// </summary>
        public abstract ReportUndeliveredDocumentResponse ReportUndeliveredDocument(ReportUndeliveredDocumentRequest request);

        /// <summary>
        /// The NotifyImport capability is listed only for MojERacun, and CheckOrganizationAmsStatus
        /// is listed for MojERacun, LorvodorERacun and EPoslovanje.
        /// </summary>
        public abstract NotifyImportResponse NotifyImport(NotifyImportRequest request);
        public abstract GetDocumentElectronicIdResponse GetDocumentElectronicId(GetDocumentElectronicIdRequest request);
        public abstract CheckAmsStatusResponse CheckAmsStatus(CheckAmsStatusRequest request);
        public abstract GetDocumentVisualizationResponse GetDocumentVisualization(GetDocumentVisualizationRequest request);

        /// <summary>
        /// Query document fiscalization details about sent document.
        /// </summary>
        public abstract GetOutgoingDocumentFiskStatusResponse GetOutgoingDocumentFiskStatus(GetOutgoingDocumentFiskStatusRequest request);

        /// <summary>
        /// Query document fiscalization details about received document.
        /// </summary>
        public abstract GetIncomingDocumentFiskStatusResponse GetIncomingDocumentFiskStatus(GetIncomingDocumentFiskStatusRequest request);
    }
}
