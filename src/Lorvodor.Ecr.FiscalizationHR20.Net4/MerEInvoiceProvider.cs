/*
 * Sends and fetches electronic invoices and their statuses through a JSON-over-HTTP e-invoice
 * service. A message handler builds each request body and parses each reply, and a static web
 * helper posts that body to a path under one base URL. Most operations run in the same order:
 * build the body, record it as the raw request, post it, record the raw reply, then parse and
 * check it, so the raw payloads survive on the response when a later step fails. Each network
 * operation catches every exception. A FiscalizationException's error list replaces the response's
 * errors, and any other exception adds one error with the operation's code and the full exception
 * text. Operations the service lacks return a failed response without any network call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Exceptions;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun;
using Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Helpers.Http;
using Lorvodor.Ecr.FiscalizationHR20.Providers.EracunMer;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4
{
    /// <summary>
    /// Provider for the e-invoice service, set up through the base class as the MojERacun provider
    /// type. The base URL and message handler are fixed at construction and shared by every
    /// operation.
    /// </summary>
    class MerEInvoiceProvider : FiscalizationProviderBase
    {
        /// <summary>
        /// Built from the base class's ProviderSettings. It does all JSON building and reply
        /// parsing, so the methods here only choose endpoints and map outcomes onto responses.
        /// </summary>
        private readonly MojERacunMessageHandler _messageHandler;
        
        /// <summary>
        /// Each method appends a path that starts with '/', so a base URL ending in '/' produces
        /// '//' in every request URL.
        /// </summary>
        private readonly string _apiBaseUrl;

        /// <summary>
        /// The settings' IsProduction flag chooses between these two hosts. Both are ignored when
        /// the custom URL key below is configured.
        /// </summary>
        private const string DEMO_URL = "https://demo.moj-eracun.hr";
        private const string PRODUCTION_URL = "https://www.moj-eracun.hr";
        /// <summary>
        /// Key looked up in ProviderCustomConfiguration. Its value replaces the chosen host exactly
        /// as written, with no format check.
        /// </summary>
        private const string CUSTOM_API_URL_SETTING_KEY = "MerEInvoice.CustomApiUrl";

        /// <summary>
        /// Picks the host first and then lets the custom configuration override it. With
        /// IsProduction false and no custom key, every call goes to the demo host.
        /// </summary>
        public MerEInvoiceProvider(FiscalizationProviderSettings settings) : base(FiscalizationProviderType.MojERacun, settings)
        {
            _messageHandler = new MojERacunMessageHandler(ProviderSettings);
            _apiBaseUrl = settings.IsProduction ? PRODUCTION_URL : DEMO_URL;

            // The null check lets settings without a custom configuration dictionary keep the host
            // chosen above.
            if (settings.ProviderCustomConfiguration != null && settings.ProviderCustomConfiguration.ContainsKey(CUSTOM_API_URL_SETTING_KEY))
            {
                _apiBaseUrl = settings.ProviderCustomConfiguration[CUSTOM_API_URL_SETTING_KEY];
            }
        }
        
        MerEInvoiceProvider()
        {

        }

        /// <summary>
        /// Checks that the service is reachable and that credentials work, by running a real outbox
        /// query over the last minute. The documents it returns are ignored; only the query's
        /// success counts.
        /// </summary>
        public override EchoResponse Echo(EchoRequest request)
        {
            var response = new EchoResponse();

            try
            {
                // The window runs from one minute before the local current time to the current
                // time. DateTime.Now is read twice, so the window can be slightly longer than a
                // minute.
                var queryOutboxRequest = new QueryOutboxRequest()
                {
                    DateFrom = DateTime.Now.AddMinutes(-1),
                    DateTo = DateTime.Now
                };
                
                // QueryOutbox catches its own exceptions, so a network or parse failure comes back
                // here as Success false with errors, not as a thrown exception.
                var queryOutboxResponse = QueryOutbox(queryOutboxRequest);

                // Raw payloads are copied before the success check, so a failed probe still shows
                // what was sent and received.
                response.ProviderRawRequest = queryOutboxResponse.ProviderRawRequest;
                response.ProviderRawResponse = queryOutboxResponse.ProviderRawResponse;

                if (!queryOutboxResponse.Success)
                {
                    // Passes the outbox errors on unchanged. The first catch below copies this
                    // exception's Errors into the echo response.
                    throw new FiscalizationException(queryOutboxResponse.Errors);
                }
                
                response.Success = true;
            }
            catch (FiscalizationException fe)
            {
                response.Success = false;
                response.Errors = fe.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var err = new FiscalizationError(ResponseErrorCodes.EchoFailed,
                    $"Echo request failed. Ex: {ex.ToString()}");
                response.Errors.Add(err);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Posts an outgoing invoice to the send endpoint. On success the response carries the
        /// service-assigned electronic id as the document identifier.
        /// </summary>
        public override SendOutgoingDocumentResponse SendOutgoingDocument(SendOutgoingDocumentRequest request)
        {
            var response = new SendOutgoingDocumentResponse();

            try
            {
                // Create request JSON
                var providerRequest = _messageHandler.BuildSendOutgoingDocumentRequest(request);
                
                var providerResponse = WebRequestHelper.PostJson($"{_apiBaseUrl}/apis/v2/send", providerRequest);
                
                response.ProviderRawRequest = providerRequest;
                
                // The handler parses the reply and may throw a FiscalizationException, which the
                // first catch turns into response errors.
                var merSendDocumentResponse = _messageHandler.ProcessSendOutgoingDocumentResponse(providerResponse);
                
                response.ProviderRawResponse = providerResponse;
                // The service's ElectronicId, converted to text, becomes the identifier returned
                // to the caller.
                response.DocumentIdentifier = merSendDocumentResponse.ElectronicId.ToString();
                
                response.Success = true;
            }
            catch (FiscalizationException fe)
            {
                response.Success = false;
                response.Errors = fe.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var err = new FiscalizationError(ResponseErrorCodes.SendOutgoingDocumentFailed,
                    $"SendOutgoingDocument zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(err);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Lists documents in the inbox by asking the status-inbox endpoint. The handler converts
        /// the request's criteria into the query body.
        /// </summary>
        public override QueryInboxResponse QueryInbox(QueryInboxRequest request)
        {
            var response = new QueryInboxResponse();

            try
            {
                // Create request JSON
                var providerRequest = _messageHandler.BuildQueryDocumentProcessStatusInbox(request);
                
                response.ProviderRawRequest = providerRequest;
                
                // Same endpoint that GetDocumentElectronicId uses for incoming documents. Only the
                // way the body is built differs.
                var providerResponse = WebRequestHelper.PostJson($"{_apiBaseUrl}/apis/v2/queryDocumentProcessStatusInbox", providerRequest);
                
                response.ProviderRawResponse = providerResponse;
                
                var queryInboxResponse = _messageHandler.ProcessQueryDocumentProcessStatusInbox(providerResponse);
                
                // The handler's parsed list is assigned directly, with no filtering or sorting
                // here.
                response.Documents = queryInboxResponse;
                
                response.Success = true;
            }
            catch (FiscalizationException fe)
            {
                response.Success = false;
                response.Errors = fe.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var err = new FiscalizationError(ResponseErrorCodes.QueryInboxFailed,
                    $"QueryInbox zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(err);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Downloads one incoming document by posting to the receive endpoint. It uses the same
        /// body builder and endpoint as GetOutgoingDocument and differs only in the flag passed to
        /// ElectronicDocument.
        /// </summary>
        public override GetIncomingDocumentResponse GetIncomingDocument(GetIncomingDocumentRequest request)
        {
            var response = new GetIncomingDocumentResponse();

            try
            {
                // Create request JSON
                var providerRequest = _messageHandler.BuildElectronicDocumentRequest(request);
                
                response.ProviderRawRequest = providerRequest;
                
                var providerResponse = WebRequestHelper.PostJson($"{_apiBaseUrl}/apis/v2/receive", providerRequest);
                
                response.ProviderRawResponse = providerResponse;
                
                // Parses the raw reply into the document model with the flag set to true.
                // Exceptions from parsing land in the generic catch as GetIncomingDocumentFailed.
                var document = new ElectronicDocument(providerResponse, true);
                
                // The unparsed reply is also kept as OriginalXmlDocument, so callers get both the
                // model and the exact body received.
                response.OriginalXmlDocument = providerResponse;
                response.Document = document;
                // The identifier is copied from the request, not read from the reply.
                response.DocumentIdentifier = request.DocumentIdentifier;
                response.Success = true;
            }
            catch (FiscalizationException fe)
            {
                response.Success = false;
                response.Errors = fe.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var err = new FiscalizationError(ResponseErrorCodes.GetIncomingDocumentFailed,
                    $"GetIncomingDocument zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(err);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Lists outgoing documents through the status-outbox endpoint. Echo uses it as a probe and
        /// relies on it returning failures instead of throwing.
        /// </summary>
        public override QueryOutboxResponse QueryOutbox(QueryOutboxRequest request)
        {
            var response = new QueryOutboxResponse();

            try
            {
                // Create request JSON
                var providerRequest = _messageHandler.BuildQueryDocumentProcessStatusOutbox(request);
                
                response.ProviderRawRequest = providerRequest;
                
                var providerResponse = WebRequestHelper.PostJson($"{_apiBaseUrl}/apis/v2/queryDocumentProcessStatusOutbox", providerRequest); 
                
                response.ProviderRawResponse = providerResponse;
                
                var queryOutboxResponse = _messageHandler.ProcessQueryDocumentProcessStatusOutbox(providerResponse);
                
                // The parsed list is passed through as is. Echo ignores it, and the outgoing
                // branch of GetDocumentElectronicId runs its own query and ordering instead.
                response.Documents = queryOutboxResponse;
                response.Success = true;
            }
            catch (FiscalizationException fe)
            {
                response.Success = false;
                response.Errors = fe.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var err = new FiscalizationError(ResponseErrorCodes.QueryOutboxFailed,
                    $"QueryOutbox zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(err);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Downloads one outgoing document from the same receive endpoint as GetIncomingDocument,
        /// with the ElectronicDocument flag set to false.
        /// </summary>
        public override GetOutgoingDocumentResponse GetOutgoingDocument(GetOutgoingDocumentRequest request)
        {
            var response = new GetOutgoingDocumentResponse();

            try
            {
                // Create request JSON
                var providerRequest = _messageHandler.BuildElectronicDocumentRequest(request);
                
                response.ProviderRawRequest = providerRequest;
                
                var providerResponse = WebRequestHelper.PostJson($"{_apiBaseUrl}/apis/v2/receive", providerRequest);
                
                response.ProviderRawResponse = providerResponse;
                
                // False here, against true in GetIncomingDocument, is the only difference in how
                // the two downloaded bodies are interpreted.
                var document = new ElectronicDocument(providerResponse, false);

                response.Document = document;
                response.DocumentIdentifier = request.DocumentIdentifier;
                response.OriginalXmlDocument = providerResponse;
                response.Success = true;
            }
            catch (FiscalizationException fe)
            {
                response.Success = false;
                response.Errors = fe.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var err = new FiscalizationError(ResponseErrorCodes.GetOutgoingDocumentFailed,
                    $"GetOutgoingDocument zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(err);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Changes an incoming document's status. Rejection goes to a dedicated reject endpoint
        /// with its own error check, and every other status goes to the process-status update
        /// endpoint.
        /// </summary>
        public override ChangeIncomingDocumentStatusResponse ChangeIncomingDocumentStatus(ChangeIncomingDocumentStatusRequest request)
        {
            var response = new ChangeIncomingDocumentStatusResponse();

            try
            {
                // Only the Rejected value takes the reject path. Any other enum value, including
                // ones the service may not accept, goes to the general update.
                if (request.UpdatedDocumentStatus == DocumentStatusEnum.Rejected)
                {
                    var requestRejectDocument = _messageHandler.BuildRejectDocumentRequest(request);
                
                    response.ProviderRawRequest = requestRejectDocument;
                    
                    // This endpoint sits under a different path prefix from the v2 document
                    // endpoints used elsewhere in this class.
                    var responseRejectDocument = WebRequestHelper.PostJson($"{_apiBaseUrl}/api/fiscalization/reject", requestRejectDocument);
                    
                    response.ProviderRawResponse = responseRejectDocument;

                    var merRejectDocumentResponse = _messageHandler.ProcessRejectDocumentResponse(responseRejectDocument);

                    // The reject reply counts as success only when both TraceId and Message are
                    // null or empty. For example, an empty TraceId with Message "x" is still
                    // treated as a failure.
                    if (!string.IsNullOrEmpty(merRejectDocumentResponse.TraceId) || !string.IsNullOrEmpty(merRejectDocumentResponse.Message))
                    {
                        // Thrown inside the try block, so the first catch below turns it into the
                        // response's only error.
                        throw new FiscalizationException(new FiscalizationError(
                            ResponseErrorCodes.ChangeIncomingDocumentStatusFailed,
                            $@"Dogodila se pogreška kod odbijanja e-računa. Greška: {merRejectDocumentResponse
                                .Message} (TraceId: {merRejectDocumentResponse.TraceId})"));
                    }

                    response.ProviderRawResponse = responseRejectDocument;
                }
                else
                {
                    // Every non-rejected status, for example an approval, is sent as a
                    // process-status update.
                    var requestDocumentStatus = _messageHandler.BuildChangeIncomingDocumentStatusRequest(request);
                
                    response.ProviderRawRequest = requestDocumentStatus;
                
                    var responseDocumentStatus = WebRequestHelper.PostJson($"{_apiBaseUrl}/apis/v2/UpdateDokumentProcessStatus", requestDocumentStatus);
                    
                    response.ProviderRawResponse = responseDocumentStatus;

                    // The parsed result is discarded. This path fails only if the handler throws
                    // while processing the reply.
                    _messageHandler.ProcessChangeIncomingDocumentStatus(responseDocumentStatus);
                }

                // The identifier is echoed from the request on both paths, once the chosen path
                // has finished without an exception.
                response.DocumentIdentifier = request.DocumentIdentifier;
                response.Success = true;
            }
            catch (FiscalizationException fe)
            {
                response.Success = false;
                response.Errors = fe.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var err = new FiscalizationError(ResponseErrorCodes.ChangeIncomingDocumentStatusFailed,
                    $"ChangeIncomingDocumentStatus zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(err);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Reports an invoice as paid through the fiscalization markPaid endpoint. It uses the same
        /// reply rule as rejection: any TraceId or Message means failure.
        /// </summary>
        public override MarkInvoiceAsPaidResponse MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest request)
        {
            var response = new MarkInvoiceAsPaidResponse();

            try
            {
                var requestBody = _messageHandler.BuildMarkAsPaidRequest(request);
                
                response.ProviderRawRequest = requestBody;
                
                var responseBody = WebRequestHelper.PostJson($"{_apiBaseUrl}/api/fiscalization/markPaid", requestBody);
                
                response.ProviderRawResponse = responseBody;

                var merMarkInvoiceAsPaidResponse = _messageHandler.ProcessMarkAsPaidResponse(responseBody);

                // Both fields must be null or empty for success. A reply that carries only a
                // TraceId still fails, and its empty message is interpolated as blank.
                if (!string.IsNullOrEmpty(merMarkInvoiceAsPaidResponse.TraceId) || !string.IsNullOrEmpty(merMarkInvoiceAsPaidResponse.Message))
                {
                    throw new FiscalizationException(new FiscalizationError(
                        ResponseErrorCodes.MarkInvoiceAsPaidFailed,
                        $@"Dogodila se pogreška kod eIzvještavanja. Greška: {merMarkInvoiceAsPaidResponse
                            .Message} (TraceId: {merMarkInvoiceAsPaidResponse.TraceId})"));
                }

                response.DocumentIdentifier = request.DocumentIdentifier;
                response.Success = true;
            }
            catch (FiscalizationException fe)
            {
                response.Success = false;
                response.Errors = fe.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var err = new FiscalizationError(ResponseErrorCodes.MarkInvoiceAsPaidFailed,
                    $"MarkInvoiceAsPaid zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(err);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Not offered by this service. It returns immediately with one OperationNotSupported error
        /// and Success false, without a try block or any network call.
        /// </summary>
        public override RegisterOrganizationResponse RegisterOrganization(
            RegisterOrganizationRequest request)
        {
            var response = new RegisterOrganizationResponse();

            var err = new FiscalizationError(ResponseErrorCodes.OperationNotSupported, "Provider ne podržava ovu operaciju");
            response.Errors.Add(err);
            response.Success = false;

            return response;
        }

        /// <summary>
        /// Unsupported. It returns one OperationNotSupported error and makes no request.
        /// </summary>
        public override GetApiUsageInfoResponse GetApiUsageInfo(GetApiUsageInfoRequest request)
        {
            var response = new GetApiUsageInfoResponse();
            var err = new FiscalizationError(ResponseErrorCodes.OperationNotSupported, "Provider ne podržava ovu operaciju");
            response.Errors.Add(err);
            response.Success = false;

            return response;
        }

        /// <summary>
        /// Unsupported. Lookup by VAT number is not available, so one OperationNotSupported error
        /// is returned.
        /// </summary>
        public override FindOrganizationByVatNumberResponse FindOrganizationByVatNumber(FindOrganizationByVatNumberRequest request)
        {
            var response = new FindOrganizationByVatNumberResponse();

            var err = new FiscalizationError(ResponseErrorCodes.OperationNotSupported, "Provider ne podržava ovu operaciju");
            response.Errors.Add(err);
            response.Success = false;

            return response;
        }

        /// <summary>
        /// Unsupported. It returns a failed response with one OperationNotSupported error.
        /// </summary>
        public override CreateOrganizationUserResponse CreateOrganizationUser(CreateOrganizationUserRequest request)
        {
            var response = new CreateOrganizationUserResponse();

            var err = new FiscalizationError(ResponseErrorCodes.OperationNotSupported, "Provider ne podržava ovu operaciju");
            response.Errors.Add(err);
            response.Success = false;

            return response;
        }

        /// <summary>
        /// Unsupported. No API key is created, and the response carries one OperationNotSupported
        /// error.
        /// </summary>
        public override GenerateOrganizationApiKeyResponse GenerateOrganizationApiKey(
            GenerateOrganizationApiKeyRequest request)
        {
            var response = new GenerateOrganizationApiKeyResponse();
            var err = new FiscalizationError(ResponseErrorCodes.OperationNotSupported, "Provider ne podržava ovu operaciju");
            response.Errors.Add(err);
            response.Success = false;

            return response;
        }

        /// <summary>
        /// Unsupported. It returns one OperationNotSupported error without contacting the service.
        /// </summary>
        public override ReportUndeliveredDocumentResponse ReportUndeliveredDocument(
            ReportUndeliveredDocumentRequest request)
        {
            var response = new ReportUndeliveredDocumentResponse();

            var err = new FiscalizationError(ResponseErrorCodes.OperationNotSupported, "Provider ne podržava ovu operaciju");
            response.Errors.Add(err);
            response.Success = false;

            return response;
        }

        /// <summary>
        /// Tells the service that a document has been imported. The document identifier goes into
        /// the URL path, and success depends on the status text in the reply.
        /// </summary>
        public override NotifyImportResponse NotifyImport(NotifyImportRequest request)
        {
            var response = new NotifyImportResponse();

            try
            {
                // Create request content
                var requestBody = _messageHandler.BuildNotifyImportRequest(request);
                
                response.ProviderRawRequest = requestBody;
                
                // The identifier is placed into the path exactly as given, after the notifyimport
                // segment.
                var responseBody = WebRequestHelper.PostJson($"{_apiBaseUrl}/apis/v2/notifyimport/{request.DocumentIdentifier}", requestBody);
                
                response.ProviderRawResponse = responseBody;

                var merNotifyImportResponse = _messageHandler.ProcessNotifyImportResponse(responseBody);
                
                // A missing or empty status counts as failure, so a reply that parses but omits
                // the field is not taken as success.
                if (string.IsNullOrEmpty(merNotifyImportResponse.Status))
                {
                    throw new FiscalizationException(new FiscalizationError(ResponseErrorCodes.NotifyImportFailed,
                        "Nije vraćen status u odgovoru."));
                }

                // The comparison ignores case, so "OK" or "Ok" passes and any other value, such as
                // "error", fails with that status shown in the message.
                if (!string.Equals(merNotifyImportResponse.Status, "ok", StringComparison.OrdinalIgnoreCase))
                {
                    throw new FiscalizationException(new FiscalizationError(ResponseErrorCodes.NotifyImportFailed,
                        $"Dogodila se pogreška kod NotifyImport. Status: {merNotifyImportResponse.Status}"));
                }

                response.ProviderRawResponse = responseBody;
                response.Success = true;
            }
            catch (FiscalizationException fe)
            {
                response.Success = false;
                response.Errors = fe.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var err = new FiscalizationError(ResponseErrorCodes.NotifyImportFailed,
                    $"NotifyImport zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(err);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Finds the service's electronic ids for a document, given the document's id, issue year
        /// and direction. It returns them newest first, judged by numeric id.
        /// </summary>
        public override GetDocumentElectronicIdResponse GetDocumentElectronicId(
            GetDocumentElectronicIdRequest request)
        {
            var response = new GetDocumentElectronicIdResponse();
            
            try
            {
                // Only Outgoing goes to the outbox. Every other direction value is treated as
                // incoming and queried through the inbox.
                if (request.DocumentDirection == DocumentDirectionEnum.Outgoing)
                {
                    // Create request JSON
                    var providerRequest = _messageHandler.BuildQueryDocumentProcessStatusOutbox(request.DocumentId, request.DocumentIssueDate.Year);
                    
                    // The handler builds the query from the document id and only the year of the
                    // issue date.
                    response.ProviderRawRequest = providerRequest;
                    
                    var providerResponse = WebRequestHelper.PostJson($"{_apiBaseUrl}/apis/v2/queryDocumentProcessStatusOutbox", providerRequest); 
                
                    response.ProviderRawResponse = providerResponse;
                    
                    var queryOutboxResponse = _messageHandler.ProcessQueryDocumentProcessStatusOutbox(providerResponse);
                    
                    // A null or empty result gives an empty list, not null. Otherwise ids are
                    // sorted by their numeric value, highest first, and any id that does not parse
                    // as a long sorts as 0. For example, "105", "x", "98" becomes "105", "98",
                    // "x".
                    if (queryOutboxResponse != null && queryOutboxResponse.Any())
                    {
                        // pribavi najnoviji
                        response.ElectronicIds = queryOutboxResponse
                            .OrderByDescending(d => long.TryParse(d.DocumentId, out var id) ? id : 0)
                            .Select(d => d.DocumentId)
                            .ToList();
                    }
                    else
                    {
                        response.ElectronicIds = new List<string>();
                    }
                }
                else
                {
                    // Create request JSON
                    var providerRequest = _messageHandler.BuildQueryDocumentProcessStatusInbox(request.DocumentId, request.DocumentIssueDate.Year);
                    
                    response.ProviderRawRequest = providerRequest;
                    
                    var providerResponse = WebRequestHelper.PostJson($"{_apiBaseUrl}/apis/v2/queryDocumentProcessStatusInbox", providerRequest); 
                
                    response.ProviderRawResponse = providerResponse;
                    
                    var queryInboxResponse = _messageHandler.ProcessQueryDocumentProcessStatusInbox(providerResponse);
                    
                    if (queryInboxResponse != null && queryInboxResponse.Any())
                    {
                        // When SupplierVatNumber is null or empty, every inbox document is kept.
                        // Otherwise SupplierId must contain that value as a case-sensitive
                        // substring, and a null SupplierId throws into the generic catch. The same
                        // numeric newest-first ordering then applies.
                        response.ElectronicIds = queryInboxResponse
                            .Where(d => string.IsNullOrEmpty(request.SupplierVatNumber) || d.SupplierId.Contains(request.SupplierVatNumber))
                            .OrderByDescending(d => long.TryParse(d.DocumentId, out var id) ? id : 0)
                            .Select(d => d.DocumentId)
                            .ToList();      
                    }
                    else
                    {
                        response.ElectronicIds = new List<string>();
                    }
                }
                
                response.Success = true;
            }
            catch (FiscalizationException fe)
            {
                response.Success = false;
                response.Errors = fe.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var err = new FiscalizationError(ResponseErrorCodes.NotifyImportFailed,
                    $"NotifyImport zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(err);
                return response;
            }
            
            return response;
        }

        /// <summary>
        /// Checks whether an identifier is registered, using the check endpoint under a separate
        /// API prefix.
        /// </summary>
        public override CheckAmsStatusResponse CheckAmsStatus(CheckAmsStatusRequest request)
        {
            var response = new CheckAmsStatusResponse();

            try
            {
                var providerRequest = _messageHandler.BuildCheckIdentifierRequest(request);
                
                response.ProviderRawRequest = providerRequest;
                
                var providerResponse = WebRequestHelper.PostJson($"{_apiBaseUrl}/api/mps/check", providerRequest);
                
                response.ProviderRawResponse = providerResponse;
                
                var checkStatusResponse = _messageHandler.ProcessCheckIdentifierResponse(providerResponse);

                // Registration is inferred only from whether the handler returned an object. Any
                // non-null result counts as registered, whatever its content.
                if (checkStatusResponse == null)
                {
                    response.IsAmsRegistered = false;
                }
                else
                {
                    response.IsAmsRegistered = true;
                }
                
                response.ProviderRawResponse = providerResponse;
                response.Success = true;
            }
            catch (FiscalizationException fe)
            {
                response.Success = false;
                response.Errors = fe.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var err = new FiscalizationError(ResponseErrorCodes.CheckAmsStatusFailed,
                    $"CheckAmsStatus zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(err);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Fetches fiscalization messages for an outgoing document from the statusOutbox endpoint.
        /// The handler then fills the response from those messages and the original request.
        /// </summary>
        public override GetOutgoingDocumentFiskStatusResponse GetOutgoingDocumentFiskStatus(
            GetOutgoingDocumentFiskStatusRequest request)
        {
            var response = new GetOutgoingDocumentFiskStatusResponse();

            try
            {
                // Create request JSON
                var providerRequest = _messageHandler.BuildGetOutcomingDocumentStatusRequest(request);
                
                response.ProviderRawRequest = providerRequest;
                
                var providerResponse = WebRequestHelper.PostJson($"{_apiBaseUrl}/api/fiscalization/statusOutbox", providerRequest);
                
                response.ProviderRawResponse = providerResponse;
                
                var messages = _messageHandler.ProcessGetOutcomingDocumentStatusResponse(providerResponse);
                
                response.ProviderRawResponse = providerResponse;
                // Fill returns the response object that is used from here on, and Success is set
                // on that object. If Fill throws, the catch writes errors to the object that
                // existed before this call.
                response = _messageHandler.FillGetOutgoingDocumentStatusResponse(response, messages, request);
                response.Success = true;
            }
            catch (FiscalizationException fe)
            {
                response.Success = false;
                response.Errors = fe.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var err = new FiscalizationError(ResponseErrorCodes.GetOutgoingDocumentStatusFailed,
                    $"GetOutgoingDocumentStatus zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(err);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Incoming counterpart of GetOutgoingDocumentFiskStatus. It uses the statusInbox endpoint
        /// and the handler's incoming parse and fill methods, in the same order.
        /// </summary>
        public override GetIncomingDocumentFiskStatusResponse GetIncomingDocumentFiskStatus(
            GetIncomingDocumentFiskStatusRequest request)
        {
            var response = new GetIncomingDocumentFiskStatusResponse();

            try
            {
                // Create request JSON
                var providerRequest = _messageHandler.BuildGetIncomingDocumentStatusRequest(request);
                
                response.ProviderRawRequest = providerRequest;
                
                var providerResponse = WebRequestHelper.PostJson($"{_apiBaseUrl}/api/fiscalization/statusInbox", providerRequest);
                
                response.ProviderRawResponse = providerResponse;
                
                var messages = _messageHandler.ProcessGetIncomingDocumentStatusResponse(providerResponse);
                
                response.ProviderRawResponse = providerResponse;
                // As on the outgoing side, the object returned by the handler replaces the
                // response before Success is set.
                response = _messageHandler.FillGetIncomingDocumentStatusResponse(response, messages, request);
                response.Success = true;
            }
            catch (FiscalizationException fe)
            {
                response.Success = false;
                response.Errors = fe.Errors;
                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                var err = new FiscalizationError(ResponseErrorCodes.GetIncomingDocumentStatusFailed,
                    $"GetIncomingDocumentStatus zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(err);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Unsupported. No visualization is produced, and the response carries one
        /// OperationNotSupported error with Success false.
        /// </summary>
        public override GetDocumentVisualizationResponse GetDocumentVisualization(
            GetDocumentVisualizationRequest request)
        {
            var response = new GetDocumentVisualizationResponse();

            var err = new FiscalizationError(ResponseErrorCodes.OperationNotSupported, "Provider ne podržava ovu operaciju");
            response.Errors.Add(err);
            response.Success = false;

            return response;
        }
    }
}
