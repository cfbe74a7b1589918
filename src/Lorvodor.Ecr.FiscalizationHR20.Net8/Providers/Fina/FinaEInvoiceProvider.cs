/*
 * Implements the provider operations against two SOAP web services through one fixed pipeline. The
 * message handler builds a typed request message, XmlHelper signs it with the configured
 * certificate and wraps it in a SOAP envelope, the shared HTTP client posts it with an
 * operation-specific SOAPAction header, and the handler parses the raw XML reply into the response
 * object. Document submissions first send the serialized document to a JSON signing service and
 * embed the signed XML it returns. Every public operation reports failure through Success and
 * Errors instead of throwing, and several return OperationNotSupported without any network call.
 */
using Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.B2BWebService;
using Lorvodor.Ecr.FiscalizationHR20.Contracts.Fina.SendB2BWebService;
using Lorvodor.Ecr.FiscalizationHR20.Exceptions;
using Lorvodor.Ecr.FiscalizationHR20.Helpers.Xml;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Net8.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Providers.Fina;
using Lorvodor.Ecr.FiscalizationHR20.Providers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;

namespace Lorvodor.Ecr.FiscalizationHR20.Net8.Providers.Fina
{
    /// <summary>
    /// Holds no per-call state of its own. Each operation builds its message from the request, and
    /// between calls only the HTTP client's default headers change.
    /// </summary>
    internal class FinaEInvoiceProvider : FiscalizationProviderBase
    {
        /// <summary>
        /// Shared by every operation. Each request starts by calling ClearDefaultRequestHeaders and
        /// then adds its own Accept header plus either a SOAPAction or a signing token, so no call
        /// relies on headers left by an earlier one.
        /// </summary>
        private readonly FiscalizationHttpClient _httpClient;
        /// <summary>
        /// Builds every request message and parses every reply. It is created once, in the public
        /// constructor, from ProviderSettings.
        /// </summary>
        private FinaMessageHandler _messageHandler;
        /// <summary>
        /// Target for Echo, SendOutgoingDocument and ReportUndeliveredDocument. It is resolved
        /// once, at construction.
        /// </summary>
        private readonly string _wsBaseSendUrl;
        /// <summary>
        /// Target for every query, status change and fiscal-status lookup, including both list
        /// calls inside GetDocumentElectronicId. It is resolved once, at construction.
        /// </summary>
        private readonly string _wsBaseReceiveUrl;

        // FINA SOAP
        private const string SEND_DEMO_URL = "https://prezdigitalneusluge.fina.hr/SendB2BOutgoingInvoicePKIWebService/services/SendB2BOutgoingInvoicePKIWebService";
        /// <summary>
        /// Endpoints come in demo/production pairs. IsProduction picks one address from each pair,
        /// and the Fina.SendService.Url or Fina.ReceiveService.Url configuration entries replace it
        /// when they hold a non-empty value.
        /// </summary>
        private const string SEND_PRODUCTION_URL = "https://webservisi.fina.hr/SendB2BOutgoingInvoicePKIWebService/services/SendB2BOutgoingInvoicePKIWebService";
        private const string RECEIVE_DEMO_URL = "https://prezdigitalneusluge.fina.hr/B2BFinaInvoiceWebService/services/B2BFinaInvoiceWebService";
        private const string RECEIVE_PRODUCTION_URL = "https://webservisi.fina.hr/B2BFinaInvoiceWebService/services/B2BFinaInvoiceWebService";

        // Sign API
        private const string SIGN_API_DEMO_URL = "https://ubl-signer.example/api/ubl/sign-document";
        /// <summary>
        /// Built-in signing token, used only when the configuration has no non-empty
        /// Fina.SignService.ApiToken entry; GetSignApiToken picks the demo or production one by
        /// IsProduction.
        /// </summary>
        private const string SIGN_API_DEMO_KEY = "<sign-api-token>";
        private const string SIGN_API_PRODUCTION_URL = "https://ubl-signer.example/api/ubl/sign-document";
        private const string SIGN_API_PRODUCTION_KEY = "<sign-api-token>";

        /// <summary>
        /// The settings go to the base constructor first. The body then builds the handler from
        /// ProviderSettings, keeps the caller's HTTP client, and resolves each SOAP endpoint: it
        /// starts from the production or demo default chosen by settings.IsProduction and is
        /// replaced by a non-empty custom value under its configuration key.
        /// </summary>
        public FinaEInvoiceProvider(FiscalizationHttpClient customHttpClient, FiscalizationProviderSettings settings)
            : base(FiscalizationProviderType.Fina, settings)
        {
            _messageHandler = new FinaMessageHandler(ProviderSettings);
            _httpClient = customHttpClient;
            _wsBaseSendUrl = GetServiceUrl("Fina.SendService.Url", settings.IsProduction ? SEND_PRODUCTION_URL : SEND_DEMO_URL);
            _wsBaseReceiveUrl = GetServiceUrl("Fina.ReceiveService.Url", settings.IsProduction ? RECEIVE_PRODUCTION_URL : RECEIVE_DEMO_URL);
        }

        /// <summary>
        /// Assigns nothing, so the client, handler and endpoint URLs stay null. A working instance
        /// needs the public constructor.
        /// </summary>
        private FinaEInvoiceProvider()
        {

        }

