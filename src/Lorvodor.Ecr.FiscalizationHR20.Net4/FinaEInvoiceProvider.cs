/*
 * Implements the provider operations against a SOAP e-invoice web service. Each networked
 * operation asks FinaMessageHandler to build a request message, signs it into an envelope with the
 * configured certificate, and posts it to the send or the receive endpoint with a fixed SOAP
 * action. It then stores the raw request and raw reply on the response and hands the reply back to
 * the handler for parsing. Outgoing documents are first serialized and signed by an external JSON
 * signing service, and the signed UBL is embedded before the envelope is signed. Endpoints and the
 * signer token come from ProviderCustomConfiguration keys, falling back to built-in values chosen
 * by IsProduction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Exceptions;
using Lorvodor.Ecr.FiscalizationHR20.Helpers.Xml;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Helpers.Http;
using Lorvodor.Ecr.FiscalizationHR20.Providers.Fina;
using Lorvodor.Ecr.FiscalizationHR20.Providers.Fina.Models;
namespace Lorvodor.Ecr.FiscalizationHR20.Net4
{
    /// <summary>
    /// Standardni provider for Fina E-Invoice system.
    /// </summary>
    internal class FinaEInvoiceProvider : FiscalizationProviderBase
    {
        /// <summary>
        /// Shared by every networked operation to build each request and parse each reply; it is
        /// created from ProviderSettings in the constructor, so it works from the same settings
        /// object as the base class.
        /// </summary>
        private FinaMessageHandler _messageHandler;

        /// <summary>
        /// Endpoint used by Echo, SendOutgoingDocument and ReportUndeliveredDocument; the
        /// constructor picks one of these two by IsProduction unless Fina.SendService.Url overrides
        /// it with a non-empty value.
        /// </summary>
        const string SEND_DEMO_URL = "https://prezdigitalneusluge.fina.hr/SendB2BOutgoingInvoicePKIWebService/services/SendB2BOutgoingInvoicePKIWebService";
        const string SEND_PRODUCTION_URL = "https://webservisi.fina.hr/SendB2BOutgoingInvoicePKIWebService/services/SendB2BOutgoingInvoicePKIWebService";

        /// <summary>
        /// Endpoint used by all list, fetch, status-change and fiscalization-status calls,
        /// including QueryOutbox and both branches of GetDocumentElectronicId; chosen like the send
        /// URL but through the Fina.ReceiveService.Url key.
        /// </summary>
        const string RECEIVE_DEMO_URL = "https://prezdigitalneusluge.fina.hr/B2BFinaInvoiceWebService/services/B2BFinaInvoiceWebService";
        const string RECEIVE_PRODUCTION_URL = "https://webservisi.fina.hr/B2BFinaInvoiceWebService/services/B2BFinaInvoiceWebService";

        // External Signing Service Settings
        const string SIGN_API_DEMO_URL = "https://ubl-signer.example/api/ubl/sign-document";
        /// <summary>
        /// Fallback value sent in the X-Api-Token header when Fina.SignService.ApiToken is missing
        /// or empty; GetSignApiToken picks this one when IsProduction is false.
        /// </summary>
        const string SIGN_API_DEMO_KEY = "<SIGN_API_KEY>";

        /// <summary>
        /// The signer URL constants are picked by GetSignApiUrl on every signing call rather than
        /// stored in a field, and a non-empty Fina.SignService.Url entry replaces whichever one
        /// IsProduction selects.
        /// </summary>
        const string SIGN_API_PRODUCTION_URL = "https://ubl-signer.example/api/ubl/sign-document";
        const string SIGN_API_PRODUCTION_KEY = "<SIGN_API_KEY>";

        /// <summary>
        /// Resolved once at construction, so later edits to ProviderCustomConfiguration do not move
        /// these endpoints, unlike the signer URL and token, which are read again on each signing
        /// call.
        /// </summary>
        private readonly string _wsBaseSendUrl;
        private readonly string _wsBaseReceiveUrl;

        /// <summary>
        /// GetServiceUrl reads ProviderSettings from the base class, so the URLs are resolved only
        /// after the base constructor has run; the IsProduction test here reads the settings
        /// argument directly.
        /// </summary>
        public FinaEInvoiceProvider(FiscalizationProviderSettings settings)
            : base(FiscalizationProviderType.Fina, settings)
        {
            _messageHandler = new FinaMessageHandler(ProviderSettings);
            // Example: with IsProduction false and no Fina.SendService.Url entry, the demo send
            // constant is used; an entry holding an empty string falls back to the same constant.
            _wsBaseSendUrl = GetServiceUrl("Fina.SendService.Url", settings.IsProduction ? SEND_PRODUCTION_URL : SEND_DEMO_URL);
            _wsBaseReceiveUrl = GetServiceUrl("Fina.ReceiveService.Url", settings.IsProduction ? RECEIVE_PRODUCTION_URL : RECEIVE_DEMO_URL);
        }

        private FinaEInvoiceProvider()
        {
        }

        /// <summary>
        /// Provjera dostupnosti servisa i valjanosti certifikata za potpisivanje - Echo
        /// </summary>
        public override EchoResponse Echo(EchoRequest request)
        {
            // Echo counts as successful only if the post completes and ProcessEchoResponse returns
            // without throwing; nothing from the handler is stored, so a bad reply must surface as
            // an exception to mark the call failed.
            var result = new EchoResponse();

            try
            {
                // Build and sign the request
                var echoMessage = _messageHandler.BuildEchoRequest();
                // The same certificate from ProviderSettings.Authentication is used to sign the
                // envelope and is also passed to PostSoapRequest for the call itself.
                string requestBody = XmlHelper.SignXmlAndBuildEnvelope(echoMessage, ProviderSettings.Authentication.Certificate);
                // Stored before the post, so a failed call still returns the exact request that
                // was sent.
                result.ProviderRawRequest = requestBody;

                // Use WebRequestHelper to make the actual SOAP request to FINA
                var responseXml = WebRequestHelper.PostSoapRequest(
                    _wsBaseSendUrl,
                    "http://fina.hr/eracun/b2b/Echo",
                    requestBody,
                    ProviderSettings.Authentication.Certificate,
                    60000);

                // Stored before parsing, so if the handler throws, the failed response still
                // carries the raw reply for diagnosis.
                result.ProviderRawResponse = responseXml;

                // Process the response using the shared messageHandler
                _messageHandler.ProcessEchoResponse(responseXml);

                result.Success = true;
            }
            catch (FiscalizationException fex)
            {
                // A FiscalizationException brings its own error list, which replaces the
                // response's list as a whole; any other exception is appended as one EchoFailed
                // error.
                result.Success = false;
                result.Errors = fex.Errors;
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                // The message embeds ex.ToString(), so the full exception text including the stack
                // trace ends up in the returned error.
                var error = new FiscalizationError("EchoFailed", $"Echo request failed. Ex: {ex.ToString()}");
                result.Errors.Add(error);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Upit nepreuzetih (primljenih) UBL račun XML dokumenata
        /// </summary>
        public override QueryInboxResponse QueryInbox(QueryInboxRequest request)
        {
            // The date range, status and optional identifier go straight into the list request;
            // the identifier is also handed to the parser along with the reply.
            var invoicesResponse = new QueryInboxResponse();

            try
            {
                var dateFrom = request.DateFrom;
                var dateTo = request.DateTo;
                var documentStatus = request.DocumentStatus;

                var requestMessage = _messageHandler.BuildGetIncomingInvoiceListRequest(
                    dateFrom, dateTo, documentStatus, request.DocumentIdentifier);

                string requestBody = XmlHelper.SignXmlAndBuildEnvelope(requestMessage, ProviderSettings.Authentication.Certificate);
                invoicesResponse.ProviderRawRequest = requestBody;

                // List queries go to the receive endpoint, not the send endpoint used by Echo and
                // sending.
                var responseXml = WebRequestHelper.PostSoapRequest(
                    _wsBaseReceiveUrl,
                    "http://fina.hr/eracun/b2b/GetB2BIncomingInvoiceList",
                    requestBody,
                    ProviderSettings.Authentication.Certificate,
                    60000);

                invoicesResponse.ProviderRawResponse = responseXml;

                invoicesResponse.Documents = _messageHandler.ProcessGetInboundInvoiceListResponse(
                    responseXml, request.DocumentIdentifier);

                invoicesResponse.Success = true;
            }
            catch (FiscalizationException fex)
            {
                invoicesResponse.Success = false;
                invoicesResponse.Errors = fex.Errors;
                return invoicesResponse;
            }
            catch (Exception ex)
            {
                invoicesResponse.Success = false;
                var error = new FiscalizationError("QueryInboxFailed", $"QueryInbox zahtjev nije prošao. Ex: {ex.ToString()}");
                invoicesResponse.Errors.Add(error);
                return invoicesResponse;
            }

            return invoicesResponse;
        }

        /// <summary>
        /// Slanje UBL račun XML dokumenta
        /// </summary>
        public override SendOutgoingDocumentResponse SendOutgoingDocument(SendOutgoingDocumentRequest request)
        {
            // Two signatures are applied in order: first the UBL document itself by the external
            // signer, then the whole request message by XmlHelper with the local certificate. The
            // second signature is computed over a message that already contains the signed
            // document, so the steps cannot be swapped.
            var responseValue = new SendOutgoingDocumentResponse();

            try
            {
                // The signer receives XML text, so the document object is serialized before
                // anything else.
                var invoiceXml = request.Document.SerializeToXmlString();

                // Use external signing service
                var tagName = "Invoice";

                // Only CreditNote changes the root tag name; every other DocumentType is sent to
                // the signer as Invoice.
                if (request.Document.DocumentType == DocumentTypeEnum.CreditNote)
                {
                    tagName = "CreditNote";
                }

                // Any signer failure arrives as a FiscalizationException, which the first catch
                // below turns into the response errors, so no SOAP call is made in that case.
                string signedXml = GetSignedXmlFromExternalService(tagName, invoiceXml);

                var requestMessage = _messageHandler.BuildSendOutgoingInvoice(request, signedXml);

                string requestBody = XmlHelper.SignXmlAndBuildEnvelope(requestMessage, ProviderSettings.Authentication.Certificate);
                responseValue.ProviderRawRequest = requestBody;

                var responseXml = WebRequestHelper.PostSoapRequest(
                    _wsBaseSendUrl,
                    "http://fina.hr/eracun/b2b/SendB2BOutgoingInvoice",
                    requestBody,
                    ProviderSettings.Authentication.Certificate,
                    60000);

                responseValue.ProviderRawResponse = responseXml;

                // The reply is reduced to the identifier returned by
                // ProcessSendB2BOutgoingInvoiceResponse; a reply the handler rejects throws
                // instead and leaves DocumentIdentifier unset.
                responseValue.DocumentIdentifier = _messageHandler.ProcessSendB2BOutgoingInvoiceResponse(responseXml);

                responseValue.Success = true;
            }
            catch (FiscalizationException fex)
            {
                responseValue.Success = false;
                responseValue.Errors = fex.Errors;
                return responseValue;
            }
            catch (Exception ex)
            {
                responseValue.Success = false;
                var error = new FiscalizationError("SendOutgoingDocumentFailed", $"SendOutgoingDocument zahtjev nije prošao. Ex: {ex.ToString()}");
                responseValue.Errors.Add(error);
                return responseValue;
            }

            return responseValue;
        }

        /// <summary>
        /// Dohvat specifičnog primljenog (inbox) UBL računa po jedinstvenom identifikatoru
        /// </summary>
        public override GetIncomingDocumentResponse GetIncomingDocument(GetIncomingDocumentRequest request)
        {
            // Fetches one inbox document by identifier; the identifier is passed both to the
            // request builder and to the parser.
            var getIncomingXMLDocumentResponse = new GetIncomingDocumentResponse();

            try
            {
                string documentIdentifier = request.DocumentIdentifier;

                var requestMessage = _messageHandler.BuildIncomingDocumentRequest(documentIdentifier);

                string requestBody = XmlHelper.SignXmlAndBuildEnvelope(requestMessage, ProviderSettings.Authentication.Certificate);
                getIncomingXMLDocumentResponse.ProviderRawRequest = requestBody;

                var responseXml = WebRequestHelper.PostSoapRequest(
                    _wsBaseReceiveUrl,
                    "http://fina.hr/eracun/b2b/GetB2BIncomingInvoice",
                    requestBody,
                    ProviderSettings.Authentication.Certificate,
                    60000);

                getIncomingXMLDocumentResponse.ProviderRawResponse = responseXml;

                var incomingDocumentResult = _messageHandler.ProcessGetIncomingDocumentResponse(documentIdentifier, responseXml);

                // A null parse result leaves Document, status, identifier and original XML unset
                // but still reports Success, so callers must check Document rather than rely on
                // Success alone.
                if (incomingDocumentResult != null)
                {
                    getIncomingXMLDocumentResponse.Document = incomingDocumentResult.Document;
                    getIncomingXMLDocumentResponse.DocumentStatus = incomingDocumentResult.DocumentStatus;
                    getIncomingXMLDocumentResponse.DocumentIdentifier = incomingDocumentResult.DocumentIdentifier;
                    getIncomingXMLDocumentResponse.OriginalXmlDocument = incomingDocumentResult.OriginalXmlDocument;
                }

                getIncomingXMLDocumentResponse.Success = true;
            }
            catch (FiscalizationException fex)
            {
                getIncomingXMLDocumentResponse.Success = false;
                getIncomingXMLDocumentResponse.Errors = fex.Errors;
                return getIncomingXMLDocumentResponse;
            }
            catch (Exception ex)
            {
                getIncomingXMLDocumentResponse.Success = false;
                var error = new FiscalizationError("GetIncomingDocumentFailed", $"GetIncomingDocument zahtjev nije prošao. Ex: {ex.ToString()}");
                getIncomingXMLDocumentResponse.Errors.Add(error);
                return getIncomingXMLDocumentResponse;
            }

            return getIncomingXMLDocumentResponse;
        }
        
        
        /// <summary>
        /// Upit poslanih UBL račun XML dokumenata
        /// </summary>
        public override QueryOutboxResponse QueryOutbox(QueryOutboxRequest request)
        {
            // Mirrors QueryInbox for sent documents, posting to the receive endpoint with the
            // outgoing-list action; the identifier is used in the request and again in the parser
            // call.
            var invoicesResponse = new QueryOutboxResponse();
            
            try
            {
                var dateFrom = request.DateFrom;
                var dateTo = request.DateTo;
                var documentStatus = request.DocumentStatus;
                var documentIdentifier = request.DocumentIdentifier;
                var requestMessage = _messageHandler.BuildGetOutgoingInvoiceListRequest(dateFrom, dateTo, documentStatus, documentIdentifier);

                string requestBody = XmlHelper.SignXmlAndBuildEnvelope(requestMessage, ProviderSettings.Authentication.Certificate);
                invoicesResponse.ProviderRawRequest = requestBody;

                var responseXml = WebRequestHelper.PostSoapRequest(
                    _wsBaseReceiveUrl,
                    "http://fina.hr/eracun/b2b/GetB2BOutgoingInvoiceList",
                    requestBody,
                    ProviderSettings.Authentication.Certificate,
                    60000);

                invoicesResponse.ProviderRawResponse = responseXml;

                invoicesResponse.Documents = _messageHandler.ProcessGetOutgoingInvoiceListResponse(
                    responseXml, request.DocumentIdentifier);

                invoicesResponse.Success = true;
            }
            catch (FiscalizationException fex)
            {
                invoicesResponse.Success = false;
                invoicesResponse.Errors = fex.Errors;
                return invoicesResponse;
            }
            catch (Exception ex)
            {
                invoicesResponse.Success = false;
                var error = new FiscalizationError("QueryOutboxFailed", $"QueryOutbox zahtjev nije prošao. Ex: {ex.ToString()}");
                invoicesResponse.Errors.Add(error);
                return invoicesResponse;
            }
            
            return invoicesResponse;
        }

        /// <summary>
        /// Dohvat specifičnog poslanog (outbox) UBL računa po jedinstvenom identifikatoru
        /// </summary>
        public override GetOutgoingDocumentResponse GetOutgoingDocument(GetOutgoingDocumentRequest request)
        {
            // Unlike GetIncomingDocument there is no null check on the parse result, so a null
            // from ProcessGetB2BOutgoingInvoice ends in the generic catch as a
            // GetOutgoingDocumentFailed error.
            var getOutgoingDocumentResponse = new GetOutgoingDocumentResponse();
            
            try
            {
                string documentIdentifier = request.DocumentIdentifier;

                var requestMessage = _messageHandler.BuildGetOutgoingDocumentRequest(documentIdentifier);

                string requestBody = XmlHelper.SignXmlAndBuildEnvelope(requestMessage, ProviderSettings.Authentication.Certificate);
                getOutgoingDocumentResponse.ProviderRawRequest = requestBody;

                var responseXml = WebRequestHelper.PostSoapRequest(
                    _wsBaseReceiveUrl,
                    "http://fina.hr/eracun/b2b/GetB2BOutgoingInvoice",
                    requestBody,
                    ProviderSettings.Authentication.Certificate,
                    60000);

                getOutgoingDocumentResponse.ProviderRawResponse = responseXml;

                var outgoingDocumentResult = _messageHandler.ProcessGetB2BOutgoingInvoice(documentIdentifier, responseXml);

                getOutgoingDocumentResponse.Document = outgoingDocumentResult.Document;
                getOutgoingDocumentResponse.DocumentStatus = outgoingDocumentResult.DocumentStatus;
                getOutgoingDocumentResponse.DocumentIdentifier = outgoingDocumentResult.DocumentIdentifier;
                getOutgoingDocumentResponse.OriginalXmlDocument = outgoingDocumentResult.OriginalXmlDocument;

                getOutgoingDocumentResponse.Success = true;
            }
            catch (FiscalizationException fex)
            {
                getOutgoingDocumentResponse.Success = false;
                getOutgoingDocumentResponse.Errors = fex.Errors;
                return getOutgoingDocumentResponse;
            }
            catch (Exception ex)
            {
                getOutgoingDocumentResponse.Success = false;
                var error = new FiscalizationError("GetOutgoingDocumentFailed", $"GetOutgoingDocument zahtjev nije prošao. Ex: {ex.ToString()}");
                getOutgoingDocumentResponse.Errors.Add(error);
                return getOutgoingDocumentResponse;
            }
            
            return getOutgoingDocumentResponse;
        }

        /// <summary>
        /// Promjena statusa primljenog (inbox) UBL računa na Fina E-računu
        /// </summary>
        public override ChangeIncomingDocumentStatusResponse ChangeIncomingDocumentStatus(ChangeIncomingDocumentStatusRequest request)
        {
            // The whole request object goes to the builder. The reply is only checked by
            // ProcessChangeB2BIncomingInvoiceStatus, and the identifier on the response is copied
            // from the request, not read from the reply.
            var changeIncomingDocumentStatusResponse = new ChangeIncomingDocumentStatusResponse();

            try
            {
                var requestMessage = _messageHandler.BuildChangeIncomingDocumentStatusRequest(request);

                string requestBody = XmlHelper.SignXmlAndBuildEnvelope(requestMessage, ProviderSettings.Authentication.Certificate);
                changeIncomingDocumentStatusResponse.ProviderRawRequest = requestBody;

                var responseXml = WebRequestHelper.PostSoapRequest(
                    _wsBaseReceiveUrl,
                    "http://fina.hr/eracun/b2b/ChangeB2BIncomingInvoiceStatus",
                    requestBody,
                    ProviderSettings.Authentication.Certificate,
                    60000);

                changeIncomingDocumentStatusResponse.ProviderRawResponse = responseXml;
                
                _messageHandler.ProcessChangeB2BIncomingInvoiceStatus(responseXml);
                
                changeIncomingDocumentStatusResponse.DocumentIdentifier = request.DocumentIdentifier;
                changeIncomingDocumentStatusResponse.Success = true;
            }
            catch (FiscalizationException fex)
            {
                changeIncomingDocumentStatusResponse.Success = false;
                changeIncomingDocumentStatusResponse.Errors = fex.Errors;
                return changeIncomingDocumentStatusResponse;
            }
            catch (Exception ex)
            {
                changeIncomingDocumentStatusResponse.Success = false;
                var error = new FiscalizationError("ChangeIncomingDocumentStatusFailed", $"ChangeIncomingDocumentStatus zahtjev nije prošao. Ex: {ex.ToString()}");
                changeIncomingDocumentStatusResponse.Errors.Add(error);
                return changeIncomingDocumentStatusResponse;
            }
            
            return changeIncomingDocumentStatusResponse;
        }

        /// <summary>
        /// Plaćanje poslanog računa na Fina E-računu
        /// </summary>
        public override MarkInvoiceAsPaidResponse MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest request)
        {
            // Marking as paid is sent as an outgoing-invoice status change built from the whole
            // request. No identifier is copied onto the response, and success means only that the
            // handler accepted the reply without throwing.
            var markInvoiceAsPaidResponse = new MarkInvoiceAsPaidResponse();

            try
            {
                var requestMessage = _messageHandler.BuildChangeOutgoingInvoiceStatusRequest(request);

                string requestBody = XmlHelper.SignXmlAndBuildEnvelope(requestMessage, ProviderSettings.Authentication.Certificate);
                markInvoiceAsPaidResponse.ProviderRawRequest = requestBody;

                var responseXml = WebRequestHelper.PostSoapRequest(
                    _wsBaseReceiveUrl,
                    "http://fina.hr/eracun/b2b/ChangeB2BOutgoingInvoiceStatus",
                    requestBody,
                    ProviderSettings.Authentication.Certificate,
                    60000);

                markInvoiceAsPaidResponse.ProviderRawResponse = responseXml;
                
                _messageHandler.ProcessChangeOutgoingInvoiceStatusResponse(responseXml);
                
                markInvoiceAsPaidResponse.Success = true;
            }
            catch (FiscalizationException fex)
            {
                markInvoiceAsPaidResponse.Success = false;
                markInvoiceAsPaidResponse.Errors = fex.Errors;
                return markInvoiceAsPaidResponse;
            }
            catch (Exception ex)
            {
                markInvoiceAsPaidResponse.Success = false;
                var error = new FiscalizationError("MarkInvoiceAsPaidFailed", $"MarkInvoiceAsPaid zahtjev nije prošao. Ex: {ex.ToString()}");
                markInvoiceAsPaidResponse.Errors.Add(error);
                return markInvoiceAsPaidResponse;
            }
            
            return markInvoiceAsPaidResponse;
        }

        /// <summary>
        /// Nije podržano - samo za E-Invoice
        /// </summary>
        public override RegisterOrganizationResponse RegisterOrganization(RegisterOrganizationRequest request)
        {
            // Fails at once without any network call or exception, giving callers the same Success
            // false and Errors shape as a rejected request.
            var response = new RegisterOrganizationResponse();
            var error = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        /// <summary>
        /// Nije podržano - samo za E-Invoice
        /// </summary>
        public override GetApiUsageInfoResponse GetApiUsageInfo(GetApiUsageInfoRequest request)
        {
            var response = new GetApiUsageInfoResponse();
            var error = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        /// <summary>
        /// Potpisuje dokument putem vanjskog servisa za potpisivanje (UBL Signer).
        /// Ovo prebacuje teret računanja potpisa s lokalnog servera na vanjski sustav.
        /// </summary>
        /// <param name="tagName">Korijenski XML tag dokumenta (npr. "Invoice")</param>
        /// <param name="documentXml">Nepotpisani UBL XML dokumenta.</param>
        /// <returns>Potpisani UBL XML dokument kao string.</returns>
        public string GetSignedXmlFromExternalService(string tagName, string documentXml)
        {
            // Posts the unsigned document as JSON built by the handler, authenticated with the
            // X-Api-Token header, and returns only the SignedXml field of the parsed reply. Any
            // failure, including a FiscalizationException raised inside, is rewrapped as one
            // ExternalSigningFailed error, so callers see a single error code for the whole
            // signing step.
            try
            {
                // URL and token are resolved on every call, so configuration changes take effect
                // on the next signing without recreating the provider.
                var signApiUrl = GetSignApiUrl();
                var requestJson = _messageHandler.BuildSigningRequest(tagName, documentXml);
                var headers = new Dictionary<string, string>
                {
                    { "X-Api-Token", GetSignApiToken() }
                };
                
                // The signer call gets a timeout value of 30000, half the 60000 passed to each
                // SOAP call.
                var responseJson = WebRequestHelper.PostJsonWithHeaders(
                    signApiUrl,
                    requestJson,
                    headers,
                    30000);

                var signedResult = _messageHandler.ProcessSigningResponse(responseJson);
                return signedResult.SignedXml;
            }
            catch (Exception ex)
            {
                throw new FiscalizationException(new FiscalizationError(
                    "ExternalSigningFailed", 
                    $"Potpisivanje dokumenta putem vanjskog servisa nije uspjelo. Ex: {ex.ToString()}"));
            }
        }

        private string GetSignApiUrl()
        {
            return GetServiceUrl("Fina.SignService.Url", ProviderSettings.IsProduction ? SIGN_API_PRODUCTION_URL : SIGN_API_DEMO_URL);
        }

        /// <summary>
        /// A key that is present with a null or empty value counts as absent. For example,
        /// Fina.ReceiveService.Url set to an empty string yields the demo or production constant
        /// passed in as defaultUrl.
        /// </summary>
        private string GetServiceUrl(string key, string defaultUrl)
        {
            if (ProviderSettings.ProviderCustomConfiguration != null &&
                ProviderSettings.ProviderCustomConfiguration.ContainsKey(key))
            {
                var url = ProviderSettings.ProviderCustomConfiguration[key];
                if (!string.IsNullOrEmpty(url))
                    return url;
            }

            return defaultUrl;
        }

        /// <summary>
        /// Same lookup rule as GetServiceUrl but with a fixed key, and with the fallback chosen
        /// here by IsProduction instead of passed in.
        /// </summary>
        private string GetSignApiToken()
        {
            if (ProviderSettings.ProviderCustomConfiguration != null &&
                ProviderSettings.ProviderCustomConfiguration.ContainsKey("Fina.SignService.ApiToken"))
            {
                var token = ProviderSettings.ProviderCustomConfiguration["Fina.SignService.ApiToken"];
                if (!string.IsNullOrEmpty(token))
                    return token;
            }

            return ProviderSettings.IsProduction ? SIGN_API_PRODUCTION_KEY : SIGN_API_DEMO_KEY;
        }

        /// <summary>
        /// Nije podržano - samo za E-Invoice
        /// </summary>
        public override FindOrganizationByVatNumberResponse FindOrganizationByVatNumber(FindOrganizationByVatNumberRequest request)
        {
            // Returns the OperationNotSupported failure without contacting the service.
            var response = new FindOrganizationByVatNumberResponse();
            var error = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        /// <summary>
        /// Nije podržano - samo za E-Invoice
        /// </summary>
        public override CreateOrganizationUserResponse CreateOrganizationUser(CreateOrganizationUserRequest request)
        {
            var response = new CreateOrganizationUserResponse();
            var error = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        /// <summary>
        /// Nije podržano - samo za E-Invoice
        /// </summary>
        public override GenerateOrganizationApiKeyResponse GenerateOrganizationApiKey(GenerateOrganizationApiKeyRequest request)
        {
            var response = new GenerateOrganizationApiKeyResponse();
            var error = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        /// <summary>
        /// Follows the SendOutgoingDocument path with a reporting action: external signing with the
        /// same Invoice or CreditNote tag rule, then envelope signing, then the send endpoint.
        /// Unlike sending, nothing is read from the reply beyond the handler's check.
        /// </summary>
        public override ReportUndeliveredDocumentResponse ReportUndeliveredDocument(ReportUndeliveredDocumentRequest request)
        {
            var responseValue = new ReportUndeliveredDocumentResponse();

            try
            {
                var invoiceXml = request.Document.SerializeToXmlString();
                
                var tagName = "Invoice";

                if (request.Document.DocumentType == DocumentTypeEnum.CreditNote)
                {
                    tagName = "CreditNote";
                }

                string signedXml = GetSignedXmlFromExternalService(tagName, invoiceXml);

                var requestMessage = _messageHandler.BuildReportUndeliveredDocumentRequest(request, signedXml);

                string requestBody = XmlHelper.SignXmlAndBuildEnvelope(requestMessage, ProviderSettings.Authentication.Certificate);
                responseValue.ProviderRawRequest = requestBody;

                var responseXml = WebRequestHelper.PostSoapRequest(
                    _wsBaseSendUrl,
                    "http://fina.hr/eracun/b2b/SendB2BOutgoingInvoiceReporting",
                    requestBody,
                    ProviderSettings.Authentication.Certificate,
                    60000);

                responseValue.ProviderRawResponse = responseXml;

               _messageHandler.ProcessReportUndeliveredDocumentRequest(responseXml);
               
               responseValue.Success = true;
            }
            catch (FiscalizationException fex)
            {
                responseValue.Success = false;
                responseValue.Errors = fex.Errors;
                return responseValue;
            }
            catch (Exception ex)
            {
                responseValue.Success = false;
                var error = new FiscalizationError("ReportUndeliveredFailed", $"ReportUndelivered zahtjev nije prošao. Ex: {ex.ToString()}");
                responseValue.Errors.Add(error);
                return responseValue;
            }

            return responseValue;
        }

        public override NotifyImportResponse NotifyImport(NotifyImportRequest request)
        {
            // Import notification is not offered here; the OperationNotSupported failure is
            // returned without a network call.
            var response = new NotifyImportResponse();
            var error = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        /// <summary>
        /// Maps a supplier's own document number and issue date to the service's document ids. It
        /// lists every document of that issue day in the requested direction and filters the list
        /// locally, with no identifier-based query.
        /// </summary>
        public override GetDocumentElectronicIdResponse GetDocumentElectronicId(GetDocumentElectronicIdRequest request)
        {
            var response = new GetDocumentElectronicIdResponse();

            try
            {
                if (request.DocumentDirection == DocumentDirectionEnum.Outgoing)
                {
                    // The range spans one day from DocumentIssueDate: an issue date at midnight
                    // gives midnight through 23:59:59.9999999 of that day, because one tick is
                    // taken off the next midnight. Undefined status and a null identifier are
                    // passed for the other two filters.
                    var requestMessage = _messageHandler.BuildGetOutgoingInvoiceListRequest(
                        request.DocumentIssueDate,
                        request.DocumentIssueDate.AddDays(1).AddTicks(-1),
                        DocumentStatusEnum.Undefined,
                        null);

                    string requestBody = XmlHelper.SignXmlAndBuildEnvelope(requestMessage, ProviderSettings.Authentication.Certificate);
                    response.ProviderRawRequest = requestBody;

                    var responseXml = WebRequestHelper.PostSoapRequest(
                        _wsBaseReceiveUrl,
                        "http://fina.hr/eracun/b2b/GetB2BOutgoingInvoiceList",
                        requestBody,
                        ProviderSettings.Authentication.Certificate,
                        60000);

                    response.ProviderRawResponse = responseXml;

                    // The parser also receives a null identifier, matching the null passed to the
                    // builder.
                    var documents = _messageHandler.ProcessGetOutgoingInvoiceListResponse(responseXml, null);

                    if (documents != null && documents.Any())
                    {
                        // Matches SupplierDocumentId case-insensitively and requires the same
                        // issue year; entries without an issue date are dropped, and the newest
                        // ids come first. Several ids come back when more than one listed document
                        // carries the same number.
                        response.ElectronicIds = documents
                            .Where(d => string.Equals(d.SupplierDocumentId, request.DocumentId, StringComparison.OrdinalIgnoreCase))
                            .Where(d => d.DocumentIssueDate.HasValue && d.DocumentIssueDate.Value.Year == request.DocumentIssueDate.Year)
                            .OrderByDescending(d => d.DocumentIssueDate)
                            .Select(d => d.DocumentId)
                            .ToList();
                    }
                    else
                    {
                        // A null or empty list still ends in Success with no ids, so a document
                        // that is not found is not reported as an error.
                        response.ElectronicIds = new List<string>();
                    }
                }
                else
                {
                    var requestMessage = _messageHandler.BuildGetIncomingInvoiceListRequest(
                        request.DocumentIssueDate,
                        request.DocumentIssueDate.AddDays(1).AddTicks(-1),
                        DocumentStatusEnum.Undefined,
                        null);

                    string requestBody = XmlHelper.SignXmlAndBuildEnvelope(requestMessage, ProviderSettings.Authentication.Certificate);
                    response.ProviderRawRequest = requestBody;

                    var responseXml = WebRequestHelper.PostSoapRequest(
                        _wsBaseReceiveUrl,
                        "http://fina.hr/eracun/b2b/GetB2BIncomingInvoiceList",
                        requestBody,
                        ProviderSettings.Authentication.Certificate,
                        60000);

                    response.ProviderRawResponse = responseXml;

                    var documents = _messageHandler.ProcessGetInboundInvoiceListResponse(responseXml, null);

                    if (documents != null && documents.Any())
                    {
                        // Incoming matches add an optional supplier filter: when SupplierVatNumber
                        // is set, SupplierId must contain it as a case-sensitive substring. No
                        // ordering is applied on this branch, so ids keep the order the parser
                        // returned.
                        response.ElectronicIds = documents
                            .Where(d => string.Equals(d.SupplierDocumentId, request.DocumentId, StringComparison.OrdinalIgnoreCase))
                            .Where(d => d.DocumentIssueDate.HasValue && d.DocumentIssueDate.Value.Year == request.DocumentIssueDate.Year)
                            .Where(d => string.IsNullOrEmpty(request.SupplierVatNumber) || d.SupplierId.Contains(request.SupplierVatNumber))
                            .Select(d => d.DocumentId)
                            .ToList();
                    }
                    else
                    {
                        response.ElectronicIds = new List<string>();
                    }
                }

                // Reached by both branches; ElectronicIds is always assigned by this point,
                // possibly as an empty list.
                response.Success = true;
            }
            catch (FiscalizationException fex)
            {
                response.Success = false;
                response.Errors = fex.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var error = new FiscalizationError("GetDocumentElectronicIdFailed", $"GetDocumentElectronicId zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Reports the organization as registered and the call as successful without contacting any
        /// service; the request is not read.
        /// </summary>
        public override CheckAmsStatusResponse CheckAmsStatus(CheckAmsStatusRequest request)
        {
            var response = new CheckAmsStatusResponse
            {
                IsAmsRegistered = true
            };
            
            response.Success = true;

            return response;
        }

        public override GetOutgoingDocumentFiskStatusResponse GetOutgoingDocumentFiskStatus(GetOutgoingDocumentFiskStatusRequest request)
        {
            // The handler receives the response already holding the raw request, raw reply and
            // DocumentIdentifier, plus the unsigned request message. The object it returns
            // replaces this local, and Success is then set on that returned object.
            var getOutgoingDocumentFiscalizationStatusResponse = new GetOutgoingDocumentFiskStatusResponse();

            try
            {
                var requestMessage = _messageHandler.BuildGetOutgoingDocumentFiscalizationStatusRequest(request.DocumentIdentifier);

                string requestBody = XmlHelper.SignXmlAndBuildEnvelope(requestMessage, ProviderSettings.Authentication.Certificate);
                getOutgoingDocumentFiscalizationStatusResponse.ProviderRawRequest = requestBody;

                var responseXml = WebRequestHelper.PostSoapRequest(
                    _wsBaseReceiveUrl,
                    "http://fina.hr/eracun/b2b/GetB2BOutgoingInvoiceFiskStatus",
                    requestBody,
                    ProviderSettings.Authentication.Certificate,
                    60000);

                getOutgoingDocumentFiscalizationStatusResponse.ProviderRawResponse = responseXml;

                // A null reply becomes a FiscalizationException, so the first catch reports it as
                // GetOutgoingDocumentStatusFailed with the empty-reply message instead of handing
                // null to the handler.
                if (responseXml == null)
                {
                    throw new FiscalizationException(new FiscalizationError("GetOutgoingDocumentStatusFailed", "Odgovor na zahtjev je prazan."));
                }

                getOutgoingDocumentFiscalizationStatusResponse.DocumentIdentifier = request.DocumentIdentifier;

                // If the handler throws, the local still holds the original object, so the catch
                // blocks record the errors on the pre-handler response with its raw request and
                // reply intact.
                getOutgoingDocumentFiscalizationStatusResponse = _messageHandler.ProcessGetOutgoingDocumentFiscalizationStatus(
                    getOutgoingDocumentFiscalizationStatusResponse,
                    responseXml,
                    requestMessage);

                getOutgoingDocumentFiscalizationStatusResponse.Success = true;
            }
            catch (FiscalizationException fex)
            {
                getOutgoingDocumentFiscalizationStatusResponse.Success = false;
                getOutgoingDocumentFiscalizationStatusResponse.Errors = fex.Errors;
                return getOutgoingDocumentFiscalizationStatusResponse;
            }
            catch (Exception ex)
            {
                getOutgoingDocumentFiscalizationStatusResponse.Success = false;
                var error = new FiscalizationError("GetOutgoingDocumentStatusFailed", $"GetOutgoingDocumentStatusFailed zahtjev nije prošao. Ex: {ex.ToString()}");
                getOutgoingDocumentFiscalizationStatusResponse.Errors.Add(error);
                return getOutgoingDocumentFiscalizationStatusResponse;
            }

            return getOutgoingDocumentFiscalizationStatusResponse;
        }

        public override GetIncomingDocumentFiskStatusResponse GetIncomingDocumentFiskStatus(GetIncomingDocumentFiskStatusRequest request)
        {
            // Same flow as GetOutgoingDocumentFiskStatus, using the incoming builder, SOAP action
            // and parser, and the same null-reply guard.
            var getIncomingDocumentFiscalizationStatusResponse = new GetIncomingDocumentFiskStatusResponse();

            try
            {
                var requestMessage = _messageHandler.BuildGetIncomingDocumentFiscalizationStatusRequest(request.DocumentIdentifier);

                string requestBody = XmlHelper.SignXmlAndBuildEnvelope(requestMessage, ProviderSettings.Authentication.Certificate);
                getIncomingDocumentFiscalizationStatusResponse.ProviderRawRequest = requestBody;

                var responseXml = WebRequestHelper.PostSoapRequest(
                    _wsBaseReceiveUrl,
                    "http://fina.hr/eracun/b2b/GetB2BIncomingInvoiceFiskStatus",
                    requestBody,
                    ProviderSettings.Authentication.Certificate,
                    60000);

                getIncomingDocumentFiscalizationStatusResponse.ProviderRawResponse = responseXml;

                if (responseXml == null)
                {
                    throw new FiscalizationException(new FiscalizationError("GetIncomingDocumentStatusFailed", "Odgovor na zahtjev je prazan."));
                }

                getIncomingDocumentFiscalizationStatusResponse.DocumentIdentifier = request.DocumentIdentifier;

                getIncomingDocumentFiscalizationStatusResponse = _messageHandler.ProcessGetIncomingDocumentFiscalizationStatus(
                    getIncomingDocumentFiscalizationStatusResponse,
                    responseXml,
                    requestMessage);

                getIncomingDocumentFiscalizationStatusResponse.Success = true;
            }
            catch (FiscalizationException fex)
            {
                getIncomingDocumentFiscalizationStatusResponse.Success = false;
                getIncomingDocumentFiscalizationStatusResponse.Errors = fex.Errors;
                return getIncomingDocumentFiscalizationStatusResponse;
            }
            catch (Exception ex)
            {
                getIncomingDocumentFiscalizationStatusResponse.Success = false;
                var error = new FiscalizationError("GetIncomingDocumentStatusFailed", $"GetIncomingDocumentStatusFailed zahtjev nije prošao. Ex: {ex.ToString()}");
                getIncomingDocumentFiscalizationStatusResponse.Errors.Add(error);
                return getIncomingDocumentFiscalizationStatusResponse;
            }

            return getIncomingDocumentFiscalizationStatusResponse;
        }

        public override GetDocumentVisualizationResponse GetDocumentVisualization(GetDocumentVisualizationRequest request)
        {
            // Visualization is not offered by this provider; the OperationNotSupported failure is
            // returned without a network call.
            var response = new GetDocumentVisualizationResponse();
            var error = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }
    }
}
