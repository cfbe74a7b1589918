/*
 * Connects the fiscalization provider contract to an e-invoice REST API. Each public override
 * builds a request body: XML for sending, JSON from the shared message handler elsewhere. It posts
 * that body synchronously through the shared HTTP client with an Authorization header holding the
 * configured token, then maps the reply into the matching response model. The constructor fixes
 * the API and portal addresses, the token and an HR-prefixed VAT number, which later calls read.
 * Every operation catches its own exceptions and reports Success, Errors and whatever raw request
 * and response text it captured, instead of throwing.
 */
using Lorvodor.Ecr.FiscalizationHR20.Contracts.Ubl;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Exceptions;
using Lorvodor.Ecr.FiscalizationHR20.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Lorvodor.Ecr.FiscalizationHR20.Net8.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;


namespace Lorvodor.Ecr.FiscalizationHR20.Net8.Providers.LorvodorERacun
{
    /// <summary>
    /// Most overrides follow one pattern. They build headers and a body and post them. On a 2xx
    /// status they read and parse the reply; otherwise they throw a FiscalizationException carrying
    /// the status code and body text. Each method ends with two catch blocks. A
    /// FiscalizationException hands its error list to the response as it is. Any other exception
    /// becomes one error whose message holds the full exception text. Success is set true only as
    /// the last step of the try block, so any throw before it leaves Success false.
    /// </summary>
    internal class LorvodorEInvoiceProvider : FiscalizationProviderBase
    {
        /// <summary>
        /// Shared client for every call. Its Post returns a task that this class blocks on with
        /// GetAwaiter().GetResult(). That rethrows the original exception rather than an
        /// AggregateException, so the generic catch blocks see the real exception text.
        /// </summary>
        private readonly FiscalizationHttpClient _httpClient;
        /// <summary>
        /// Builds the JSON bodies and parses the JSON replies for every operation except sending a
        /// document and reading raw document or PDF bytes. It is built from the base class's
        /// ProviderSettings after the base constructor has run.
        /// </summary>
        private readonly LorvodorERacunMessageHandler _messageHandler;

        /// <summary>
        /// Root for all API paths. Each method appends a path starting with a slash, so a trailing
        /// slash here would give a double slash in every request path.
        /// </summary>
        private readonly string _apiBaseUrl;
        /// <summary>
        /// Only used as the login address returned by CreateOrganizationUser. A custom API URL does
        /// not change it.
        /// </summary>
        private readonly string _portalBaseUrl;

        /// <summary>
        /// Key looked up in ProviderCustomConfiguration. When present, its value replaces the API
        /// address chosen from IsProduction.
        /// </summary>
        private const string CUSTOM_API_URL_SETTING_KEY = "LorvodorEInvoice.CustomApiUrl";
        /// <summary>
        /// Demo and production API roots; the constructor picks one from IsProduction.
        /// </summary>
        private const string DEMO_URL = "https://hr.u-dev.melmeria.network/api/rest/v1";
        private const string PRODUCTION_URL = "https://hr.melmeria.eu/api/rest/v1";

        /// <summary>
        /// Portal roots that pair with the API roots above, picked by the same IsProduction flag.
        /// </summary>
        private const string DEMO_PORTAL_URL = "https://hr.u-dev.melmeria.network";
        private const string PRODUCTION_PORTAL_URL = "https://hr.melmeria.eu";

        /// <summary>
        /// Sent as the Authorization header value on every request. No scheme prefix is added
        /// anywhere in this class.
        /// </summary>
        private string _apiToken;
        /// <summary>
        /// Read only by SendOutgoingDocument, which sends it in the companyVatNumber header. The
        /// constructor makes it start with HR.
        /// </summary>
        private string _companyVatNumber;

        /// <summary>
        /// Resolves everything the operations read later: environment addresses, the optional API
        /// address override, the token and the VAT number. No network call happens here. A
        /// configuration problem is thrown from here as an exception, unlike the errors of the
        /// operations, which come back in responses.
        /// </summary>
        public LorvodorEInvoiceProvider(FiscalizationHttpClient httpClient, FiscalizationProviderSettings settings)
            : base(FiscalizationProviderType.LorvodorERacun, settings)
        {
            _httpClient = httpClient;
            _messageHandler = new LorvodorERacunMessageHandler(ProviderSettings);

            // One production flag picks both addresses, so API and portal point at the same
            // environment unless a custom API URL overrides the API side.
            _apiBaseUrl = settings.IsProduction ? PRODUCTION_URL : DEMO_URL;
            _portalBaseUrl = settings.IsProduction ? PRODUCTION_PORTAL_URL : DEMO_PORTAL_URL;

            // The ?. with == true treats a null configuration dictionary as having no override
            // instead of throwing.
            if (settings.ProviderCustomConfiguration?.ContainsKey(CUSTOM_API_URL_SETTING_KEY) == true)
            {
                _apiBaseUrl = settings.ProviderCustomConfiguration[CUSTOM_API_URL_SETTING_KEY];
            }

            // Both constants are non-empty, so this check can only fail when the custom
            // configuration entry holds a null or empty string.
            if (string.IsNullOrEmpty(_apiBaseUrl))
                throw new FiscalizationException(new FiscalizationError("InvalidConfiguration", "Lorvodor e-račun API URL nije konfiguriran."));

            _companyVatNumber = settings.Organization.TaxNumber;
            _apiToken = settings.Authentication.ApiToken;

            // Example: a tax number 12345678901 becomes HR12345678901, while HR12345678901 stays
            // as it is. The comparison is case-sensitive, and a null tax number throws at this
            // call.
            if (!_companyVatNumber.StartsWith("HR"))
            {
                _companyVatNumber = "HR" + _companyVatNumber;
            }
        }

