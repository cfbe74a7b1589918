/*
 * Connects the fiscalization provider operations to the ePoslovanje REST API, turning each
 * supported operation into one HTTP call authorized with the configured API token. Most operations
 * follow the same path: the message handler builds the request JSON, a web helper sends it, and
 * the handler parses the raw reply into the typed response. Transport failures go through
 * HandleWebException, which always throws, so code after each inner catch runs only when the call
 * returned normally. Outer catches turn any exception into a failed response instead of letting it
 * escape. Operations the API lacks return a fixed not-supported error without any call.
 */
using System;
using System.Collections.Generic;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Exceptions;
using Lorvodor.Ecr.FiscalizationHR20.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Helpers.Http;
using Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje;
using Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje.Messaging;
using Newtonsoft.Json;
using System.Linq;


namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Providers.EPoslovanje
{
    /// <summary>
    /// Provider za e-Poslovanje.hr API
    /// </summary>
    /// <remarks>
    /// Podaci o aktualnim javno dostupnim verzijama eInvoice servisa:
    /// Demo: https://test.eposlovanje.hr/
    /// Produkcija: https://eracun.eposlovanje.hr/
    /// 
    /// Za korištenje ovog providera nužno je u Authentication postaviti ApiToken.
    /// </remarks>
    internal class EPoslovanjeEInvoiceProvider : FiscalizationProviderBase
    {
        /// <summary>
        /// Builds request payloads and parses replies for the provider's calls; created once in the
        /// constructor and shared by every operation.
        /// </summary>
        private readonly EPoslovanjeMessageHandler _messageHandler;

        #region Consts

        /// <summary>
        /// Key looked up in ProviderCustomConfiguration; when present, its value replaces the
        /// production or demo URL whatever IsProduction says.
        /// </summary>
        private const string CUSTOM_API_URL_SETTING_KEY = "EPoslovanje.CustomApiUrl";

        /// <summary>
        /// Base URL used when settings.IsProduction is false and no custom URL is configured.
        /// Endpoint paths are appended with a leading slash, so base URLs here carry no trailing
        /// slash.
        /// </summary>
        private const string DEMO_URL = "https://test.eposlovanje.hr";
        /// <summary>
        /// Base URL used when settings.IsProduction is true and no custom URL overrides it.
        /// </summary>
        private const string PRODUCTION_URL = "https://eracun.eposlovanje.hr";

        #endregion Consts

        /// <summary>
        /// Resolved once in the constructor; every endpoint URL is built as this base plus a path
        /// starting with "/api/v2/".
        /// </summary>
        private string _apiBaseUrl;
        /// <summary>
        /// Sent unchanged as the Authorization header value on every request, with no scheme prefix
        /// added here.
        /// </summary>
        private string _apiToken;
        private string _softwareId;

        /// <inheritdoc />
        public EPoslovanjeEInvoiceProvider(FiscalizationProviderSettings settings)
            : base(FiscalizationProviderType.EPoslovanje, settings)
        {
            // The base constructor has already run at this point, so ProviderSettings is available
            // to hand to the handler.
            _messageHandler = new EPoslovanjeMessageHandler(this.ProviderSettings);
            // Example: IsProduction true with no custom key gives the production constant; false
            // gives the demo constant.
            _apiBaseUrl = settings.IsProduction ? PRODUCTION_URL : DEMO_URL;

            // custom api url 
            if (settings.ProviderCustomConfiguration != null
                && settings.ProviderCustomConfiguration.ContainsKey(CUSTOM_API_URL_SETTING_KEY))
            {
                // A custom value wins even when it is empty; an empty value then fails the check
                // below with InvalidConfiguration.
                _apiBaseUrl = settings.ProviderCustomConfiguration[CUSTOM_API_URL_SETTING_KEY];
            }

            //validate required configuration
            if (string.IsNullOrEmpty(_apiBaseUrl))
            {
                // Thrown from the constructor, so a misconfigured provider is never created rather
                // than failing on its first call.
                throw new FiscalizationException(new FiscalizationError("InvalidConfiguration", "ePoslovanje API URL nije konfiguriran."));
            }

            // Checked at construction so that every later call can rely on a non-empty token.
            _apiToken = settings.Authentication.ApiToken;
            if (string.IsNullOrEmpty(_apiToken))
            {
                //without api token we cannot continue
                throw new FiscalizationException(
                    new FiscalizationError("InvalidConfiguration", "ePoslovanje API token je prazan."));
            }
            _softwareId = settings.SoftwareId;
        }

        /// <summary>
        /// Checks reachability and authorization with a GET to the ping endpoint. The reply body is
        /// stored but not parsed, so any call that returns without a WebException counts as
        /// success.
        /// </summary>
        public override EchoResponse Echo(EchoRequest request)
        {
            var response = new EchoResponse();

            try
            {
                // Only the token header is sent here; the document get calls additionally send an
                // Accept header.
                var requestHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                // The ping has no body, so the method and URL are recorded as the raw request for
                // diagnostics.
                response.ProviderRawRequest = $"GET {_apiBaseUrl}/api/v2/ping";

                string responseRaw = null;

                try
                {
                    // The inner catch below only sees WebException; an exception of any other type
                    // from this call goes straight to the outer handlers.
                    responseRaw = WebRequestHelper.GetWithHeaders($"{_apiBaseUrl}/api/v2/ping", requestHeaders, 30000);

                    response.ProviderRawResponse = responseRaw;
                }
                catch (System.Net.WebException wex)
                {
                    // Always throws: either a FiscalizationException carrying the service's error
                    // text, or the original WebException when there was no HTTP response. Neither
                    // is caught by this inner block, so Success below is never set after a failed
                    // call.
                    HandleWebException(wex, response, "EchoFailed", "Echo zahtjev nije prošao.");
                }

                // Reached only when the request returned normally.
                response.Success = true;
            }
            catch (FiscalizationException fiscalizationException) //handling of any message that was thrown from inside
            {
                // A FiscalizationException already carries the errors to report, including those
                // built by HandleWebException, so its list replaces the response's list. The raw
                // request and any raw error body set earlier stay on the response.
                response.Success = false;
                response.Errors = fiscalizationException.Errors;
                return response;
            }
            catch (Exception exc)
            {
                // Any other exception, such as a WebException with no response rethrown by
                // HandleWebException, is reported as a single error with the full exception text
                // appended instead of escaping to the caller.
                response.Success = false;
                var error = new FiscalizationError("EchoFailed", $"Echo zahtjev nije prošao. Ex: {exc.ToString()}");
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Lists received documents. The handler turns the request into a JSON object, which is
        /// kept as the raw request and converted into a query string for a GET on the incoming
        /// documents endpoint; the handler then parses the reply into the document list.
        /// </summary>
        public override QueryInboxResponse QueryInbox(QueryInboxRequest request)
        {
            var response = new QueryInboxResponse();

            try
            {
                var requestHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                // The same JSON is used twice, stored verbatim for diagnostics and flattened into
                // URL parameters, so the recorded request and the sent filters always agree.
                var requestJsonObject = _messageHandler.BuildQueryInboxRequest(request);
                response.ProviderRawRequest = requestJsonObject;
                string queryString = JsonToQueryStringConverter.Convert(requestJsonObject);

                string responseRaw = null;

                try
                {
                    responseRaw = WebRequestHelper.GetWithHeaders($"{_apiBaseUrl}/api/v2/document/incoming?{queryString}", requestHeaders, 30000);

                    response.ProviderRawResponse = responseRaw;
                }
                catch (System.Net.WebException wex)
                {
                    HandleWebException(wex, response, "QueryInboxFailed", "QueryInbox zahtjev nije prošao.");
                }

                // Runs only after a returned call, since HandleWebException always throws; a
                // parsing error from the handler is reported through the outer catches.
                var messages = _messageHandler.ProcessQueryInboxResponse(responseRaw);
                response.Documents = messages;
                // Success means only that the call and parsing completed; whatever list the
                // handler returns, even an empty or null one, is accepted here.
                // GetDocumentElectronicId treats a null list after success as a failure.
                response.Success = true;
            }
            catch (FiscalizationException fiscalizationException) //handling of any message that was thrown from inside
            {
                response.Success = false;
                response.Errors = fiscalizationException.Errors;
                return response;
            }
            catch (Exception exc)
            {
                response.Success = false;
                var error = new FiscalizationError("QueryInboxFailed", $"QueryInbox zahtjev nije prošao. Ex: {exc.ToString()}");
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Mirror of QueryInbox for sent documents: the same build, query-string conversion and
        /// parsing steps, against the outgoing documents endpoint.
        /// </summary>
        public override QueryOutboxResponse QueryOutbox(QueryOutboxRequest request)
        {
            var response = new QueryOutboxResponse();

            try
            {
                var requestHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                var requestJsonObject = _messageHandler.BuildQueryOutboxRequest(request);
                response.ProviderRawRequest = requestJsonObject;
                string queryString = JsonToQueryStringConverter.Convert(requestJsonObject);

                string responseRaw = null;

                try
                {
                    responseRaw = WebRequestHelper.GetWithHeaders($"{_apiBaseUrl}/api/v2/document/outgoing?{queryString}", requestHeaders, 30000);

                    response.ProviderRawResponse = responseRaw;
                }
                catch (System.Net.WebException wex)
                {
                    HandleWebException(wex, response, "QueryOutboxFailed", "QueryOutbox zahtjev nije prošao.");
                }

                // Parsed only after a returned call; parser exceptions become failed responses
                // through the outer catches.
                var messages = _messageHandler.ProcessQueryOutboxResponse(responseRaw);
                response.Documents = messages;
                response.Success = true;
            }
            catch (FiscalizationException fiscalizationException) //handling of any message that was thrown from inside
            {
                response.Success = false;
                response.Errors = fiscalizationException.Errors;
                return response;
            }
            catch (Exception exc)
            {
                response.Success = false;
                var error = new FiscalizationError("QueryOutboxFailed", $"QueryOutbox zahtjev nije prošao. Ex: {exc.ToString()}");
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Sends a document by POSTing the handler's JSON to the send endpoint, then requires the
        /// parsed reply to carry a non-blank Id. That Id becomes the DocumentIdentifier used by the
        /// get, status, visualization and reporting calls.
        /// </summary>
        public override SendOutgoingDocumentResponse SendOutgoingDocument(SendOutgoingDocumentRequest request)
        {
            var response = new SendOutgoingDocumentResponse();

            try
            {
                var requestHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                // This JSON string is both the POST body and the recorded raw request.
                var requestJsonObject = _messageHandler.BuildSendOutgoingDocumentRequest(request);
                response.ProviderRawRequest = requestJsonObject;

                string responseRaw = null;

                try
                {
                    responseRaw = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/api/v2/document/send",
                        requestJsonObject, requestHeaders, 30000);

                    response.ProviderRawResponse = responseRaw;
                }
                catch (System.Net.WebException wex)
                {
                    HandleWebException(wex, response, "SendOutgoingDocumentFailed", "SendOutgoingDocument zahtjev nije prošao.");
                }

                PondiSendDocumentResponse sendDocumentResponse = _messageHandler.ProcessSendOutgoingDocumentResponse(responseRaw);
                // Covers a null parsed reply as well as a missing, empty or whitespace Id; for
                // example an Id of "   " fails here even though the HTTP call succeeded.
                if (sendDocumentResponse?.Id == null || String.IsNullOrWhiteSpace(sendDocumentResponse.Id))
                {
                    // Thrown inside the outer try, so it becomes a failed response like any other
                    // FiscalizationException while ProviderRawResponse still holds the reply for
                    // inspection.
                    throw new FiscalizationException(new FiscalizationError("InvalidResponse",
                        "Servis nije vratio Electronic Document ID"));
                }

                response.DocumentIdentifier = sendDocumentResponse.Id;
                response.Success = true;
            }
            catch (FiscalizationException fiscalizationException) //handling of any message that was thrown from inside
            {
                response.Success = false;
                response.Errors = fiscalizationException.Errors;
                return response;
            }
            catch (Exception exc)
            {
                response.Success = false;
                var error = new FiscalizationError("QueryOutboxFailed", $"QueryOutbox zahtjev nije prošao. Ex: {exc.ToString()}");
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Downloads a sent document by its identifier with a GET, lets the handler extract the
        /// document XML from the reply, and wraps it in an ElectronicDocument. GetIncomingDocument
        /// uses the same endpoint; only the error codes differ.
        /// </summary>
        public override GetOutgoingDocumentResponse GetOutgoingDocument(GetOutgoingDocumentRequest request)
        {
            var response = new GetOutgoingDocumentResponse();

            try
            {
                // Both JSON and XML are accepted; ProcessGetDocumentResponse receives whichever
                // body comes back and returns the XML text.
                var requestHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken },
                    { "Accept", "application/json, application/xml" }
                };

                // Recorded as method plus URL because the GET has no body.
                response.ProviderRawRequest = $"GET {_apiBaseUrl}/api/v2/document/get/{request.DocumentIdentifier}";
                string responseRaw = null;

                string documentXml;

                try
                {
                    responseRaw = WebRequestHelper.GetWithHeaders($"{_apiBaseUrl}/api/v2/document/get/{request.DocumentIdentifier}", requestHeaders, 30000);
                    response.ProviderRawResponse = responseRaw;

                    // A null reply is treated as a failure. This FiscalizationException is not a
                    // WebException, so the inner catch lets it pass straight to the outer handler.
                    if (responseRaw == null)
                    {
                        throw new FiscalizationException(new FiscalizationError("InvalidResponse", "Servis nije vratio XML"));
                    }
                }
                catch (System.Net.WebException wex)
                {
                    HandleWebException(wex, response, "GetOutgoingDocumentFailed", "GetOutgoingDocument zahtjev nije prošao.");
                }

                // documentXml is assigned only here, after the call returned, since every failure
                // path above throws.
                documentXml = _messageHandler.ProcessGetDocumentResponse(responseRaw);

                // Any exception from this constructor is reported through the generic catch as
                // GetOutgoingDocumentFailed.
                var electronicDocument = new ElectronicDocument(documentXml, false);

                // The XML text is returned alongside the ElectronicDocument built from it.
                response.OriginalXmlDocument = documentXml;
                response.Document = electronicDocument;

                // Set additional convenience fields
                response.DocumentIdentifier = request.DocumentIdentifier;
                // No status is read from this reply, so it is always Undefined here;
                // GetOutgoingDocumentFiskStatus reads it separately.
                response.DocumentStatus = DocumentStatusEnum.Undefined;
                response.Success = true;

            }
            catch (FiscalizationException fiscalizationException) //handling of any message that was thrown from inside
            {
                response.Success = false;
                response.Errors = fiscalizationException.Errors;
                return response;
            }
            catch (Exception exc)
            {
                response.Success = false;
                var error = new FiscalizationError("GetOutgoingDocumentFailed", $"GetOutgoingDocument zahtjev nije prošao. Ex: {exc.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Same request, null check and XML handling as GetOutgoingDocument against the same get
        /// endpoint; only the error codes name the incoming direction.
        /// </summary>
        public override GetIncomingDocumentResponse GetIncomingDocument(GetIncomingDocumentRequest request)
        {
            var response = new GetIncomingDocumentResponse();

            try
            {
                var requestHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken },
                    { "Accept", "application/json, application/xml" }
                };

                response.ProviderRawRequest = $"GET {_apiBaseUrl}/api/v2/document/get/{request.DocumentIdentifier}";
                string responseRaw = null;

                string documentXml;

                try
                {
                    responseRaw = WebRequestHelper.GetWithHeaders($"{_apiBaseUrl}/api/v2/document/get/{request.DocumentIdentifier}", requestHeaders, 30000);
                    response.ProviderRawResponse = responseRaw;

                    // Same null-reply rule as in GetOutgoingDocument; the exception bypasses the
                    // WebException catch.
                    if (responseRaw == null)
                    {
                        throw new FiscalizationException(new FiscalizationError("InvalidResponse", "Servis nije vratio XML"));
                    }
                }
                catch (System.Net.WebException wex)
                {
                    HandleWebException(wex, response, "GetIncomingDocumentFailed", "GetIncomingDocument zahtjev nije prošao.");
                }

                documentXml = _messageHandler.ProcessGetDocumentResponse(responseRaw);

                var electronicDocument = new ElectronicDocument(documentXml, false);


                response.OriginalXmlDocument = documentXml;
                response.Document = electronicDocument;

                // Set additional convenience fields
                response.DocumentIdentifier = request.DocumentIdentifier;
                // Status is not taken from this reply; GetIncomingDocumentFiskStatus reads it
                // separately.
                response.DocumentStatus = DocumentStatusEnum.Undefined;

                response.Success = true;
            }
            catch (FiscalizationException fiscalizationException) //handling of any message that was thrown from inside
            {
                response.Success = false;
                response.Errors = fiscalizationException.Errors;
                return response;
            }
            catch (Exception exc)
            {
                response.Success = false;
                var error = new FiscalizationError("GetIncomingDocumentFailed", $"GetIncomingDocument zahtjev nije prošao. Ex: {exc.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Supports one transition, rejecting a received document. The handler builds the rejection
        /// JSON, which is POSTed to the rejected e-reporting endpoint for that identifier; the
        /// reply body is recorded but not parsed.
        /// </summary>
        public override ChangeIncomingDocumentStatusResponse ChangeIncomingDocumentStatus(ChangeIncomingDocumentStatusRequest request)
        {
            var response = new ChangeIncomingDocumentStatusResponse();

            try
            {
                // Checked before any header or request is built, so any other target status fails
                // with NotSupported without contacting the service.
                if (request.UpdatedDocumentStatus != DocumentStatusEnum.Rejected)
                {
                    var error = new FiscalizationError("NotSupported",
                        $"ePoslovanje nema podržanu promjenu statusa u: {request.UpdatedDocumentStatus}");
                    throw new FiscalizationException(error);
                }

                var requestHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                // Built only after the status check, so the handler only receives rejection
                // requests.
                var requestJsonObject = _messageHandler.BuildRejectDocumentRequest(request);
                response.ProviderRawRequest = requestJsonObject;

                string responseRaw = null;

                try
                {
                    // The identifier goes into the path while the body carries the details built
                    // by the handler.
                    responseRaw = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/api/v2/ereporting/rejected/{request.DocumentIdentifier}",
                        requestJsonObject, requestHeaders, 30000);

                    response.ProviderRawResponse = responseRaw;
                }
                catch (System.Net.WebException wex)
                {
                    HandleWebException(wex, response, "ChangeIncomingDocumentStatusFailed", "ChangeIncomingDocumentStatus zahtjev nije prošao.");
                }

                // Success rests on the POST returning normally; no field of the reply is checked.
                response.DocumentIdentifier = request.DocumentIdentifier;
                response.Success = true;
            }
            catch (FiscalizationException fiscalizationException) //handling of any message that was thrown from inside
            {
                response.Success = false;
                response.Errors = fiscalizationException.Errors;
                return response;
            }
            catch (Exception exc)
            {
                response.Success = false;
                var error = new FiscalizationError("ChangeIncomingDocumentStatusFailed", $"ChangeIncomingDocumentStatus zahtjev nije prošao. Ex: {exc.ToString()}");
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Reports payment of an invoice by POSTing the handler's JSON to the paid e-reporting
        /// endpoint for the given identifier.
        /// </summary>
        public override MarkInvoiceAsPaidResponse MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest request)
        {
            var response = new MarkInvoiceAsPaidResponse();

            try
            {
                var requestHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                var requestJsonObject = _messageHandler.BuildMarkInvoiceAsPaidRequest(request);

                response.ProviderRawRequest = requestJsonObject;

                string responseRaw = null;

                try
                {
                    responseRaw = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/api/v2/ereporting/paid/{request.DocumentIdentifier}",
                        requestJsonObject, requestHeaders, 30000);

                    response.ProviderRawResponse = responseRaw;
                }
                catch (System.Net.WebException wex)
                {
                    HandleWebException(wex, response, "MarkAsPaidFailed", "MarkInvoiceAsPaid zahtjev nije prošao.");
                }

                // Nothing from the handler is read back here; only an exception it throws turns
                // the call into a failure.
                _messageHandler.ProcessMarkAsPaidResponse(responseRaw);

                response.DocumentIdentifier = request.DocumentIdentifier;
                response.Success = true;
            }
            catch (FiscalizationException fiscalizationException) //handling of any message that was thrown from inside
            {
                response.Success = false;
                response.Errors = fiscalizationException.Errors;
                return response;
            }
            catch (Exception exc)
            {
                response.Success = false;
                var error = new FiscalizationError("MarkAsPaidFailed", $"MarkInvoiceAsPaid zahtjev nije prošao. Ex: {exc.ToString()}");
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Finds the service's electronic identifiers for a received document from the supplier's
        /// document number and issue date. It calls QueryInbox over a window around the issue date,
        /// keeps documents whose SupplierDocumentId equals the requested DocumentId, and returns
        /// their DocumentIds oldest first. Only the incoming direction is supported.
        /// </summary>
        public override GetDocumentElectronicIdResponse GetDocumentElectronicId(GetDocumentElectronicIdRequest request)
        {
            var response = new GetDocumentElectronicIdResponse();

            try
            {
                //send a query with selected date minus 1 day and plus 1 day
                var documentIssueDate = request.DocumentIssueDate;
                // Any other direction makes no call and fails with NotSupported in the else branch
                // below.
                if (request.DocumentDirection == DocumentDirectionEnum.Incoming)
                {
                    // Example: an issue date of day D at 15:30 gives DateFrom = D-1 00:00 and
                    // DateTo = D+1 00:00, because Date drops the time before the days are shifted.
                    var queryInboxParameters = new QueryInboxRequest
                    {
                        DateFrom = documentIssueDate.Date.AddDays(-1),
                        DateTo = documentIssueDate.Date.AddDays(1)
                    };

                    //api call
                    var inboxResponse = QueryInbox(queryInboxParameters);

                    // QueryInbox catches its own exceptions, so failure shows up only as Success
                    // false; its raw request and reply are copied so they are visible on this
                    // response.
                    response.ProviderRawRequest = inboxResponse.ProviderRawRequest;
                    response.ProviderRawResponse = inboxResponse.ProviderRawResponse;

                    if (inboxResponse.Success)
                    {
                        var inboxDocuments = inboxResponse.Documents;
                        // Starts as an empty list, so a successful query with no matching document
                        // still returns Success with zero identifiers rather than an error.
                        response.ElectronicIds = new List<string>();

                        if (inboxDocuments != null)
                        {
                            // Several documents can share the same supplier number; all of them
                            // are kept.
                            var matchingInboxDocuments = inboxDocuments.Where(d => d.SupplierDocumentId == request.DocumentId);

                            if (matchingInboxDocuments.Any() == true)
                            {
                                // Ordered by DateInserted ascending. Example: matches inserted at
                                // 10:00 and 09:00 yield the 09:00 document's id first, then the
                                // 10:00 one.
                                response.ElectronicIds = matchingInboxDocuments.OrderBy(d => d.DateInserted).Select(d => d.DocumentId).ToList();
                            }
                        }
                        else
                        {
                            // A successful query with a null document list is treated as a
                            // failure; the errors reported are whatever QueryInbox left in its
                            // Errors list.
                            throw new FiscalizationException(inboxResponse.Errors);
                        }
                    }
                    else
                    {
                        // When the first query fails, one more attempt is made with the same
                        // window; the raw fields below then show only this second attempt.
                        var retryInboxParameters = new QueryInboxRequest
                        {
                            DateFrom = documentIssueDate.Date.AddDays(-1),
                            DateTo = documentIssueDate.Date.AddDays(1)
                        };

                        //api call
                        var retryInboxResponse = QueryInbox(retryInboxParameters);

                        response.ProviderRawRequest = retryInboxResponse.ProviderRawRequest;
                        response.ProviderRawResponse = retryInboxResponse.ProviderRawResponse;

                        if (retryInboxResponse.Success)
                        {
                            var retryInboxDocuments = retryInboxResponse.Documents;
                            response.ElectronicIds = new List<string>();

                            if (retryInboxDocuments != null)
                            {
                                var matchingRetryDocuments = retryInboxDocuments.Where(d => d.SupplierDocumentId == request.DocumentId);

                                if (matchingRetryDocuments.Any() == true)
                                {
                                    response.ElectronicIds = matchingRetryDocuments.OrderBy(d => d.DateInserted).Select(d => d.DocumentId).ToList();
                                }
                            }
                            else
                            {
                                // Same null-list rule as for the first attempt.
                                throw new FiscalizationException(retryInboxResponse.Errors);
                            }
                        }
                        else
                        {
                            // After two failed queries the second attempt's errors are reported.
                            throw new FiscalizationException(retryInboxResponse.Errors);
                        }
                    }
                }
                else
                {
                    throw new FiscalizationException(new FiscalizationError("NotSupported",
                        $"ePoslovanje nema podržano dohvaćanje elektroničkog identifikatora za smjer: {request.DocumentDirection}"));
                }
                // Reached only for the incoming direction when one of the queries succeeded with a
                // non-null list.
                response.Success = true;
            }
            catch (FiscalizationException fiscalizationException) //handling of any message that was thrown from inside
            {
                response.Success = false;
                response.Errors = fiscalizationException.Errors;
                return response;
            }
            catch (Exception exc)
            {
                response.Success = false;
                var error = new FiscalizationError("GetDocumentElectronicIdFailed", $"GetDocumentElectronicId zahtjev nije prošao. Ex: {exc.ToString()}");
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Fetches the fiscalization status of a received document with a GET on the status
        /// endpoint; the handler writes the parsed result straight into the response object passed
        /// to it.
        /// </summary>
        public override GetIncomingDocumentFiskStatusResponse GetIncomingDocumentFiskStatus(GetIncomingDocumentFiskStatusRequest request)
        {
            var response = new GetIncomingDocumentFiskStatusResponse();

            try
            {
                var requestHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                response.ProviderRawRequest = $"GET {_apiBaseUrl}/api/v2/document/status/{request.DocumentIdentifier}";
                string responseRaw = null;

                try
                {
                    // The outgoing status call uses this same endpoint; the direction only decides
                    // which handler method reads the reply.
                    responseRaw = WebRequestHelper.GetWithHeaders($"{_apiBaseUrl}/api/v2/document/status/{request.DocumentIdentifier}", requestHeaders, 30000);
                    response.ProviderRawResponse = responseRaw;
                }
                catch (System.Net.WebException wex)
                {
                    HandleWebException(wex, response, "GetIncomingDocumentFiskStatusFailed", "GetIncomingDocumentFiskStatus zahtjev nije prošao.");
                }

                // The response is passed in, so the handler fills its fields itself; if it throws
                // midway, any fields it already set stay on the failed response.
                _messageHandler.ProcessGetIncomingDocumentFiskStatusResponse(responseRaw, response);
                response.Success = true;
            }
            catch (FiscalizationException fiscalizationException) //handling of any message that was thrown from inside
            {
                response.Success = false;
                response.Errors = fiscalizationException.Errors;
                return response;
            }
            catch (Exception exc)
            {
                response.Success = false;
                var error = new FiscalizationError("GetIncomingDocumentFiskStatusFailed", $"GetIncomingDocumentFiskStatus zahtjev nije prošao. Ex: {exc.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Same status endpoint and handler pattern as GetIncomingDocumentFiskStatus, with the
        /// outgoing handler method filling an outgoing status response.
        /// </summary>
        public override GetOutgoingDocumentFiskStatusResponse GetOutgoingDocumentFiskStatus(GetOutgoingDocumentFiskStatusRequest request)
        {
            var response = new GetOutgoingDocumentFiskStatusResponse();

            try
            {
                var requestHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                response.ProviderRawRequest = $"GET {_apiBaseUrl}/api/v2/document/status/{request.DocumentIdentifier}";
                string responseRaw = null;

                try
                {
                    responseRaw = WebRequestHelper.GetWithHeaders($"{_apiBaseUrl}/api/v2/document/status/{request.DocumentIdentifier}", requestHeaders, 30000);
                    response.ProviderRawResponse = responseRaw;
                }
                catch (System.Net.WebException wex)
                {
                    HandleWebException(wex, response, "GetIncomingDocumentFiskStatusFailed", "GetIncomingDocumentFiskStatus zahtjev nije prošao.");
                }

                _messageHandler.ProcessGetOutgoingDocumentFiskStatusResponse(responseRaw, response);
                response.Success = true;
            }
            catch (FiscalizationException fiscalizationException) //handling of any message that was thrown from inside
            {
                response.Success = false;
                response.Errors = fiscalizationException.Errors;
                return response;
            }
            catch (Exception exc)
            {
                response.Success = false;
                var error = new FiscalizationError("GetOutgoingDocumentFiskStatusFailed", $"GetOutgoingDocumentFiskStatus zahtjev nije prošao. Ex: {exc.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }


        /// <summary>
        /// POSTs the handler's check JSON to the AMS check endpoint and stores the handler's
        /// boolean reading of the reply in IsAmsRegistered.
        /// </summary>
        public override CheckAmsStatusResponse CheckAmsStatus(CheckAmsStatusRequest request)
        {
            var response = new CheckAmsStatusResponse();
            try
            {
                var requestHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                var requestJsonObject = _messageHandler.BuildCheckAmsStatusRequest(request);
                response.ProviderRawRequest = requestJsonObject;

                string responseRaw = null;

                try
                {
                    responseRaw = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/api/v2/ams/check",
                        requestJsonObject, requestHeaders, 30000);

                    response.ProviderRawResponse = responseRaw;
                }
                catch (System.Net.WebException wex)
                {
                    HandleWebException(wex, response, "CheckAmsStatusFailed", "CheckAmsStatus zahtjev nije prošao.");
                }

                // Set only after a returned call; on failure IsAmsRegistered keeps the value the
                // new response started with, so callers must check Success before reading it.
                response.IsAmsRegistered = _messageHandler.ProcessCheckAmsStatusResponse(responseRaw);

                response.Success = true;
            }
            catch (FiscalizationException fiscalizationException) //handling of any message that was thrown from inside
            {
                response.Success = false;
                response.Errors = fiscalizationException.Errors;
                return response;
            }
            catch (Exception exc)
            {
                response.Success = false;
                var error = new FiscalizationError("CheckAmsStatusFailed", $"CheckAmsStatus zahtjev nije prošao. Ex: {exc.ToString()}");
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Requests a rendered view of a document with a GET on the visualization endpoint; as with
        /// the status calls, the handler fills the response directly from the raw reply.
        /// </summary>
        public override GetDocumentVisualizationResponse GetDocumentVisualization(GetDocumentVisualizationRequest request)
        {
            var response = new GetDocumentVisualizationResponse();
            try
            {
                var requestHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                response.ProviderRawRequest = $"GET {_apiBaseUrl}/api/v2/document/visualization/{request.DocumentIdentifier}";
                string responseRaw = null;

                try
                {
                    responseRaw = WebRequestHelper.GetWithHeaders($"{_apiBaseUrl}/api/v2/document/visualization/{request.DocumentIdentifier}", requestHeaders, 30000);

                    response.ProviderRawResponse = responseRaw;
                }
                catch (System.Net.WebException wex)
                {
                    HandleWebException(wex, response, "GetDocumentVisualizationFailed", "GetDocumentVisualization zahtjev nije prošao.");
                }

                _messageHandler.ProcessGetDocumentVisualizationResponse(responseRaw, response);

                response.Success = true;
            }
            catch (FiscalizationException fiscalizationException) //handling of any message that was thrown from inside
            {
                response.Success = false;
                response.Errors = fiscalizationException.Errors;
                return response;
            }
            catch (Exception exc)
            {
                response.Success = false;
                var error = new FiscalizationError("CheckAmsStatusFailed", $"CheckAmsStatus zahtjev nije prošao. Ex: {exc.ToString()}");
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// This and the operations below return a failed response with OperationNotSupported
        /// straight away: no request is made, nothing is thrown, and the request argument is not
        /// read.
        /// </summary>
        public override CreateOrganizationUserResponse CreateOrganizationUser(CreateOrganizationUserRequest request)
        {
            var response = new CreateOrganizationUserResponse();
            var error = new FiscalizationError("OperationNotSupported", "SDK/provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        public override FindOrganizationByVatNumberResponse FindOrganizationByVatNumber(FindOrganizationByVatNumberRequest request)
        {
            var response = new FindOrganizationByVatNumberResponse();
            var error = new FiscalizationError("OperationNotSupported", "SDK/provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        public override GenerateOrganizationApiKeyResponse GenerateOrganizationApiKey(GenerateOrganizationApiKeyRequest request)
        {
            var response = new GenerateOrganizationApiKeyResponse();
            var error = new FiscalizationError("OperationNotSupported", "SDK/provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        public override GetApiUsageInfoResponse GetApiUsageInfo(GetApiUsageInfoRequest request)
        {
            var response = new GetApiUsageInfoResponse();
            var error = new FiscalizationError("OperationNotSupported", "SDK/provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        public override NotifyImportResponse NotifyImport(NotifyImportRequest request)
        {
            var response = new NotifyImportResponse();
            var error = new FiscalizationError("OperationNotSupported", "SDK/provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        public override RegisterOrganizationResponse RegisterOrganization(RegisterOrganizationRequest request)
        {
            var response = new RegisterOrganizationResponse();
            var error = new FiscalizationError("OperationNotSupported", "SDK/provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        public override ReportUndeliveredDocumentResponse ReportUndeliveredDocument(ReportUndeliveredDocumentRequest request)
        {
            var response = new ReportUndeliveredDocumentResponse();
            var error = new FiscalizationError("OperationNotSupported", "SDK/provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        /// <summary>
        /// Turns a WebException into the error this provider reports and never returns normally.
        /// When the server sent an HTTP response, its body is read into ProviderRawResponse and, if
        /// it parses as a PondiErrorResponse, its Error and Details go into the message; otherwise
        /// the raw body is used. With no response at all, such as a timeout or refused connection,
        /// the original exception is rethrown.
        /// </summary>
        private void HandleWebException(System.Net.WebException ex, FiscalizationResponseBase response, string errorCode, string errorMessagePrefix)
        {
            if(ex.Response != null)
            {
                // The body is read fully and the stream disposed before parsing, so the error text
                // stays on the response even when parsing fails.
                using (var stream = ex.Response.GetResponseStream())
                using (var sr = new System.IO.StreamReader(stream))
                {
                    response.ProviderRawResponse = sr.ReadToEnd();
                }

                try
                {
                    // Example: a parsed Error of "Unauthorized" and Details of "Invalid token"
                    // give the message prefix followed by "Servis je vratio grešku: Unauthorized -
                    // Invalid token".
                    PondiErrorResponse errorObj = JsonConvert.DeserializeObject<PondiErrorResponse>(response.ProviderRawResponse);

                    // This FiscalizationException is not a JsonException, so the catch below lets
                    // it through to the caller's outer handler.
                    throw new FiscalizationException(new FiscalizationError(errorCode,
                    $"{errorMessagePrefix} Servis je vratio grešku: {errorObj.Error} - {errorObj.Details}"));
                }
                catch(JsonException)
                {
                    // error was not JSON ...
                    throw new FiscalizationException(new FiscalizationError(errorCode,
                    $"{errorMessagePrefix} Servis je vratio grešku: {response.ProviderRawResponse}"));
                }
            }

            // Reached only when ex.Response is null, since both branches above always throw.
            throw ex;
        }
    }
}