        /// <summary>
        /// Round-trip check against the send endpoint. The echo message is built without reading
        /// the request; it is signed, posted, and the reply is validated by the handler. Success
        /// becomes true only if every step, including the handler's check, finishes without
        /// throwing.
        /// </summary>
        public override EchoResponse Echo(EchoRequest request)
        {
            var response = new EchoResponse();

            try
            {
                var requestMessage = _messageHandler.BuildEchoRequest();
                // Signing happens before anything is sent. An exception here skips the post
                // entirely and ends in one of the catch blocks below.
                var signedEnvelope = XmlHelper.SignXmlAndBuildEnvelope<EchoMsg>(requestMessage, ProviderSettings.Authentication.Certificate);

                // Stored before posting, so callers can inspect the exact signed envelope even
                // when the HTTP call or reply parsing later fails.
                response.ProviderRawRequest = signedEnvelope;

                // Clearing must come first. Otherwise the X-Api-Token or SOAPAction set by a
                // previous call would still be present when this operation's headers are added.
                _httpClient.ClearDefaultRequestHeaders();
                _httpClient.SetAcceptHeader("text/xml");
                // The action value keeps its surrounding double quotes, as SOAP 1.1 writes
                // SOAPAction. Each operation below sends its own action name.
                _httpClient.AddDefaultHeader("SOAPAction", "\"http://fina.hr/eracun/b2b/Echo\"");

                var content = new StringContent(signedEnvelope, Encoding.UTF8, "text/xml");

                // Blocks on the asynchronous post; reading the body uses the same synchronous
                // wait.
                var httpResponse = _httpClient.Post(_wsBaseSendUrl, content).GetAwaiter().GetResult();

                // A non-success status first records the body as ProviderRawResponse and then
                // throws a FiscalizationException. The first catch turns it into a single
                // HttpRequestFailed error that carries the status code and body.
                if (!httpResponse.IsSuccessStatusCode)
                {
                    var errorResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = errorResponse;

                    throw new FiscalizationException(new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorResponse}"));
                }

                var rawResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = rawResponse;

                // Only its throwing matters here: nothing it produces is copied into the response
                // apart from the raw text already stored.
                _messageHandler.ProcessEchoResponse(rawResponse);

                response.Success = true;

            }
            catch (FiscalizationException ex)
            {
                // Errors is replaced by the exception's own list rather than appended to, so the
                // HttpRequestFailed error or the handler's errors become the whole error set.
                response.Success = false;
                response.Errors = ex.Errors;
                return response;
            }
            catch (Exception ex)
            {
                // Any other exception becomes one EchoFailed error. Its message holds the full
                // exception text, stack trace included.
                response.Success = false;
                var e = new FiscalizationError("EchoFailed", "Echo request failed. Ex: " + ex.ToString());
                response.Errors.Add(e);
                return response;
            }

            // Reached only when the try block finished, which means Success is true.
            return response;
        }