        /// <summary>
        /// Sets no field and chains to the base class's parameterless constructor. An instance made
        /// this way has no client, handler, address or token.
        /// </summary>
        private LorvodorEInvoiceProvider()
        {
        }

        /// <summary>
        /// Checks connectivity and credentials by running a real outbox query through QueryOutbox,
        /// so it goes through the same authorization, paging and error handling as a normal
        /// listing.
        /// </summary>
        public override EchoResponse Echo(EchoRequest request)
        {
            EchoResponse response = new EchoResponse();
            try
            {
                // The window runs from midnight yesterday to midnight today in local time.
                // Example: called at 15:00 on the 10th, DateFrom is the 9th at 00:00 and DateTo is
                // the 10th at 00:00. How the end date is bounded is up to the message handler and
                // the API.
                var queryOutBoxRequest = new QueryOutboxRequest() { DateFrom = DateTime.Now.Date.AddDays(-1), DateTo = DateTime.Now.Date };
                var queryOutBoxResponse = QueryOutbox(queryOutBoxRequest);

                // Raw texts are copied before the success check, so they are still present when
                // the query failed.
                response.ProviderRawRequest = queryOutBoxResponse.ProviderRawRequest;
                response.ProviderRawResponse = queryOutBoxResponse.ProviderRawResponse;

                // QueryOutbox reports failures in Errors rather than throwing. Rethrowing them
                // here routes them into the catch below, so Echo returns the same error list.
                if (!queryOutBoxResponse.Success)
                {
                    throw new FiscalizationException(queryOutBoxResponse.Errors);
                }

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
                // ex.ToString() includes the exception type, message and stack trace, so this
                // error text can be long.
                var error = new FiscalizationError("EchoFailed", "Echo request failed. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Sends the UBL document as raw XML bytes and returns the provider's document id in
        /// DocumentIdentifier.
        /// </summary>
        public override SendOutgoingDocumentResponse SendOutgoingDocument(SendOutgoingDocumentRequest request)
        {
            SendOutgoingDocumentResponse response = new SendOutgoingDocumentResponse();
            try
            {
                // This is the only method that adds the companyVatNumber header; the other
                // operations send the token and, in some cases, a software id.
                var headers = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("Authorization", _apiToken),
                    new KeyValuePair<string, string>("companyVatNumber", _companyVatNumber)
                };

                // The x-software-id header is optional. A null ProviderSettings or a blank
                // SoftwareId leaves it out rather than sending an empty value. The document fetch
                // methods and the PDF method repeat the same rule.
                if (request.ProviderSettings != null && !string.IsNullOrWhiteSpace(request.ProviderSettings.SoftwareId))
                {
                    headers.Add(new KeyValuePair<string, string>("x-software-id", request.ProviderSettings.SoftwareId));
                }

                // The XML is serialized once and used both as the stored raw request and as the
                // UTF-8 payload, so the raw request matches the bytes sent.
                string messageContent = request.Document.SerializeToXmlString();
                byte[] messageBytes = Encoding.UTF8.GetBytes(messageContent);

                // Stored before the post, so a failed HTTP call still leaves the sent XML on the
                // response for diagnosis.
                response.ProviderRawRequest = messageContent;

                var content = new ByteArrayContent(messageBytes);
                // The body is labelled as an opaque byte stream rather than XML; the service
                // receives exactly the UTF-8 bytes built above.
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");

                // Blocks the calling thread until the reply arrives. Network failures and timeouts
                // surface as ordinary exceptions and end in the generic catch with a
                // SendOutgoingDocumentFailed error.
                var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/documents/send"), content, headers)
                    .GetAwaiter().GetResult();

                // IsSuccessStatusCode is true for 200 to 299; any other status takes the error
                // branch.
                if (httpResponse.IsSuccessStatusCode)
                {
                    string responseContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = responseContent;

                    // The handler turns the JSON reply into a typed result. Only its DocumentId is
                    // kept on the response.
                    var sendResponse = _messageHandler.ProcessSendOutgoingDocumentResponse(responseContent);
                    response.DocumentIdentifier = sendResponse.DocumentId;
                }
                else
                {
                    // The error body is read as text and stored as the raw response, then thrown
                    // so the catch records an HttpRequestFailed error whose message holds both
                    // status code and body.
                    string errorContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = errorContent;
                    throw new FiscalizationException(new FiscalizationError(
                        "HttpRequestFailed",
                        $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                }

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
                var error = new FiscalizationError("SendOutgoingDocumentFailed", "SendOutgoingDocument zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Collects inbox list items across all result pages, posting the same JSON filter for
        /// every page.
        /// </summary>
        public override QueryInboxResponse QueryInbox(QueryInboxRequest request)
        {
            QueryInboxResponse response = new QueryInboxResponse();
            try
            {
                // Inbox listing sends only the token, with no VAT number or software id header.
                var headers = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("Authorization", _apiToken),
                };

                // Built once outside the loop. Paging travels only in the query string, so every
                // page request has an identical body, and the stored raw request is that single
                // body.
                var rawRequest = _messageHandler.BuildQueryInboxRequest(request);
                response.ProviderRawRequest = rawRequest;

                // Pages are 1-based and fixed at 1000 items. totalPages starts at 0 and is
                // overwritten by each parsed page, so the latest page's value decides when the
                // loop stops.
                var pageNumber = 1;
                var pageSize = 1000;
                var totalPages = 0;
                var rawResponses = new List<string>();
                var documents = new List<InboxDocumentListItem>();

                // The do-while makes one request before totalPages is known. Example: if the first
                // reply reports 3 pages, pages 1, 2 and 3 are fetched and the loop ends when
                // pageNumber becomes 4. If it reports 0 or 1, only page 1 is fetched.
                do
                {
                    // A new content object is created on each pass, so no request reuses content
                    // already sent.
                    StringContent bodyContent = new StringContent(rawRequest, Encoding.UTF8, "application/json");

                    // For the second pass the query string reads pageNumber=2&pageSize=1000 after
                    // the inbox status path.
                    var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/documents/inbox/status?pageNumber={pageNumber}&pageSize={pageSize}"), bodyContent, headers)
                        .GetAwaiter().GetResult();
                    
                    // A failure on any page ends the whole query. Items from earlier pages are
                    // dropped, because Documents is assigned only after the loop.
                    // ProviderRawResponse then holds just the failing page's body.
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        string errorContent = httpResponse.Content.ReadAsStringAsync()
                            .GetAwaiter().GetResult();

                        response.ProviderRawResponse = errorContent;
                        throw new FiscalizationException(new FiscalizationError(
                            "HttpRequestFailed",
                            $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                    }

                    string responseContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    // Each page's raw JSON is kept separately, so the combined raw response shows
                    // every reply.
                    rawResponses.Add(responseContent);

                    // The handler returns the page's items and reports the page count through the
                    // out parameter.
                    var docs = _messageHandler.ProcessQueryInboxResponse(responseContent, out totalPages);
                    documents.AddRange(docs);

                    pageNumber++;
                }
                while(pageNumber <= totalPages);

                // The raw response becomes a JSON array of strings, one element per page in
                // request order. Example: two pages give an array of two escaped JSON strings.
                response.ProviderRawResponse = Newtonsoft.Json.JsonConvert.SerializeObject(rawResponses);
                response.Documents = documents;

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
                var error = new FiscalizationError("QueryInboxFailed", "QueryInbox zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Downloads one received document as raw bytes and returns it both parsed and as its
        /// original XML text.
        /// </summary>
        public override GetIncomingDocumentResponse GetIncomingDocument(GetIncomingDocumentRequest request)
        {
            GetIncomingDocumentResponse response = new GetIncomingDocumentResponse();
            try
            {
                // Accept asks for the raw document bytes rather than JSON.
                var headers = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("Authorization", _apiToken),
                    new KeyValuePair<string, string>("Accept", "application/octet-stream")
                };

                if (request.ProviderSettings != null && !string.IsNullOrWhiteSpace(request.ProviderSettings.SoftwareId))
                {
                    headers.Add(new KeyValuePair<string, string>("x-software-id", request.ProviderSettings.SoftwareId));
                }

                // The identifying JSON comes from the handler. This body is not copied into
                // ProviderRawRequest.
                var rawRequestContent = _messageHandler.BuildGetIncomingDocumentRequest(request);
                StringContent bodyContent = new StringContent(rawRequestContent, Encoding.UTF8, "application/json");

                // Same endpoint as GetOutgoingDocument; only the handler-built body and the flag
                // passed to ElectronicDocument differ.
                var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/documents/get"), bodyContent, headers)
                    .GetAwaiter().GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    // Read as bytes, not text, so no charset conversion happens before parsing.
                    var responseBytes = httpResponse.Content.ReadAsByteArrayAsync()
                        .GetAwaiter().GetResult();

                    // The second argument is true here and false in GetOutgoingDocument.
                    var electronicDocument = new ElectronicDocument(responseBytes, true);

                    // The extension turns the same bytes into the XML string that is stored both
                    // as ProviderRawResponse and as OriginalXmlDocument.
                    var originalXmlDocument = responseBytes.ToOriginalXmlDocumentString();

                    response.ProviderRawResponse = originalXmlDocument;
                    response.Document = electronicDocument;
                    response.OriginalXmlDocument = originalXmlDocument;
                    // The reply is the document itself and carries no id field here, so the
                    // identifier is copied from the request.
                    response.DocumentIdentifier = request.DocumentIdentifier;
                }
                else
                {
                    string errorContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = errorContent;
                    throw new FiscalizationException(new FiscalizationError(
                        "HttpRequestFailed",
                        $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                }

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
                var error = new FiscalizationError("GetIncomingDocumentFailed", "GetIncomingDocument zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Does what QueryInbox does against the outbox status endpoint, with the same paging,
        /// error and raw response rules, and yields outbox list items. Echo relies on this method.
        /// </summary>
        public override QueryOutboxResponse QueryOutbox(QueryOutboxRequest request)
        {
            QueryOutboxResponse response = new QueryOutboxResponse();
            try
            {
                var headers = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("Authorization", _apiToken)
                };

                var rawRequest = _messageHandler.BuildQueryOutboxRequest(request);
                response.ProviderRawRequest = rawRequest;

                // Same 1-based, 1000-item paging as QueryInbox; the count reported by the latest
                // reply decides whether another page is requested.
                var pageNumber = 1;
                var pageSize = 1000;
                var totalPages = 0;
                var rawResponses = new List<string>();
                var documents = new List<OutboxDocumentListItem>();

                do
                {
                    StringContent bodyContent = new StringContent(rawRequest, Encoding.UTF8, "application/json");

                    var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/documents/outbox/status?pageNumber={pageNumber}&pageSize={pageSize}"), bodyContent, headers)
                        .GetAwaiter().GetResult();

                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        string errorContent = httpResponse.Content.ReadAsStringAsync()
                            .GetAwaiter().GetResult();

                        response.ProviderRawResponse = errorContent;
                        throw new FiscalizationException(new FiscalizationError(
                            "HttpRequestFailed",
                            $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                    }

                    string responseContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    rawResponses.Add(responseContent);

                    // totalPages from each reply replaces the previous value. Example: a first
                    // reply reporting 2 pages leads to one more request for page 2, and the loop
                    // then stops at pageNumber 3.
                    var docs = _messageHandler.ProcessQueryOutboxResponse(responseContent, out totalPages);
                    documents.AddRange(docs);

                    pageNumber++;
                }
                while (pageNumber <= totalPages);

                // One JSON array element per fetched page, in the order the pages were requested.
                response.ProviderRawResponse = Newtonsoft.Json.JsonConvert.SerializeObject(rawResponses);
                response.Documents = documents;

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
                var error = new FiscalizationError("QueryOutboxFailed", "QueryOutbox zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Fetches a sent document by identifier from the same endpoint as GetIncomingDocument. The
        /// bytes become a parsed document and XML text in the same way.
        /// </summary>
        public override GetOutgoingDocumentResponse GetOutgoingDocument(GetOutgoingDocumentRequest request)
        {
            GetOutgoingDocumentResponse response = new GetOutgoingDocumentResponse();
            try
            {
                var headers = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("Authorization", _apiToken),
                    new KeyValuePair<string, string>("Accept", "application/octet-stream")
                };

                if (request.ProviderSettings != null && !string.IsNullOrWhiteSpace(request.ProviderSettings.SoftwareId))
                {
                    headers.Add(new KeyValuePair<string, string>("x-software-id", request.ProviderSettings.SoftwareId));
                }

                var rawRequestContent = _messageHandler.BuildGetOutgoingDocumentRequest(request);
                StringContent bodyContent = new StringContent(rawRequestContent, Encoding.UTF8, "application/json");

                var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/documents/get"), bodyContent, headers)
                    .GetAwaiter().GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    var responseBytes = httpResponse.Content.ReadAsByteArrayAsync()
                        .GetAwaiter().GetResult();

                    // false here versus true in GetIncomingDocument is the only difference in how
                    // the document object is built.
                    var electronicDocument = new ElectronicDocument(responseBytes, false);

                    var originalXmlDocument = responseBytes.ToOriginalXmlDocumentString();

                    response.ProviderRawResponse = originalXmlDocument;
                    response.Document = electronicDocument;
                    response.DocumentIdentifier = request.DocumentIdentifier;
                    response.OriginalXmlDocument = originalXmlDocument;
                }
                else
                {
                    string errorContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = errorContent;
                    throw new FiscalizationException(new FiscalizationError(
                        "HttpRequestFailed",
                        $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                }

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
                var error = new FiscalizationError("GetOutgoingDocumentFailed", "GetOutgoingDocument zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Only rejection is implemented. The reject body is built from a request that carries the
        /// document's issue date. When the caller has not supplied that date, the method first
        /// downloads the incoming document to read it.
        /// </summary>
        public override ChangeIncomingDocumentStatusResponse ChangeIncomingDocumentStatus(ChangeIncomingDocumentStatusRequest request)
        {
            ChangeIncomingDocumentStatusResponse response = new ChangeIncomingDocumentStatusResponse();
            try
            {
                // Any other target status fails with a NotSupported error before any network call.
                if (request.UpdatedDocumentStatus != DocumentStatusEnum.Rejected)
                {
                    var notSupportedError = new FiscalizationError("NotSupported", "Lorvodor e-račun nema podržanu promjenu statusa u: " + request.UpdatedDocumentStatus.ToString());
                    throw new FiscalizationException(notSupportedError);
                }

                // Headers are built as a dictionary and turned into a key/value list for Post. The
                // dictionary allows each header name only once.
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken}
                };

                // DateTime.MinValue is treated as not supplied. The date found is written back
                // into the caller's request object, so a caller that reuses that request sees it
                // filled in.
                if(request.DocumentIssueDate == DateTime.MinValue)
                {
                    var getIncomingDocumentRequest = new GetIncomingDocumentRequest
                    {
                        ProviderSettings = request.ProviderSettings,
                        DocumentIdentifier = request.DocumentIdentifier,
                    };
                    // A full download through GetIncomingDocument, including its software id
                    // header. When that download fails, its errors are rethrown unchanged.
                    var getIncomingDocumentResponse = GetIncomingDocument(getIncomingDocumentRequest);
                    if (getIncomingDocumentResponse.Success)
                    {
                        var document = getIncomingDocumentResponse.Document;
                        // Only invoices and credit notes have their issue date read here; any
                        // other type stops the operation. IssueDate.Value throws when the date is
                        // absent, and the generic catch turns that into a
                        // ChangeIncomingDocumentStatusFailed error.
                        if (document.DocumentType == DocumentTypeEnum.Invoice)
                        {
                            request.DocumentIssueDate = document.Invoice.IssueDate.Value;
                        }
                        else if (document.DocumentType == DocumentTypeEnum.CreditNote)
                        {
                            request.DocumentIssueDate = document.CreditNote.IssueDate.Value;
                        }
                        else
                        {
                            throw new FiscalizationException(new FiscalizationError("ChangeIncomingDocumentStatusFailed", "Nije moguće dohvatiti datum izdavanja dokumenta za promjenu statusa."));
                        }
                    }
                    else
                    {
                        throw new FiscalizationException(getIncomingDocumentResponse.Errors);
                    }
                }

                // Built only after the date is settled, so the handler receives the request with
                // the date found above.
                var rawRequestContent = _messageHandler.BuildRejectDocumentRequest(request);
                response.ProviderRawRequest = rawRequestContent;

                StringContent bodyContent = new StringContent(rawRequestContent, Encoding.UTF8, "application/json");

                // Rejections go to the inbox reject endpoint with only the token header. A
                // software id on the request is sent only by the preceding download, if that ran.
                var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/documents/inbox/reject"), bodyContent, headers.ToList())
                    .GetAwaiter().GetResult();
                if (httpResponse.IsSuccessStatusCode)
                {
                    string responseContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = responseContent;

                    // The return value is not used. Success rests on the 2xx status and on this
                    // call completing without an exception.
                    _messageHandler.ProcessRejectDocumentResponse(responseContent);

                    response.DocumentIdentifier = request.DocumentIdentifier;
                }
                else
                {
                    string errorContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = errorContent;
                    throw new FiscalizationException(new FiscalizationError(
                        "HttpRequestFailed",
                        $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                }

                response.DocumentIdentifier = request.DocumentIdentifier;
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
                var error = new FiscalizationError("ChangeIncomingDocumentStatusFailed", "ChangeIncomingDocumentStatus zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Marks a document as paid using a handler-built JSON body, and returns the request's
        /// identifier on success.
        /// </summary>
        public override MarkInvoiceAsPaidResponse MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest request)
        {
            MarkInvoiceAsPaidResponse response = new MarkInvoiceAsPaidResponse();
            try
            {
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken}
                };
                var rawRequestContent = _messageHandler.BuildMarkPaidRequest(request);
                response.ProviderRawRequest = rawRequestContent;
                StringContent bodyContent = new StringContent(rawRequestContent, Encoding.UTF8, "application/json");
                var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/documents/paid"), bodyContent, headers.ToList())
                    .GetAwaiter().GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    string responseContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = responseContent;

                    // The return value is not used. Success rests on the 2xx status and on this
                    // call completing without an exception.
                    _messageHandler.ProcessMarkPaidResponse(responseContent);

                    response.DocumentIdentifier = request.DocumentIdentifier;
                }
                else
                {
                    string errorContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = errorContent;
                    throw new FiscalizationException(new FiscalizationError(
                        "HttpRequestFailed",
                        $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                }
                response.DocumentIdentifier = request.DocumentIdentifier;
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
                var error = new FiscalizationError("MarkInvoiceAsPaidFailed", "MarkInvoiceAsPaid zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Registers an organisation with the provider and returns the id the handler parses from
        /// the reply.
        /// </summary>
        public override RegisterOrganizationResponse RegisterOrganization(RegisterOrganizationRequest request)
        {
            RegisterOrganizationResponse response = new RegisterOrganizationResponse();
            try
            {
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken}
                };
                var rawRequestContent = _messageHandler.BuildRegisterOrganizationRequest(request);
                response.ProviderRawRequest = rawRequestContent;
                StringContent bodyContent = new StringContent(rawRequestContent, Encoding.UTF8, "application/json");
                // The only credential sent is the token configured for this provider instance.
                var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/organizations/register"), bodyContent, headers.ToList())
                    .GetAwaiter().GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    string responseContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = responseContent;
                    var registerResponse = _messageHandler.ProcessRegisterOrganizationResponse(responseContent);
                    response.OrganizationId = registerResponse.OrganizationId;
                }
                else
                {
                    string errorContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = errorContent;
                    throw new FiscalizationException(new FiscalizationError(
                        "HttpRequestFailed",
                        $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                }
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
                var error = new FiscalizationError("RegisterOrganization", "RegisterOrganization zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Fetches monthly usage counters and maps known metric names onto ApiUsageMetricType
        /// values.
        /// </summary>
        public override GetApiUsageInfoResponse GetApiUsageInfo(GetApiUsageInfoRequest request)
        {
            GetApiUsageInfoResponse response = new GetApiUsageInfoResponse();
            try
            {
                // Only monthly periods pass this check, so the period is Monthly from here on, and
                // both Year and Month are then required. A missing value returns an InvalidRequest
                // error without calling the API.
                if(request.PeriodType != ApiUsagePeriodTypeEnum.Monthly)
                {
                    var notSupportedError = new FiscalizationError("NotSupported", "Lorvodor e-račun nema podržanu vrstu perioda za: " + request.PeriodType.ToString());
                    throw new FiscalizationException(notSupportedError);
                }
                if(request.PeriodType == ApiUsagePeriodTypeEnum.Monthly)
                {
                    if(!request.Year.HasValue)
                    {
                        throw new FiscalizationException(new FiscalizationError("InvalidRequest", "Godina mora biti proslijeđena za mjesečni period."));
                    }
                }

                if (request.PeriodType == ApiUsagePeriodTypeEnum.Monthly)
                {
                    if (!request.Month.HasValue)
                    {
                        throw new FiscalizationException(new FiscalizationError("InvalidRequest", "Mjesec mora biti proslijeđen za mjesečni period."));
                    }
                }
                

                var headers = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken}
                };
                // The handler turns the validated period into the JSON body, which is also stored
                // as the raw request.
                var rawRequestContent = _messageHandler.BuildGetApiUsageInfoRequest(request);
                response.ProviderRawRequest = rawRequestContent;
                StringContent bodyContent = new StringContent(rawRequestContent, Encoding.UTF8, "application/json");
                var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/billing/monthly-usage"), bodyContent, headers.ToList())
                    .GetAwaiter().GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    string responseContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = responseContent;

                    var usageResponse = _messageHandler.ProcessGetApiUsageInfoResponse(responseContent);
                    // Every item becomes one metric, known or not, in reply order. Example: an
                    // item named documents/out with usage 42 becomes a SentDocuments metric with
                    // value 42 and provider name documents/out.
                    foreach (var item in usageResponse.Items)
                    {
                        var metric = new ApiUsageMetric{
                            MetricValueType = ApiUsageMetricValueType.Number,
                            MetricValue= item.MetricUsage,
                            ProviderMetricName = item.MetricName,
                        };

                        // Names are compared exactly and case-sensitively: documents/total maps to
                        // total, documents/out to sent and documents/in to received counts.
                        if(item.MetricName == "documents/total")
                        {
                            metric.MetricType = ApiUsageMetricType.TotalDocuments;
                        }
                        else if(item.MetricName == "documents/out")
                        {
                            metric.MetricType = ApiUsageMetricType.SentDocuments;
                        }
                        else if (item.MetricName == "documents/in")
                        {
                            metric.MetricType = ApiUsageMetricType.ReceivedDocuments;
                        }
                        else
                        {
                            // Unrecognised names are kept as Unknown with their provider name, so
                            // callers can still read them.
                            metric.MetricType = ApiUsageMetricType.Unknown;
                            //ne zanimaju nas te metrike
                        }
                        response.Metrics.Add(metric);
                    }
                }
                else
                {
                    string errorContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = errorContent;
                    throw new FiscalizationException(new FiscalizationError(
                        "HttpRequestFailed",
                        $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                }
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
                var error = new FiscalizationError("GetApiUsageInfo", "GetApiUsageInfo zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Looks up an organisation by VAT number. A 2xx reply with an empty body counts as success
        /// with no organisation fields set. A non-empty body that the handler turns into null is an
        /// error.
        /// </summary>
        public override FindOrganizationByVatNumberResponse FindOrganizationByVatNumber(FindOrganizationByVatNumberRequest request)
        {
            FindOrganizationByVatNumberResponse response = new FindOrganizationByVatNumberResponse();
            try
            {
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken}
                };
                var rawRequestContent = _messageHandler.BuildFindOrganizationByVatNumberRequest(request);
                response.ProviderRawRequest = rawRequestContent;
                StringContent bodyContent = new StringContent(rawRequestContent, Encoding.UTF8, "application/json");
                var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/organizations/findByVatNumber"), bodyContent, headers.ToList())
                    .GetAwaiter().GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    string responseContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = responseContent;
                    if (!string.IsNullOrEmpty(responseContent))
                    {
                        var organizationResponse = _messageHandler.ProcessFindOrganizationByVatNumberResponse(responseContent);
                        if (organizationResponse == null)
                        {
                            throw new FiscalizationException(new FiscalizationError("FindOrganizationByVatNumberFailed", "FindOrganizationByVatNumber response is null"));
                        }

                        response.VatNumber = organizationResponse.VatNumber;
                        response.FullName = organizationResponse.FullName;
                        response.OrganizationId = organizationResponse.OrganizationId;

                        // AdditionalData keys are the property names taken with nameof, such as
                        // Gln or PeppolId. The indexer overwrites an existing key instead of
                        // throwing on a duplicate, and null values are stored as they come.
                        response.AdditionalData[nameof(organizationResponse.Gln)] = organizationResponse.Gln;
                        response.AdditionalData[nameof(organizationResponse.LocalBusinessId)] = organizationResponse.LocalBusinessId;
                        response.AdditionalData[nameof(organizationResponse.AddressCity)] = organizationResponse.AddressCity;
                        response.AdditionalData[nameof(organizationResponse.AddressContact)] = organizationResponse.AddressContact;
                        response.AdditionalData[nameof(organizationResponse.AddressExtraLine1)] = organizationResponse.AddressExtraLine1;
                        response.AdditionalData[nameof(organizationResponse.AddressExtraLine2)] = organizationResponse.AddressExtraLine2;
                        response.AdditionalData[nameof(organizationResponse.AddressExtraLine3)] = organizationResponse.AddressExtraLine3;
                        response.AdditionalData[nameof(organizationResponse.AddressPostalCode)] = organizationResponse.AddressPostalCode;
                        response.AdditionalData[nameof(organizationResponse.AddressState)] = organizationResponse.AddressState;
                        response.AdditionalData[nameof(organizationResponse.WebAddress)] = organizationResponse.WebAddress;
                        response.AdditionalData[nameof(organizationResponse.PeppolId)] = organizationResponse.PeppolId;
                        response.AdditionalData[nameof(organizationResponse.DunsNumber)] = organizationResponse.DunsNumber;
                    }
                }
                else
                {
                    string errorContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = errorContent;
                    throw new FiscalizationException(new FiscalizationError(
                        "HttpRequestFailed",
                        $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                }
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
                var error = new FiscalizationError("FindOrganizationByVatNumber", "FindOrganizationByVatNumber zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Creates a portal user and returns its id, with the portal address as login URL.
        /// </summary>
        public override CreateOrganizationUserResponse CreateOrganizationUser(CreateOrganizationUserRequest request)
        {
            CreateOrganizationUserResponse response = new CreateOrganizationUserResponse();
            try
            {
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken}
                };
                var rawRequestContent = _messageHandler.BuildCreateOrganizationUserRequest(request);
                response.ProviderRawRequest = rawRequestContent;
                StringContent bodyContent = new StringContent(rawRequestContent, Encoding.UTF8, "application/json");
                var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/users/new"), bodyContent, headers.ToList())
                    .GetAwaiter().GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    string responseContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = responseContent;

                    var userResponse = _messageHandler.ProcessCreateOrganizationUserResponse(responseContent);
                    // When the handler returns null, no field is set and the call still ends with
                    // Success true. When it returns an object, an empty UserId is an error.
                    if(userResponse != null)
                    {
                        response.UserId = userResponse.UserId;
                        if(string.IsNullOrEmpty(response.UserId))
                        {
                            throw new FiscalizationException(new FiscalizationError("CreateOrganizationUserFailed", "CreateOrganizationUser UserId is null or empty"));
                        }
                        // LoginUrl is the portal root for the configured environment, independent
                        // of any custom API URL.
                        response.LoginUrl = _portalBaseUrl;
                    }
                }
                else
                {
                    string errorContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = errorContent;
                    throw new FiscalizationException(new FiscalizationError(
                        "HttpRequestFailed",
                        $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                }
                response.Success = true;
            }
            catch (FiscalizationException fex)
            {
                response.Success = false;
                response.Errors = fex.Errors;
                return response;
            }
            catch(Exception ex)
            {
                response.Success = false;
                var error = new FiscalizationError("CreateOrganizationUser", "CreateOrganizationUser zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Requests an API key from the extended generation endpoint.
        /// </summary>
        public override GenerateOrganizationApiKeyResponse GenerateOrganizationApiKey(GenerateOrganizationApiKeyRequest request)
        {
            GenerateOrganizationApiKeyResponse response = new GenerateOrganizationApiKeyResponse();
            try
            {
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken}
                };
                var rawRequestContent = _messageHandler.BuildGenerateOrganizationApiKeyRequest(request);
                response.ProviderRawRequest = rawRequestContent;
                StringContent bodyContent = new StringContent(rawRequestContent, Encoding.UTF8, "application/json");
                var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/apikeys/generateExtended"), bodyContent, headers.ToList())
                    .GetAwaiter().GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    string responseContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = responseContent;

                    var apiKeyResponse = _messageHandler.ProcessGenerateOrganizationApiKeyResponse(responseContent);
                    // A reply object with an empty key is an error. A null reply object leaves
                    // ApiKey unset and still reports success.
                    if( apiKeyResponse != null)
                    {
                        response.ApiKey = apiKeyResponse.ApiKey;
                        if(string.IsNullOrEmpty(response.ApiKey))
                        {
                            throw new FiscalizationException(new FiscalizationError("GenerateOrganizationApiKeyFailed", "GenerateOrganizationApiKey ApiKey is null or empty"));
                        }
                    }
                }
                else
                {
                    string errorContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = errorContent;
                    throw new FiscalizationException(new FiscalizationError(
                        "HttpRequestFailed",
                        $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                }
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
                var error = new FiscalizationError("GenerateOrganizationApiKey", "GenerateOrganizationApiKey zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Not offered by this provider. It returns Success false with one OperationNotSupported
        /// error and makes no request.
        /// </summary>
        public override ReportUndeliveredDocumentResponse ReportUndeliveredDocument(ReportUndeliveredDocumentRequest request)
        {
            var response = new ReportUndeliveredDocumentResponse();
            var error = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        /// <summary>
        /// Same fixed failure as ReportUndeliveredDocument, with no network call.
        /// </summary>
        public override NotifyImportResponse NotifyImport(NotifyImportRequest request)
        {
            var response = new NotifyImportResponse();
            var error = new FiscalizationError("OperationNotSupported", "Provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        /// <summary>
        /// Finds the provider's electronic ids for documents that match the handler-built search
        /// body.
        /// </summary>
        public override GetDocumentElectronicIdResponse GetDocumentElectronicId(GetDocumentElectronicIdRequest request)
        {
            GetDocumentElectronicIdResponse response = new GetDocumentElectronicIdResponse();
            try
            {
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                var rawRequestContent = _messageHandler.BuildGetDocumentElectronicIdRequest(request);
                response.ProviderRawRequest = rawRequestContent;

                StringContent bodyContent = new StringContent(rawRequestContent, Encoding.UTF8, "application/json");

                // One request only: page 1 of up to 1000 results, newest created first.
                // ElectronicIds keeps that order, holds at most 1000 ids, and later pages are not
                // fetched.
                var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/documents/getByNumber?pageNumber=1&pageSize=1000&sortDirection=desc&sortBy=created"), bodyContent, headers.ToList())
                    .GetAwaiter().GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    string responseContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = responseContent;

                    var byNumberResponse = _messageHandler.ProcessGetDocumentElectronicIdResponse(responseContent);
                    if (byNumberResponse == null)
                    {
                        throw new FiscalizationException(new FiscalizationError("GetDocumentElectronicIdFailed", "GetDocumentElectronicId response is null"));
                    }
                    // Only each item's DocumentId is kept. A null Items collection makes Select
                    // throw, and the generic catch reports that as a GetDocumentElectronicId
                    // error.
                    response.ElectronicIds = byNumberResponse.Items.Select(i => i.DocumentId).ToList();
                }
                else
                {
                    string errorContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = errorContent;
                    throw new FiscalizationException(new FiscalizationError(
                        "HttpRequestFailed",
                        $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                }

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
                var error = new FiscalizationError("GetDocumentElectronicId", "GetDocumentElectronicId zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Asks whether an organisation is AMS-registered and copies the handler's boolean. A null
        /// parse result is an error.
        /// </summary>
        public override CheckAmsStatusResponse CheckAmsStatus(CheckAmsStatusRequest request)
        {
            var response = new CheckAmsStatusResponse();
            try
            {
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken}
                };
                var rawRequestContent = _messageHandler.BuildCheckAmsStatusRequest(request);
                response.ProviderRawRequest = rawRequestContent;
                StringContent bodyContent = new StringContent(rawRequestContent, Encoding.UTF8, "application/json");
                var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/organizations/amsCheck"), bodyContent, headers.ToList())
                    .GetAwaiter().GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    string responseContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = responseContent;

                    var amsResponse = _messageHandler.ProcessCheckAmsStatusResponse(responseContent);
                    if (amsResponse == null)
                    {
                        throw new FiscalizationException(new FiscalizationError("CheckAmsStatusFailed", "CheckAmsStatus response is null"));
                    }
                    response.IsAmsRegistered = amsResponse.IsAmsRegistered;
                }
                else
                {
                    string errorContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = errorContent;
                    throw new FiscalizationException(new FiscalizationError(
                        "HttpRequestFailed",
                        $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                }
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
                var error = new FiscalizationError("CheckAmsStatusFailed", "CheckAmsStatus zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }
            return response;

        }

        /// <summary>
        /// Reads the fiscalization status of a sent document. It shares the status endpoint and the
        /// reply parser with GetIncomingDocumentFiskStatus; only the request builder and the fill
        /// step differ.
        /// </summary>
        public override GetOutgoingDocumentFiskStatusResponse GetOutgoingDocumentFiskStatus(GetOutgoingDocumentFiskStatusRequest request)
        {

            GetOutgoingDocumentFiskStatusResponse response = new GetOutgoingDocumentFiskStatusResponse();
            try
            {
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                var rawRequestContent = _messageHandler.BuildGetOutgoingDocumentFiskStatusRequest(request);
                response.ProviderRawRequest = rawRequestContent;

                StringContent bodyContent = new StringContent(rawRequestContent, Encoding.UTF8, "application/json");

                // The status endpoint is the same for both directions; the handler-built body is
                // what distinguishes them.
                var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/documents/getStatus"), bodyContent, headers.ToList())
                    .GetAwaiter().GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    string responseContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = responseContent;

                    var getDocumentStatusResponse = _messageHandler.ProcessGetDocumentFiskStatusResponse(responseContent);

                    if (getDocumentStatusResponse == null)
                    {
                        throw new FiscalizationException(new FiscalizationError("GetOutgoingDocumentFiskStatusFailed", "GetOutgoingDocumentFiskStatus response is null"));
                    }

                    // The handler's returned object replaces response. ProviderRawRequest and
                    // ProviderRawResponse set above survive only if the handler returns the same
                    // instance or copies them. The request is passed in so the handler can use it
                    // while filling.
                    response = _messageHandler.FillGetOutgoingDocumentStatusResponse(response, getDocumentStatusResponse, request);
                }
                else
                {
                    string errorContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = errorContent;
                    throw new FiscalizationException(new FiscalizationError(
                        "HttpRequestFailed",
                        $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                }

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
                var error = new FiscalizationError("GetOutgoingDocumentFiskStatusFailed", "GetOutgoingDocumentFiskStatus zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Incoming counterpart of GetOutgoingDocumentFiskStatus, posting to the same endpoint and
        /// parsing with the same method.
        /// </summary>
        public override GetIncomingDocumentFiskStatusResponse GetIncomingDocumentFiskStatus(GetIncomingDocumentFiskStatusRequest request)
        {
            GetIncomingDocumentFiskStatusResponse response = new GetIncomingDocumentFiskStatusResponse();
            try
            {
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                var rawRequestContent = _messageHandler.BuildGetIncomingDocumentFiskStatusRequest(request);
                response.ProviderRawRequest = rawRequestContent;

                StringContent bodyContent = new StringContent(rawRequestContent, Encoding.UTF8, "application/json");

                // Same status endpoint as the outgoing version; the body comes from the incoming
                // request builder.
                var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/documents/getStatus"), bodyContent, headers.ToList())
                    .GetAwaiter().GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    string responseContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = responseContent;

                    var getDocumentStatusResponse = _messageHandler.ProcessGetDocumentFiskStatusResponse(responseContent);

                    if (getDocumentStatusResponse == null)
                    {
                        throw new FiscalizationException(new FiscalizationError("GetIncomingDocumentFiskStatusFailed", "GetOutgoingDocumentFiskStatus response is null"));
                    }

                    // Same replacement rule as the outgoing version: the raw texts set above
                    // remain only if the handler keeps them.
                    response = _messageHandler.FillGetIncomingDocumentStatusResponse(response, getDocumentStatusResponse, request);
                }
                else
                {

                    string errorContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = errorContent;
                    throw new FiscalizationException(new FiscalizationError(
                        "HttpRequestFailed",
                        $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                }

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
                var error = new FiscalizationError("GetIncomingDocumentFiskStatusFailed", "GetIncomingDocumentFiskStatus zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }
            return response;
        }

        /// <summary>
        /// Downloads a PDF rendering of a document and returns its bytes with the PDF MIME type.
        /// </summary>
        public override GetDocumentVisualizationResponse GetDocumentVisualization(GetDocumentVisualizationRequest request)
        {
            var response = new GetDocumentVisualizationResponse();

            try
            {
                // Accept asks for PDF bytes. The optional software id header follows the same rule
                // as in SendOutgoingDocument.
                var headers = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("Authorization", _apiToken),
                    new KeyValuePair<string, string>("Accept", "application/pdf")
                };

                if (request.ProviderSettings != null && !string.IsNullOrWhiteSpace(request.ProviderSettings.SoftwareId))
                {
                    headers.Add(new KeyValuePair<string, string>("x-software-id", request.ProviderSettings.SoftwareId));
                }

                var rawRequestContent = _messageHandler.BuildGetPdfRequest(request);
                StringContent bodyContent = new StringContent(rawRequestContent, Encoding.UTF8, "application/json");

                var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/documents/getPdf"), bodyContent, headers)
                    .GetAwaiter().GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    var responseBytes = httpResponse.Content.ReadAsByteArrayAsync()
                        .GetAwaiter().GetResult();

                    // A 2xx reply with no bytes still counts as a failure, so a successful
                    // response never has an empty Visualization.
                    if (responseBytes == null || responseBytes.Length == 0)
                        throw new FiscalizationException(new FiscalizationError("GetDocumentVisualizationFailed", "API returned empty document"));

                    // Size in mebibytes for the summary text. Example: 1,572,864 bytes / 1,048,576
                    // = 1.50 MB. The PDF itself is not put into ProviderRawResponse.
                    var fileSizeInMegabytes = (double)responseBytes.Length / (1024 * 1024);
                    response.ProviderRawResponse = $"API returned PDF file, size: {fileSizeInMegabytes:0.00} MB ";

                    response.Visualization = responseBytes;
                    response.VisualizationMimeType = "application/pdf";

                }
                else
                {
                    string errorContent = httpResponse.Content.ReadAsStringAsync()
                        .GetAwaiter().GetResult();

                    response.ProviderRawResponse = errorContent;
                    // Here a non-2xx status is reported with the code
                    // GetDocumentVisualizationFailed rather than HttpRequestFailed.
                    throw new FiscalizationException(new FiscalizationError(
                        "GetDocumentVisualizationFailed",
                        $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {errorContent}"));
                }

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
                var error = new FiscalizationError("GetDocumentVisualizationFailed", "GetDocumentVisualizationFailed zahtjev nije prošao. Ex: " + ex.ToString());
                response.Errors.Add(error);
                return response;
            }
            return response;
        }
    }
}
