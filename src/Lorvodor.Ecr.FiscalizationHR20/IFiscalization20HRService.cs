/*
 * Declares a fiscalization service contract as an interface with no implementation here. Each
 * document, inbox, outbox, status and organization operation takes one request object and returns
 * its own response type, so callers depend only on these message shapes. Two members instead take
 * no arguments and return plain lists. The interface imposes no call order or shared state; any
 * such rules belong to the implementing class.
 */
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using System.Collections.Generic;

namespace Lorvodor.Ecr.FiscalizationHR20
{
    public interface IFiscalization20HRService
    {
        ValidateProviderConfigurationResponse ValidateProviderConfiguration(
            ValidateProviderConfigurationRequest request);

        EchoResponse Echo(EchoRequest request);
        SendOutgoingDocumentResponse SendOutgoingDocument(SendOutgoingDocumentRequest request);
        /// <summary>
        /// Inbox and outbox each get a query member and a single-document getter, with separate
        /// request and response types for each direction.
        /// </summary>
        QueryInboxResponse QueryInbox(QueryInboxRequest request);
        GetIncomingDocumentResponse GetIncomingDocument(GetIncomingDocumentRequest request);
        QueryOutboxResponse QueryOutbox(QueryOutboxRequest request);
        GetOutgoingDocumentResponse GetOutgoingDocument(GetOutgoingDocumentRequest request);
        ChangeIncomingDocumentStatusResponse ChangeIncomingDocumentStatus(
            ChangeIncomingDocumentStatusRequest request);

        MarkInvoiceAsPaidResponse MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest request);
        /// <summary>
        /// Unlike the request/response members, these two return bare lists, so there is no
        /// response object through which a caller could receive a status alongside the data.
        /// </summary>
        List<FiscalizationProviderInfo> GetSupportedProviders();
        List<ProviderAuthenticationType> GetAuthentificationTypes();

        RegisterOrganizationResponse RegisterOrganization(
            RegisterOrganizationRequest request);

        GetApiUsageInfoResponse GetApiUsageInfo(GetApiUsageInfoRequest request);

        FindOrganizationByVatNumberResponse FindOrganizationByVatNumber(
            FindOrganizationByVatNumberRequest request);

        CreateOrganizationUserResponse CreateOrganizationUser(CreateOrganizationUserRequest request);
        GenerateOrganizationApiKeyResponse GenerateOrganizationApiKey(GenerateOrganizationApiKeyRequest request);
        ReportUndeliveredDocumentResponse ReportUndeliveredDocument(ReportUndeliveredDocumentRequest request);
        NotifyImportResponse NotifyImport(NotifyImportRequest request);
        GetDocumentElectronicIdResponse GetDocumentElectronicId(GetDocumentElectronicIdRequest request);
        CheckAmsStatusResponse CheckAmsStatus(CheckAmsStatusRequest request);
        GetDocumentVisualizationResponse GetDocumentVisualization(GetDocumentVisualizationRequest request);
        GetOutgoingDocumentFiskStatusResponse GetOutgoingDocumentFiskStatus(GetOutgoingDocumentFiskStatusRequest request);
        GetIncomingDocumentFiskStatusResponse GetIncomingDocumentFiskStatus(GetIncomingDocumentFiskStatusRequest request);
    }
}