        /// <summary>
        /// Same pipeline as Echo but on the receive endpoint. The handler builds the status-change
        /// message from the whole request, and the reply is only validated, not read into the
        /// response.
        /// </summary>
        public override ChangeIncomingDocumentStatusResponse ChangeIncomingDocumentStatus(ChangeIncomingDocumentStatusRequest request)
        {
            var response = new ChangeIncomingDocumentStatusResponse();

            try
            {
                var requestMessage = _messageHandler.BuildChangeIncomingDocumentStatusRequest(request);
                var signedEnvelope = XmlHelper.SignXmlAndBuildEnvelope<ChangeB2BIncomingInvoiceStatusMsg>(requestMessage, ProviderSettings.Authentication.Certificate);

                response.ProviderRawRequest = signedEnvelope;

                _httpClient.ClearDefaultRequestHeaders();
                _httpClient.SetAcceptHeader("text/xml");
                _httpClient.AddDefaultHeader("SOAPAction", "\"http://fina.hr/eracun/b2b/ChangeB2BIncomingInvoiceStatus\"");

                var content = new StringContent(signedEnvelope, Encoding.UTF8, "text/xml");

                // Status changes for received documents go to the receive endpoint, not the send
                // endpoint.
                var httpResponse = _httpClient.Post(_wsBaseReceiveUrl, content).GetAwaiter().GetResult();

                if (!httpResponse.IsSuccessStatusCode)
                {
                    var errorResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = errorResponse;

                    throw new FiscalizationException(new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorResponse}"));
                }

                var rawResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = rawResponse;

                // Only whether this throws matters; on success the response carries just the raw
                // request and reply.
                _messageHandler.ProcessChangeB2BIncomingInvoiceStatus(rawResponse);

                response.Success = true;

            }
            catch (FiscalizationException ex)
            {
                response.Success = false;
                response.Errors = ex.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                // Unexpected exceptions are reported under ChangeIncomingDocumentStatusFailed with
                // the full exception text.
                var e = new FiscalizationError("ChangeIncomingDocumentStatusFailed", "ChangeIncomingDocumentStatus zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(e);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Fetches one received document by its identifier. The identifier is used to build the
        /// request and is passed to the parser again; the parsed result fills Document,
        /// DocumentStatus, DocumentIdentifier and OriginalXmlDocument.
        /// </summary>
        public override GetIncomingDocumentResponse GetIncomingDocument(GetIncomingDocumentRequest request)
        {
            var response = new GetIncomingDocumentResponse();

            try
            {
                var documentIdentifier = request.DocumentIdentifier;

                var requestMessage = _messageHandler.BuildIncomingDocumentRequest(documentIdentifier);
                var signedEnvelope = XmlHelper.SignXmlAndBuildEnvelope<GetB2BIncomingInvoiceMsg>(requestMessage, ProviderSettings.Authentication.Certificate);

                response.ProviderRawRequest = signedEnvelope;

                _httpClient.ClearDefaultRequestHeaders();
                _httpClient.SetAcceptHeader("text/xml");
                _httpClient.AddDefaultHeader("SOAPAction", "\"http://fina.hr/eracun/b2b/GetB2BIncomingInvoice\"");

                var content = new StringContent(signedEnvelope, Encoding.UTF8, "text/xml");

                var httpResponse = _httpClient.Post(_wsBaseReceiveUrl, content).GetAwaiter().GetResult();

                if (!httpResponse.IsSuccessStatusCode)
                {
                    var errorResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = errorResponse;

                    throw new FiscalizationException(new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorResponse}"));
                }

                var rawResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = rawResponse;

                // The handler gets the requested identifier as well as the reply. The
                // DocumentIdentifier copied below comes from the handler's result, not straight
                // from the request.
                var data = _messageHandler.ProcessGetIncomingDocumentResponse(documentIdentifier, rawResponse);
                response.Document = data.Document;
                response.DocumentStatus = data.DocumentStatus;
                response.DocumentIdentifier = data.DocumentIdentifier;
                response.OriginalXmlDocument = data.OriginalXmlDocument;

                // Set only after all four fields are copied; a parsing failure leaves them at
                // their initial values and Success false.
                response.Success = true;
            }
            catch (FiscalizationException ex)
            {
                response.Success = false;
                response.Errors = ex.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var e = new FiscalizationError("GetIncomingDocumentFailed", "GetIncomingDocument zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(e);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Counterpart of GetIncomingDocument for sent documents. It uses the GetB2BOutgoingInvoice
        /// action on the receive endpoint and copies the same four fields from the parsed result.
        /// </summary>
        public override GetOutgoingDocumentResponse GetOutgoingDocument(GetOutgoingDocumentRequest request)
        {
            var response = new GetOutgoingDocumentResponse();

            try
            {
                var documentIdentifier = request.DocumentIdentifier;

                var requestMessage = _messageHandler.BuildGetOutgoingDocumentRequest(documentIdentifier);
                var signedEnvelope = XmlHelper.SignXmlAndBuildEnvelope<GetB2BOutgoingInvoiceMsg>(requestMessage, ProviderSettings.Authentication.Certificate);

                response.ProviderRawRequest = signedEnvelope;

                _httpClient.ClearDefaultRequestHeaders();
                _httpClient.SetAcceptHeader("text/xml");
                _httpClient.AddDefaultHeader("SOAPAction", "\"http://fina.hr/eracun/b2b/GetB2BOutgoingInvoice\"");

                var content = new StringContent(signedEnvelope, Encoding.UTF8, "text/xml");

                // Outgoing-document queries also go to the receive endpoint; only submission and
                // reporting use the send endpoint.
                var httpResponse = _httpClient.Post(_wsBaseReceiveUrl, content).GetAwaiter().GetResult();

                if (!httpResponse.IsSuccessStatusCode)
                {
                    var errorResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = errorResponse;

                    throw new FiscalizationException(new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorResponse}"));
                }

                var rawResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = rawResponse;

                var data = _messageHandler.ProcessGetB2BOutgoingInvoice(documentIdentifier, rawResponse);
                response.Document = data.Document;
                response.DocumentStatus = data.DocumentStatus;
                response.DocumentIdentifier = data.DocumentIdentifier;
                response.OriginalXmlDocument = data.OriginalXmlDocument;

                response.Success = true;
            }
            catch (FiscalizationException ex)
            {
                response.Success = false;
                response.Errors = ex.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var e = new FiscalizationError("GetOutgoingDocumentFailed", "GetOutgoingDocument zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(e);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Implemented as an outgoing invoice status change. The handler turns the whole request
        /// into the status message, and the reply is only validated.
        /// </summary>
        public override MarkInvoiceAsPaidResponse MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest request)
        {
            var response = new MarkInvoiceAsPaidResponse();

            try
            {
                var requestMessage = _messageHandler.BuildChangeOutgoingInvoiceStatusRequest(request);
                var signedEnvelope = XmlHelper.SignXmlAndBuildEnvelope<ChangeB2BOutgoingInvoiceStatusMsg>(requestMessage, ProviderSettings.Authentication.Certificate);

                response.ProviderRawRequest = signedEnvelope;

                _httpClient.ClearDefaultRequestHeaders();
                _httpClient.SetAcceptHeader("text/xml");
                _httpClient.AddDefaultHeader("SOAPAction", "\"http://fina.hr/eracun/b2b/ChangeB2BOutgoingInvoiceStatus\"");

                var content = new StringContent(signedEnvelope, Encoding.UTF8, "text/xml");

                var httpResponse = _httpClient.Post(_wsBaseReceiveUrl, content).GetAwaiter().GetResult();

                if (!httpResponse.IsSuccessStatusCode)
                {
                    var errorResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = errorResponse;

                    throw new FiscalizationException(new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorResponse}"));
                }

                var rawResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = rawResponse;

                // Throws when the reply is not accepted, which ends in the FiscalizationException
                // or generic catch and leaves Success false.
                _messageHandler.ProcessChangeOutgoingInvoiceStatusResponse(rawResponse);

                response.Success = true;
            }
            catch (FiscalizationException ex)
            {
                response.Success = false;
                response.Errors = ex.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var e = new FiscalizationError("MarkInvoiceAsPaidFailed", "MarkInvoiceAsPaid zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(e);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Lists received documents for the request's date range and status, optionally narrowed by
        /// DocumentIdentifier. The same identifier is passed again to the list parser together with
        /// the reply.
        /// </summary>
        public override QueryInboxResponse QueryInbox(QueryInboxRequest request)
        {
            var response = new QueryInboxResponse();

            try
            {
                var dateFrom = request.DateFrom;
                var dateTo = request.DateTo;
                var documentStatus = request.DocumentStatus;

                var requestMessage = _messageHandler.BuildGetIncomingInvoiceListRequest(dateFrom, dateTo, documentStatus, request.DocumentIdentifier);
                var signedEnvelope = XmlHelper.SignXmlAndBuildEnvelope<GetB2BIncomingInvoiceListMsg>(requestMessage, ProviderSettings.Authentication.Certificate);

                response.ProviderRawRequest = signedEnvelope;

                _httpClient.ClearDefaultRequestHeaders();
                _httpClient.SetAcceptHeader("text/xml");
                _httpClient.AddDefaultHeader("SOAPAction", "\"http://fina.hr/eracun/b2b/GetB2BIncomingInvoiceList\"");

                var content = new StringContent(signedEnvelope, Encoding.UTF8, "text/xml");

                var httpResponse = _httpClient.Post(_wsBaseReceiveUrl, content).GetAwaiter().GetResult();

                if (!httpResponse.IsSuccessStatusCode)
                {
                    var errorResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = errorResponse;

                    throw new FiscalizationException(new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorResponse}"));
                }

                var rawResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = rawResponse;

                // Documents is set only from the handler's result; on any failure it keeps the
                // response's initial value.
                response.Documents = _messageHandler.ProcessGetInboundInvoiceListResponse(rawResponse, request.DocumentIdentifier);

                response.Success = true;
            }
            catch (FiscalizationException ex)
            {
                response.Success = false;
                response.Errors = ex.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var e = new FiscalizationError("QueryInboxFailed", "QueryInbox zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(e);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Outgoing-list counterpart of QueryInbox, using the GetB2BOutgoingInvoiceList action and
        /// the outgoing list parser.
        /// </summary>
        public override QueryOutboxResponse QueryOutbox(QueryOutboxRequest request)
        {
            var response = new QueryOutboxResponse();

            try
            {
                var dateFrom = request.DateFrom;
                var dateTo = request.DateTo;
                var documentStatus = request.DocumentStatus;

                var requestMessage = _messageHandler.BuildGetOutgoingInvoiceListRequest(dateFrom, dateTo, documentStatus, request.DocumentIdentifier);
                var signedEnvelope = XmlHelper.SignXmlAndBuildEnvelope<GetB2BOutgoingInvoiceListMsg>(requestMessage, ProviderSettings.Authentication.Certificate);

                response.ProviderRawRequest = signedEnvelope;

                _httpClient.ClearDefaultRequestHeaders();
                _httpClient.SetAcceptHeader("text/xml");
                _httpClient.AddDefaultHeader("SOAPAction", "\"http://fina.hr/eracun/b2b/GetB2BOutgoingInvoiceList\"");

                var content = new StringContent(signedEnvelope, Encoding.UTF8, "text/xml");

                var httpResponse = _httpClient.Post(_wsBaseReceiveUrl, content).GetAwaiter().GetResult();

                if (!httpResponse.IsSuccessStatusCode)
                {
                    var errorResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = errorResponse;

                    throw new FiscalizationException(new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorResponse}"));
                }

                var rawResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = rawResponse;

                // The request's DocumentIdentifier is forwarded to the parser here as well as into
                // the request message.
                response.Documents = _messageHandler.ProcessGetOutgoingInvoiceListResponse(rawResponse, request.DocumentIdentifier);

                response.Success = true;
            }
            catch (FiscalizationException ex)
            {
                response.Success = false;
                response.Errors = ex.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var e = new FiscalizationError("QueryOutboxFailed", "QueryOutbox zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(e);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Applies two signatures in order. First the external JSON service signs the serialized
        /// document; then the SOAP message that carries that signed document is signed with the
        /// local certificate. The reply yields the DocumentIdentifier assigned to the submission.
        /// </summary>
        public override SendOutgoingDocumentResponse SendOutgoingDocument(SendOutgoingDocumentRequest request)
        {
            var response = new SendOutgoingDocumentResponse();

            try
            {
                var invoiceXml = request.Document.SerializeToXmlString();
                // Root element name given to the signing service: CreditNote when DocumentType is
                // CreditNote, Invoice for every other type.
                var tagName = "Invoice";

                if (request.Document.DocumentType == DocumentTypeEnum.CreditNote)
                {
                    tagName = "CreditNote";
                }

                // Any signing failure arrives as a FiscalizationException with a SignServiceError.
                // The first catch returns it, and at that point ProviderRawRequest is still null
                // because no envelope was built.
                var signedXml = GetSignedXmlFromExternalService(tagName, invoiceXml);

                // The externally signed XML, not the unsigned invoiceXml, is what goes into the
                // outgoing message.
                var requestMessage = _messageHandler.BuildSendOutgoingInvoice(request, signedXml);
                var signedEnvelope = XmlHelper.SignXmlAndBuildEnvelope<SendB2BOutgoingInvoiceMsg>(requestMessage, ProviderSettings.Authentication.Certificate);

                response.ProviderRawRequest = signedEnvelope;

                _httpClient.ClearDefaultRequestHeaders();
                _httpClient.SetAcceptHeader("text/xml");
                _httpClient.AddDefaultHeader("SOAPAction", "\"http://fina.hr/eracun/b2b/SendB2BOutgoingInvoice\"");

                var content = new StringContent(signedEnvelope, Encoding.UTF8, "text/xml");

                // Submissions go to the send endpoint, unlike the queries.
                var httpResponse = _httpClient.Post(_wsBaseSendUrl, content).GetAwaiter().GetResult();

                if (!httpResponse.IsSuccessStatusCode)
                {
                    var errorResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = errorResponse;

                    throw new FiscalizationException(new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorResponse}"));
                }

                var rawResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = rawResponse;

                // The only value read from a successful reply; the handler extracts it from the
                // raw XML.
                response.DocumentIdentifier = _messageHandler.ProcessSendB2BOutgoingInvoiceResponse(rawResponse);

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
                var e = new FiscalizationError("SendOutgoingDocumentFailed", "SendOutgoingDocument zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(e);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Not offered by this provider. It returns OperationNotSupported with Success false,
        /// without network access and without throwing.
        /// </summary>
        public override RegisterOrganizationResponse RegisterOrganization(RegisterOrganizationRequest request)
        {
            var response = new RegisterOrganizationResponse();

            var e = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(e);
            response.Success = false;

            return response;
        }

        /// <summary>
        /// Unsupported in the same way as RegisterOrganization: one OperationNotSupported error and
        /// Success false.
        /// </summary>
        public override GetApiUsageInfoResponse GetApiUsageInfo(GetApiUsageInfoRequest request)
        {
            var response = new GetApiUsageInfoResponse();

            var e = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(e);
            response.Success = false;

            return response;
        }

        /// <summary>
        /// Signs the xml via external service and returns the signed xml 
        /// </summary>
        private string GetSignedXmlFromExternalService(string tagName, string documentXml)
        {
            // Resolved from ProviderSettings on every call, whereas the two SOAP endpoints were
            // resolved once in the constructor.
            var signUrl = GetSignApiUrl();

            // The handler builds the JSON body from the root tag name and the unsigned document
            // XML.
            var requestMessage = _messageHandler.BuildSigningRequest(tagName, documentXml);

            // Header setup runs outside the try. An exception here reaches the caller's generic
            // catch directly instead of being wrapped as a SignServiceError.
            _httpClient.ClearDefaultRequestHeaders();
            _httpClient.SetAcceptHeader("application/json");
            // The token travels as a header. The next SOAP operation clears it before adding its
            // own SOAPAction.
            _httpClient.AddDefaultHeader("X-Api-Token", GetSignApiToken());

            var content = new StringContent(requestMessage, Encoding.UTF8, "application/json");

            try
            {
                var httpResponse = _httpClient.Post(signUrl, content).GetAwaiter().GetResult();

                // A non-success status throws here, but the catch below wraps that exception
                // again, so the final SignServiceError message embeds this one's text, status and
                // body.
                if (!httpResponse.IsSuccessStatusCode)
                {
                    var errorResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    throw new FiscalizationException(new FiscalizationError("SignServiceError", $"Error while signing Electronic Document via external service. Status: {httpResponse.StatusCode}, Response: {errorResponse}"));
                }

                var rawResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                var signResponse = _messageHandler.ProcessSigningResponse(rawResponse);

                // Only SignedXml from the parsed reply is used; any other field the handler
                // returns is ignored.
                return signResponse.SignedXml;
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including network errors and handler parsing
                // errors, leaves as a single SignServiceError that carries the full exception
                // text.
                throw new FiscalizationException(new FiscalizationError("SignServiceError", "Error while signing Electronic Document via external service. Ex: " + ex.ToString()));
            }
        }


        /// <summary>
        /// IsProduction chooses between the built-in defaults, and a non-empty Fina.SignService.Url
        /// entry replaces either one.
        /// </summary>
        private string GetSignApiUrl()
        {
            return GetServiceUrl("Fina.SignService.Url", ProviderSettings.IsProduction
                ? SIGN_API_PRODUCTION_URL
                : SIGN_API_DEMO_URL);
        }

        /// <summary>
        /// Override lookup shared by all endpoints. It returns the configured value only when the
        /// configuration exists, contains the key and the value is neither null nor empty;
        /// otherwise it returns defaultUrl. For example, a key mapped to an empty string still
        /// yields the default.
        /// </summary>
        private string GetServiceUrl(string key, string defaultUrl)
        {
            if (ProviderSettings.ProviderCustomConfiguration != null &&
                ProviderSettings.ProviderCustomConfiguration.ContainsKey(key))
            {
                var customUrl = ProviderSettings.ProviderCustomConfiguration[key];
                if (!string.IsNullOrEmpty(customUrl))
                {
                    return customUrl;
                }
            }

            return defaultUrl;
        }

        /// <summary>
        /// Same override rule as GetServiceUrl, applied to the Fina.SignService.ApiToken key.
        /// Without a usable entry it falls back to the built-in token for the current environment.
        /// </summary>
        private string GetSignApiToken()
        {
            if (ProviderSettings.ProviderCustomConfiguration != null &&
                ProviderSettings.ProviderCustomConfiguration.ContainsKey("Fina.SignService.ApiToken"))
            {
                var customKey = ProviderSettings.ProviderCustomConfiguration["Fina.SignService.ApiToken"];
                if (!string.IsNullOrEmpty(customKey))
                {
                    return customKey;
                }
            }

            return ProviderSettings.IsProduction
                ? SIGN_API_PRODUCTION_KEY
                : SIGN_API_DEMO_KEY;
        }

        /// <summary>
        /// Unsupported: returns OperationNotSupported with Success false and sends nothing.
        /// </summary>
        public override FindOrganizationByVatNumberResponse FindOrganizationByVatNumber(FindOrganizationByVatNumberRequest request)
        {
            var response = new FindOrganizationByVatNumberResponse();

            var e = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(e);
            response.Success = false;

            return response;
        }

        /// <summary>
        /// Unsupported: returns OperationNotSupported with Success false and sends nothing.
        /// </summary>
        public override CreateOrganizationUserResponse CreateOrganizationUser(CreateOrganizationUserRequest request)
        {
            var response = new CreateOrganizationUserResponse();

            var e = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(e);
            response.Success = false;

            return response;
        }

        /// <summary>
        /// Unsupported: returns OperationNotSupported with Success false and sends nothing.
        /// </summary>
        public override GenerateOrganizationApiKeyResponse GenerateOrganizationApiKey(GenerateOrganizationApiKeyRequest request)
        {
            var response = new GenerateOrganizationApiKeyResponse();

            var e = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(e);
            response.Success = false;

            return response;
        }

        /// <summary>
        /// Follows SendOutgoingDocument's steps: choose the root tag, sign the document externally,
        /// embed it, sign the envelope and post to the send endpoint. It uses the reporting message
        /// and action instead, and the reply is only validated, so no identifier is returned.
        /// </summary>
        public override ReportUndeliveredDocumentResponse ReportUndeliveredDocument(ReportUndeliveredDocumentRequest request)
        {
            var response = new ReportUndeliveredDocumentResponse();

            try
            {
                var invoiceXml = request.Document.SerializeToXmlString();
                var tagName = "Invoice";

                if (request.Document.DocumentType == DocumentTypeEnum.CreditNote)
                {
                    tagName = "CreditNote";
                }

                // A SignServiceError here ends the operation before any SOAP message is built,
                // with ProviderRawRequest still null.
                var signedXml = GetSignedXmlFromExternalService(tagName, invoiceXml);

                var requestMessage = _messageHandler.BuildReportUndeliveredDocumentRequest(request, signedXml);
                var signedEnvelope = XmlHelper.SignXmlAndBuildEnvelope<SendB2BOutgoingInvoiceReportingMsg>(requestMessage, ProviderSettings.Authentication.Certificate);

                response.ProviderRawRequest = signedEnvelope;

                _httpClient.ClearDefaultRequestHeaders();
                _httpClient.SetAcceptHeader("text/xml");
                _httpClient.AddDefaultHeader("SOAPAction", "\"http://fina.hr/eracun/b2b/SendB2BOutgoingInvoiceReporting\"");

                var content = new StringContent(signedEnvelope, Encoding.UTF8, "text/xml");

                var httpResponse = _httpClient.Post(_wsBaseSendUrl, content).GetAwaiter().GetResult();

                if (!httpResponse.IsSuccessStatusCode)
                {
                    var errorResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = errorResponse;

                    throw new FiscalizationException(new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorResponse}"));
                }

                var rawResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = rawResponse;

                // Only whether this throws decides Success; nothing from the reply is copied
                // beyond the raw text.
                _messageHandler.ProcessReportUndeliveredDocumentRequest(rawResponse);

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
                var e = new FiscalizationError("ReportUndeliveredDocumentFailed", "ReportUndeliveredDocument zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(e);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Unsupported: returns OperationNotSupported with Success false and sends nothing.
        /// </summary>
        public override NotifyImportResponse NotifyImport(NotifyImportRequest request)
        {
            var response = new NotifyImportResponse();

            var e = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(e);
            response.Success = false;

            return response;
        }

        /// <summary>
        /// Finds the service's electronic identifiers for a document known by its own number. It
        /// lists documents in the requested direction within a one-day window from
        /// DocumentIssueDate, then filters that list locally. No match gives an empty ElectronicIds
        /// list with Success true, not an error.
        /// </summary>
        public override GetDocumentElectronicIdResponse GetDocumentElectronicId(GetDocumentElectronicIdRequest request)
        {
            var response = new GetDocumentElectronicIdResponse();

            try
            {
                // Check if outbound or inbound
                if (request.DocumentDirection == DocumentDirectionEnum.Outgoing)
                {
                    // The window runs from DocumentIssueDate to one tick before the same time on
                    // the next day; for a midnight value that is the whole day up to
                    // 23:59:59.9999999. Status Undefined and a null identifier are sent, and
                    // narrowing happens in the filter below.
                    var requestMessage = _messageHandler.BuildGetOutgoingInvoiceListRequest(
                            request.DocumentIssueDate,
                            request.DocumentIssueDate.AddDays(1).AddTicks(-1),
                            DocumentStatusEnum.Undefined,
                            null
                    );

                    var signedEnvelope = XmlHelper.SignXmlAndBuildEnvelope<GetB2BOutgoingInvoiceListMsg>(requestMessage, ProviderSettings.Authentication.Certificate);
                    response.ProviderRawRequest = signedEnvelope;

                    _httpClient.ClearDefaultRequestHeaders();
                    _httpClient.SetAcceptHeader("text/xml");
                    _httpClient.AddDefaultHeader("SOAPAction", "\"http://fina.hr/eracun/b2b/GetB2BOutgoingInvoiceList\"");

                    var content = new StringContent(signedEnvelope, Encoding.UTF8, "text/xml");

                    var httpResponse = _httpClient.Post(_wsBaseReceiveUrl, content).GetAwaiter().GetResult();

                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        var errorResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        response.ProviderRawResponse = errorResponse;

                        throw new FiscalizationException(new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorResponse}"));
                    }

                    var rawResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = rawResponse;

                    var outgoingDocuments = _messageHandler.ProcessGetOutgoingInvoiceListResponse(rawResponse, null);

                    // Filter documents by DocumentId and issue year, sort by IssueDate descending
                    if (outgoingDocuments != null && outgoingDocuments.Any())
                    {
                        // Compares the request's DocumentId with each entry's SupplierDocumentId,
                        // ignoring case, so "inv-7" matches "INV-7". Entries without an issue date
                        // are dropped. The year check matters because a window starting late in
                        // the last day of a year reaches into the next one. What is returned is
                        // each entry's DocumentId.
                        response.ElectronicIds = outgoingDocuments
                            .Where(d => string.Equals(d.SupplierDocumentId, request.DocumentId, StringComparison.OrdinalIgnoreCase))
                            .Where(d => d.DocumentIssueDate.HasValue && d.DocumentIssueDate.Value.Year == request.DocumentIssueDate.Year)
                            .OrderByDescending(d => d.DocumentIssueDate)
                            .Select(d => d.DocumentId)
                            .ToList();
                    }
                    else
                    {
                        // A null or empty list from the handler yields an empty, non-null
                        // ElectronicIds.
                        response.ElectronicIds = new List<string>();
                    }
                }
                else
                {
                    // Same one-day window and placeholder arguments, applied to the
                    // received-document list.
                    var requestMessage = _messageHandler.BuildGetIncomingInvoiceListRequest(
                            request.DocumentIssueDate,
                            request.DocumentIssueDate.AddDays(1).AddTicks(-1),
                            DocumentStatusEnum.Undefined,
                            null
                    );

                    var signedEnvelope = XmlHelper.SignXmlAndBuildEnvelope<GetB2BIncomingInvoiceListMsg>(requestMessage, ProviderSettings.Authentication.Certificate);
                    response.ProviderRawRequest = signedEnvelope;

                    _httpClient.ClearDefaultRequestHeaders();
                    _httpClient.SetAcceptHeader("text/xml");
                    _httpClient.AddDefaultHeader("SOAPAction", "\"http://fina.hr/eracun/b2b/GetB2BIncomingInvoiceList\"");

                    var content = new StringContent(signedEnvelope, Encoding.UTF8, "text/xml");

                    var httpResponse = _httpClient.Post(_wsBaseReceiveUrl, content).GetAwaiter().GetResult();

                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        var errorResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        response.ProviderRawResponse = errorResponse;

                        throw new FiscalizationException(new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorResponse}"));
                    }

                    var rawResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = rawResponse;

                    var incomingDocuments = _messageHandler.ProcessGetInboundInvoiceListResponse(rawResponse, null);

                    // Filter documents by DocumentId, issue year and SupplierId (no sorting)
                    if (incomingDocuments != null && incomingDocuments.Any())
                    {
                        // Besides the outgoing rules, when SupplierVatNumber is given, the entry's
                        // SupplierId must contain it as a substring: "123" matches "X12345". Order
                        // is whatever the handler returned.
                        response.ElectronicIds = incomingDocuments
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

                // Reached for either direction. An empty ElectronicIds still counts as success.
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
                var e = new FiscalizationError("GetDocumentElectronicIdFailed", "GetDocumentElectronicId zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(e);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Answers locally with IsAmsRegistered true and Success true; no request is sent and the
        /// request argument is not read.
        /// </summary>
        public override CheckAmsStatusResponse CheckAmsStatus(CheckAmsStatusRequest request)
        {
            var response = new CheckAmsStatusResponse()
            {
                IsAmsRegistered = true // Fina always registered
            };
            response.Success = true;

            return response;
        }

        /// <summary>
        /// Looks up the fiscalization status of a sent document on the receive endpoint. Unlike the
        /// other operations, the handler receives the partly filled response together with the
        /// reply and the built request message, and returns the response object that is used from
        /// then on.
        /// </summary>
        public override GetOutgoingDocumentFiskStatusResponse GetOutgoingDocumentFiskStatus(GetOutgoingDocumentFiskStatusRequest request)
        {
            var response = new GetOutgoingDocumentFiskStatusResponse();

            try
            {
                var requestMessage = _messageHandler.BuildGetOutgoingDocumentFiscalizationStatusRequest(request.DocumentIdentifier);
                var signedEnvelope = XmlHelper.SignXmlAndBuildEnvelope<GetB2BOutgoingInvoiceFiskStatusMsg>(requestMessage, ProviderSettings.Authentication.Certificate);

                response.ProviderRawRequest = signedEnvelope;

                _httpClient.ClearDefaultRequestHeaders();
                _httpClient.SetAcceptHeader("text/xml");
                _httpClient.AddDefaultHeader("SOAPAction", "\"http://fina.hr/eracun/b2b/GetB2BOutgoingInvoiceFiskStatus\"");

                var content = new StringContent(signedEnvelope, Encoding.UTF8, "text/xml");

                var httpResponse = _httpClient.Post(_wsBaseReceiveUrl, content).GetAwaiter().GetResult();

                if (!httpResponse.IsSuccessStatusCode)
                {
                    var errorResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = errorResponse;

                    throw new FiscalizationException(new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorResponse}"));
                }

                var rawResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = rawResponse;
                // Set before the handler runs, so the response object it receives already carries
                // the requested identifier.
                response.DocumentIdentifier = request.DocumentIdentifier;

                // The local variable is replaced by the handler's return value, and Success is set
                // on that returned object. If the handler throws, the catch blocks act on the
                // original response instead.
                response = _messageHandler.ProcessGetOutgoingDocumentFiscalizationStatus(response, rawResponse, requestMessage);

                response.Success = true;
            }
            catch (FiscalizationException ex)
            {
                response.Success = false;
                response.Errors = ex.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var e = new FiscalizationError("GetOutgoingDocumentStatusFailed", "GetOutgoingDocumentStatus zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(e);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Received-document counterpart of GetOutgoingDocumentFiskStatus. It uses the
        /// GetB2BIncomingInvoiceFiskStatus action and lets the handler return the response object
        /// in the same way.
        /// </summary>
        public override GetIncomingDocumentFiskStatusResponse GetIncomingDocumentFiskStatus(GetIncomingDocumentFiskStatusRequest request)
        {
            var response = new GetIncomingDocumentFiskStatusResponse();

            try
            {
                var requestMessage = _messageHandler.BuildGetIncomingDocumentFiscalizationStatusRequest(request.DocumentIdentifier);
                var signedEnvelope = XmlHelper.SignXmlAndBuildEnvelope<GetB2BIncomingInvoiceFiskStatusMsg>(requestMessage, ProviderSettings.Authentication.Certificate);

                response.ProviderRawRequest = signedEnvelope;

                _httpClient.ClearDefaultRequestHeaders();
                _httpClient.SetAcceptHeader("text/xml");
                _httpClient.AddDefaultHeader("SOAPAction", "\"http://fina.hr/eracun/b2b/GetB2BIncomingInvoiceFiskStatus\"");

                var content = new StringContent(signedEnvelope, Encoding.UTF8, "text/xml");

                var httpResponse = _httpClient.Post(_wsBaseReceiveUrl, content).GetAwaiter().GetResult();

                if (!httpResponse.IsSuccessStatusCode)
                {
                    var errorResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = errorResponse;

                    throw new FiscalizationException(new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorResponse}"));
                }

                var rawResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = rawResponse;
                // Filled before the handler call for the same reason as in the outgoing variant.
                response.DocumentIdentifier = request.DocumentIdentifier;

                // As in the outgoing variant, the handler's returned object becomes the response
                // that Success is set on.
                response = _messageHandler.ProcessGetIncomingDocumentFiscalizationStatus(response, rawResponse, requestMessage);

                response.Success = true;
            }
            catch (FiscalizationException ex)
            {
                response.Success = false;
                response.Errors = ex.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var e = new FiscalizationError("GetIncomingDocumentStatusFailed", "GetIncomingDocumentStatus zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(e);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Unsupported: returns OperationNotSupported with Success false and sends nothing.
        /// </summary>
        public override GetDocumentVisualizationResponse GetDocumentVisualization(GetDocumentVisualizationRequest request)
        {
            var response = new GetDocumentVisualizationResponse();
            
            var e = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(e);
            response.Success = false;
            
            return response;
        }
    }
}
