/*
 * Implements the ePoslovanje e-invoice provider by sending each operation to the ePoslovanje REST
 * API over HTTP. It turns every outcome into a response object instead of letting exceptions
 * escape. Each supported operation follows the same sequence: build an Authorization header from
 * the stored token, let EPoslovanjeMessageHandler build the JSON body or query, call the shared
 * FiscalizationHttpClient synchronously, then pass the response body back to the handler to parse.
 * The constructor fixes the base URL and token once, and every call reuses them.
 * GetDocumentElectronicId is built on QueryInbox rather than on its own endpoint. Six organization
 * and reporting operations are not supported and fail at once without any network call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Exceptions;
using Lorvodor.Ecr.FiscalizationHR20.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje;
using Lorvodor.Ecr.FiscalizationHR20.Net8.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje.Messaging;

namespace Lorvodor.Ecr.FiscalizationHR20.Net8.Providers.EPoslovanje;

/// <summary>
/// Klasa koja implementira pristup ePoslovanje Rest API-ju.
/// </summary>
internal class EPoslovanjeEInvoiceProvider : FiscalizationProviderBase
{
    /// <summary>
    /// Shared HTTP client supplied by the caller; every request in this class goes through its Get
    /// or Post, awaited synchronously.
    /// </summary>
    private readonly FiscalizationHttpClient _httpClient;
    /// <summary>
    /// Builds the provider-specific JSON requests and parses the JSON responses; several parse
    /// methods write their results straight into the response object they are given.
    /// </summary>
    private EPoslovanjeMessageHandler _messageHandler;

    /// <summary>
    /// Key looked up in ProviderCustomConfiguration; when it is present, its value replaces the
    /// demo or production base URL chosen from IsProduction.
    /// </summary>
    private const string CUSTOM_API_URL_SETTING_KEY = "EPoslovanje.CustomApiUrl";
    private const string DEMO_URL = "https://test.eposlovanje.hr";
    private const string PRODUCTION_URL = "https://eracun.eposlovanje.hr";


    /// <summary>
    /// Root URL that every endpoint path such as /api/v2/ping is appended to; it is set only in the
    /// constructor.
    /// </summary>
    private string _apiBaseUrl;
    /// <summary>
    /// Token sent as the raw value of the Authorization header on every request, with no scheme
    /// prefix added here.
    /// </summary>
    private string _apiToken;

    private string _softwareId;
        
    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="customHttpClient">custom http klijent za povezivanje na servis</param>
    public EPoslovanjeEInvoiceProvider(FiscalizationHttpClient customHttpClient, FiscalizationProviderSettings settings) :base(FiscalizationProviderType.EPoslovanje, settings)
    {
        // The base constructor runs before this body, so ProviderSettings is already set when the
        // handler is created.
        _messageHandler = new EPoslovanjeMessageHandler(ProviderSettings); 
        _httpClient = customHttpClient;
        // Default choice between the two built-in hosts; the custom setting below can still
        // replace it.
        _apiBaseUrl = settings.IsProduction ? PRODUCTION_URL: DEMO_URL;
            
        // The key is checked before indexing, so a configuration without it keeps the default; a
        // key that is present but empty overrides the default with an empty string and is rejected
        // by the check below.
        if (settings.ProviderCustomConfiguration != null && settings.ProviderCustomConfiguration.ContainsKey(CUSTOM_API_URL_SETTING_KEY))
        {
            _apiBaseUrl = settings.ProviderCustomConfiguration[CUSTOM_API_URL_SETTING_KEY];
        }
        // Configuration errors are thrown from the constructor rather than returned in a response,
        // so a provider with no URL or no token is never created.
        if (string.IsNullOrEmpty(_apiBaseUrl))
        {
            throw new FiscalizationException(new FiscalizationError("InvalidConfiguration", "ePoslovanje API URL nije konfiguriran."));
        }
        // Assumes settings.Authentication is set; only an empty or null token is turned into a
        // FiscalizationException.
        _apiToken = settings.Authentication.ApiToken;
        if (string.IsNullOrEmpty(_apiToken))
        {
            throw new FiscalizationException(new FiscalizationError("InvalidConfiguration", "ePoslovanje API token je prazan."));
        }
        _softwareId = settings.SoftwareId;
    }

    /// <inheritdoc cref="FiscalizationProviderBase.Echo(EchoRequest)"/>
    public override EchoResponse Echo(EchoRequest request)
    {
        // The request argument is not read; the ping call takes no input.
        EchoResponse response = new EchoResponse();
            
        // All failures are caught inside the method, so callers check response.Success and Errors
        // instead of catching exceptions.
        try
        {
            // The same single-header list is rebuilt in each method; only the two document
            // download methods add an Accept header.
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Authorization", _apiToken)
            };
            
            // For GET calls without a body, the raw request is recorded as a method-and-URL string
            // so it can be logged alongside the response.
            response.ProviderRawRequest = $"GET {_apiBaseUrl}/api/v2/ping";
            // GetAwaiter().GetResult() blocks until the call completes and rethrows the original
            // exception rather than an AggregateException, so the general catch below sees the
            // real exception type.
            var httpResponse = _httpClient.Get(new Uri(_apiBaseUrl + "/api/v2/ping"), headers).GetAwaiter().GetResult();
            // A 2xx status is the only condition for success; the ping body is stored but not
            // parsed.
            if (httpResponse.IsSuccessStatusCode)
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

            }
            else
            {
                // The error body is read and stored before throwing, so the returned failure
                // response still carries the provider's raw reply.
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                throw new FiscalizationException(new FiscalizationError("HttpRequestFailed",
                    $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {responseJson}"));
            }

            // Reached only when no exception was thrown above, so Success is true only for a 2xx
            // reply.
            response.Success = true;
        }
        catch (FiscalizationException fe)
        {
            // The provider's own error list replaces the response's Errors instead of being merged
            // with it.
            response.Success = false;
            response.Errors = fe.Errors;
            return response;
        }
        catch (Exception e)
        {
            // Any other exception, such as a network failure or a bad URI, is reported as one
            // EchoFailed error whose text includes the full exception with its stack trace.
            response.Success = false;
            var error = new FiscalizationError("EchoFailed", $"Echo zahtjev nije prošao. Ex: {e.ToString()}");
            response.Errors.Add(error);
            return response;
        }
            
        return response;
    }

    /// <inheritdoc cref="FiscalizationProviderBase.CheckAmsStatus(CheckAmsStatusRequest)"/>
    public override CheckAmsStatusResponse CheckAmsStatus(CheckAmsStatusRequest request)
    {
        CheckAmsStatusResponse response = new CheckAmsStatusResponse();

        try
        {
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Authorization", _apiToken)
            };

            // The raw request is stored before the POST, so it is present in the response even
            // when sending fails.
            string restRequest = _messageHandler.BuildCheckAmsStatusRequest(request);
            response.ProviderRawRequest = restRequest;
            // The JSON body is sent as UTF-8 with the application/json content type; the other
            // POST methods use the same encoding and type.
            var content = new StringContent(restRequest, Encoding.UTF8, "application/json");
                
            // The AMS check is a POST with a JSON body, while the document queries send their
            // criteria in the query string of a GET.
            var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/api/v2/ams/check"), content, headers).GetAwaiter().GetResult();
                
            if (httpResponse.IsSuccessStatusCode)
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;
                // The handler turns the JSON reply into the registration flag; if parsing throws,
                // the general catch reports CheckAmsStatusFailed.
                response.IsAmsRegistered = _messageHandler.ProcessCheckAmsStatusResponse(responseJson);
            }
            else
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                throw new FiscalizationException(new FiscalizationError("HttpRequestFailed",
                    $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {responseJson}"));
            }

            response.Success = true;
        }
        catch (FiscalizationException fe)
        {
            response.Success = false;
            response.Errors = fe.Errors;
            return response;
        }
        catch (Exception e)
        {
            response.Success = false;
            var error = new FiscalizationError("CheckAmsStatusFailed", $"CheckAmsStatus zahtjev nije prošao. Ex: {e.ToString()}");
            response.Errors.Add(error);
            return response;
        }
            
        return response;
    }

    /// <inheritdoc cref="FiscalizationProviderBase.QueryInbox(QueryInboxRequest)"/>
    public override QueryInboxResponse QueryInbox(QueryInboxRequest request)
    {
        // Inbox queries follow the same build, send and parse flow, with a document list added to
        // the result.
        QueryInboxResponse response = new QueryInboxResponse();

        try
        {
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Authorization", _apiToken)
            };

            // The handler's JSON form of the filter is what gets stored as the raw request, not
            // the final URL with its query string.
            string requestJson = _messageHandler.BuildQueryInboxRequest(request);
            response.ProviderRawRequest = requestJson;

            // The same JSON is then converted into query-string form so the filter can travel on a
            // GET request.
            string queryString = JsonToQueryStringConverter.Convert(requestJson);

            // The converted criteria are appended after '?' to the incoming-documents path;
            // nothing further is escaped here, so the converter's output is used exactly as
            // returned.
            var httpResponse = _httpClient.Get(
                new Uri($"{_apiBaseUrl}/api/v2/document/incoming?{queryString}"),
                headers
            ).GetAwaiter().GetResult();

            if (httpResponse.IsSuccessStatusCode)
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                // The parsed list can be null; GetDocumentElectronicId treats a null list from a
                // successful query as an error.
                var documents = _messageHandler.ProcessQueryInboxResponse(responseJson);
                response.Documents = documents;
            }
            else
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                throw new FiscalizationException(new FiscalizationError("HttpRequestFailed",
                    $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {responseJson}"));
            }

            response.Success = true;
        }
        catch (FiscalizationException fe)
        {
            response.Success = false;
            response.Errors = fe.Errors;
            return response;
        }
        catch (Exception e)
        {
            response.Success = false;
            var error = new FiscalizationError("QueryInboxFailed",
                $"QueryInbox zahtjev nije prošao. Ex: {e.ToString()}");
            response.Errors.Add(error);
            return response;
        }

        return response;
    }

    /// <inheritdoc cref="FiscalizationProviderBase.QueryOutbox(QueryOutboxRequest)"/>
    public override QueryOutboxResponse QueryOutbox(QueryOutboxRequest request)
    {
        QueryOutboxResponse response = new QueryOutboxResponse();

        try
        {
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Authorization", _apiToken)
            };

            // Mirrors QueryInbox: the outbox filter is serialized by the handler and the JSON is
            // kept as the raw request.
            string requestJson = _messageHandler.BuildQueryOutboxRequest(request);
            response.ProviderRawRequest = requestJson;

            // The JSON is converted to a query string in the same way as for the inbox.
            string queryString = JsonToQueryStringConverter.Convert(requestJson);

            var httpResponse = _httpClient.Get(
                new Uri($"{_apiBaseUrl}/api/v2/document/outgoing?{queryString}"),
                headers
            ).GetAwaiter().GetResult();

            if (httpResponse.IsSuccessStatusCode)
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                // The handler parses the outgoing-document list from the reply body.
                var documents = _messageHandler.ProcessQueryOutboxResponse(responseJson);
                response.Documents = documents;
            }
            else
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                throw new FiscalizationException(new FiscalizationError("HttpRequestFailed",
                    $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {responseJson}"));
            }

            response.Success = true;
        }
        catch (FiscalizationException fe)
        {
            response.Success = false;
            response.Errors = fe.Errors;
            return response;
        }
        catch (Exception e)
        {
            response.Success = false;
            var error = new FiscalizationError("QueryOutboxFailed",
                $"QueryOutbox zahtjev nije prošao. Ex: {e.ToString()}");
            response.Errors.Add(error);
            return response;
        }

        return response;
    }
        
    /// <inheritdoc cref="FiscalizationProviderBase.ChangeIncomingDocumentStatus(ChangeIncomingDocumentStatusRequest)"/>
    public override ChangeIncomingDocumentStatusResponse ChangeIncomingDocumentStatus(ChangeIncomingDocumentStatusRequest request)
    {
        ChangeIncomingDocumentStatusResponse response = new ChangeIncomingDocumentStatusResponse();

        try
        {
            // Only a change to Rejected is sent; any other target status fails with NotSupported
            // before a header is built or a request is made.
            if (request.UpdatedDocumentStatus != DocumentStatusEnum.Rejected)
            {
                var error = new FiscalizationError("NotSupported",
                    $"ePoslovanje nema podržanu promjenu statusa u: {request.UpdatedDocumentStatus.ToString()}");
                throw new FiscalizationException(error);
            }
            
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Authorization", _apiToken)
            };

            // The rejection body is built from the whole request, while the document identifier
            // also becomes the last segment of the URL below.
            string rejectRequest = _messageHandler.BuildRejectDocumentRequest(request);
            response.ProviderRawRequest = rejectRequest;
            var content = new StringContent(rejectRequest, Encoding.UTF8, "application/json");
            
            // The identifier is placed in the path exactly as given, so an empty identifier yields
            // a path ending in a slash.
            var httpResponse = _httpClient.Post(
                new Uri($"{_apiBaseUrl}/api/v2/ereporting/rejected/{request.DocumentIdentifier}"),
                content,
                headers
            ).GetAwaiter().GetResult();

            if (httpResponse.IsSuccessStatusCode)
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                // The reply body is stored but not parsed; a 2xx status alone counts as a
                // completed rejection.
                response.DocumentIdentifier = request.DocumentIdentifier;
            }
            else
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                throw new FiscalizationException(new FiscalizationError("HttpRequestFailed",
                    $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {responseJson}"));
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
        catch (Exception e)
        {
            response.Success = false;
            var error = new FiscalizationError("ChangeIncomingDocumentStatusFailed",
                $"ChangeIncomingDocumentStatus zahtjev nije prošao. Ex: {e.ToString()}");
            response.Errors.Add(error);
            return response;
        }

        return response;
    }

    /// <inheritdoc cref="FiscalizationProviderBase.GetDocumentElectronicId(GetDocumentElectronicIdRequest)"/>
    public override GetDocumentElectronicIdResponse GetDocumentElectronicId(GetDocumentElectronicIdRequest request)
    {
        GetDocumentElectronicIdResponse response = new GetDocumentElectronicIdResponse();

        try
        {
            // The issue date sets a search window instead of an exact match, because the inbox can
            // only be filtered by date range.
            var issueDate = request.DocumentIssueDate;
            
            // Only incoming documents can be looked up; any other direction reaches the
            // NotSupported error at the end.
            if (request.DocumentDirection == DocumentDirectionEnum.Incoming)
            {
                // The window runs from midnight one day before the issue day to midnight one day
                // after; for an issue time in the afternoon of day D, it spans the start of D-1 to
                // the start of D+1 and ignores the time of day.
                QueryInboxRequest queryInboxRequest = new QueryInboxRequest
                {
                    DateFrom = issueDate.Date.AddDays(-1),
                    DateTo = issueDate.Date.AddDays(1)
                };

                // Reuses the public QueryInbox, so its raw request and response, and its errors,
                // become this method's own.
                var queryInboxResponse = QueryInbox(queryInboxRequest);
                response.ProviderRawRequest = queryInboxResponse.ProviderRawRequest;
                response.ProviderRawResponse = queryInboxResponse.ProviderRawResponse;

                // On success the result is always a list, possibly empty; when nothing matches,
                // the method still succeeds with no IDs.
                if (queryInboxResponse.Success)
                {
                    List<InboxDocumentListItem> documents = queryInboxResponse.Documents;

                    response.ElectronicIds = new List<string>();

                    // A successful query that returns no list is turned into a failure carrying
                    // the query's error list.
                    if (documents != null)
                    {
                        // Documents are matched by comparing SupplierDocumentId with the caller's
                        // DocumentId as plain strings, so the comparison is case-sensitive and
                        // exact.
                        var documentsWithSupplierDocumentId =
                            documents.Where(d => d.SupplierDocumentId == request.DocumentId);

                        if (documentsWithSupplierDocumentId.Any())
                        {
                            // Every match is returned, sorted by DateInserted ascending, so when
                            // several documents share a supplier ID the earliest one inserted
                            // comes first.
                            response.ElectronicIds = documentsWithSupplierDocumentId
                                .OrderBy(d => d.DateInserted)
                                .Select(d => d.DocumentId).ToList();
                        }
                    }
                    else
                    {
                        // Throwing here sends control to the FiscalizationException catch, which
                        // copies these errors into the response.
                        throw new FiscalizationException(queryInboxResponse.Errors);
                    }
                }
                else
                {
                    // When the first query fails, one more inbox query with the same window is
                    // made, and its raw data replaces the first query's raw data.
                    QueryInboxRequest fallbackRequest = new QueryInboxRequest
                    {
                        DateFrom = issueDate.Date.AddDays(-1),
                        DateTo = issueDate.Date.AddDays(1)
                    };

                    var fallbackResponse = QueryInbox(fallbackRequest);
                    response.ProviderRawRequest = fallbackResponse.ProviderRawRequest;
                    response.ProviderRawResponse = fallbackResponse.ProviderRawResponse;

                    if (fallbackResponse.Success)
                    {
                        var fallbackDocuments = fallbackResponse.Documents;

                        response.ElectronicIds = new List<string>();

                        if (fallbackDocuments != null)
                        {
                            var documentsWithSupplierDocumentId =
                                fallbackDocuments.Where(d => d.SupplierDocumentId == request.DocumentId);

                            if (documentsWithSupplierDocumentId.Any())
                            {
                                response.ElectronicIds = documentsWithSupplierDocumentId
                                    .OrderBy(d => d.DateInserted)
                                    .Select(d => d.DocumentId).ToList();
                            }
                        }
                        else
                        {
                            throw new FiscalizationException(fallbackResponse.Errors);
                        }
                    }
                    else
                    {
                        throw new FiscalizationException(fallbackResponse.Errors);
                    }
                }
            }
            else
            {
                // Direction values other than Incoming end here as a failure response, never as an
                // exception to the caller.
                throw new FiscalizationException(new FiscalizationError("NotSupported",
                    $"ePoslovanje nema podržano dohvaćanje elektroničkog identifikatora za smjer: {request.DocumentDirection}"));
            }
            // Reached only on the Incoming path when a list was returned, whether or not it held
            // any matches.
            response.Success = true;
        }
        catch (FiscalizationException fe)
        {
            response.Success = false;
            response.Errors = fe.Errors;
            return response;
        }
        catch (Exception e)
        {
            response.Success = false;
            var error = new FiscalizationError("GetDocumentElectronicIdFailed", $"GetDocumentElectronicId zahtjev nije prošao. Ex: {e.ToString()}");
            response.Errors.Add(error);
            return response;
        }
        
        return response;
    }
    
    /// <inheritdoc cref="FiscalizationProviderBase.GetIncomingDocument(GetIncomingDocumentRequest)"/>
    public override GetIncomingDocumentResponse GetIncomingDocument(GetIncomingDocumentRequest request)
    {
        GetIncomingDocumentResponse response = new GetIncomingDocumentResponse();

        try
        {
            // The Accept header allows both JSON and XML, and the body is read as text and given
            // to the handler whichever type comes back.
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Authorization", _apiToken),
                new KeyValuePair<string, string>("Accept", "application/json, application/xml")
            };
            
            // The document identifier is added to the path unencoded; the same URL string is
            // recorded and requested.
            response.ProviderRawRequest = $"GET {_apiBaseUrl}/api/v2/document/get/{request.DocumentIdentifier}";
            var httpResponse = _httpClient.Get(new Uri($"{_apiBaseUrl}/api/v2/document/get/{request.DocumentIdentifier}"), headers).GetAwaiter().GetResult();
            
            if (httpResponse.IsSuccessStatusCode)
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                // Guards the handler call so that a missing body is reported as InvalidResponse
                // instead of failing inside the parser.
                if (responseJson == null)
                {
                    throw new FiscalizationException(new FiscalizationError("InvalidResponse", "Servis nije vratio XML"));
                }
                // The handler extracts the invoice XML from the reply; this XML is stored as the
                // original document and also parsed into the model.
                var invoiceXml = _messageHandler.ProcessGetDocumentResponse(responseJson);
                // Parsing the XML into ElectronicDocument happens inside the try block, so
                // malformed XML is reported as GetIncomingDocumentFailed.
                var document = new ElectronicDocument(invoiceXml,false);
                
                response.OriginalXmlDocument = invoiceXml;
                response.Document = document;
                response.DocumentIdentifier = request.DocumentIdentifier;
                // This endpoint does not set a status; the separate fiscal-status method is the
                // one that queries status.
                response.DocumentStatus = DocumentStatusEnum.Undefined;
            }
            else
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                throw new FiscalizationException(new FiscalizationError("HttpRequestFailed",
                    $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {responseJson}"));
            }

            response.Success = true;
        }
        catch (FiscalizationException fe)
        {
            response.Success = false;
            response.Errors = fe.Errors;
            return response;
        }
        catch (Exception e)
        {
            response.Success = false;
            var error = new FiscalizationError("GetIncomingDocumentFailed",
                $"GetIncomingDocument zahtjev nije prošao. Ex: {e.ToString()}");
            response.Errors.Add(error);
            return response;
        }

        return response;
    }

    /// <inheritdoc cref="FiscalizationProviderBase.GetIncomingDocumentFiskStatus(GetIncomingDocumentFiskStatusRequest)"/>
    public override GetIncomingDocumentFiskStatusResponse GetIncomingDocumentFiskStatus(GetIncomingDocumentFiskStatusRequest request)
    {
        GetIncomingDocumentFiskStatusResponse response = new GetIncomingDocumentFiskStatusResponse();

        try
        {
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Authorization", _apiToken)
            };
            
            // Uses the status endpoint with the identifier in the path; the raw request is the
            // method-and-URL string.
            response.ProviderRawRequest = $"GET {_apiBaseUrl}/api/v2/document/status/{request.DocumentIdentifier}";
            
            var httpResponse = _httpClient.Get(new Uri($"{_apiBaseUrl}/api/v2/document/status/{request.DocumentIdentifier}"), headers).GetAwaiter().GetResult();
            
            if (httpResponse.IsSuccessStatusCode)
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                // The handler fills the status fields of this response directly instead of
                // returning a value, so it has to be called before Success is set.
                _messageHandler.ProcessGetIncomingDocumentFiskStatusResponse(responseJson, response);
            }
            else
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                throw new FiscalizationException(new FiscalizationError("HttpRequestFailed",
                    $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {responseJson}"));
            }

            response.Success = true;
        }
        catch (FiscalizationException fe)
        {
            response.Success = false;
            response.Errors = fe.Errors;
            return response;
        }
        catch (Exception e)
        {
            response.Success = false;
            var error = new FiscalizationError("GetIncomingDocumentFiskStatusFailed",
                $"GetIncomingDocumentFiskStatus zahtjev nije prošao. Ex: {e.ToString()}");
            response.Errors.Add(error);
            return response;
        }

        return response;
    }
    
    /// <inheritdoc cref="FiscalizationProviderBase.GetOutgoingDocument(GetOutgoingDocumentRequest)"/>
    public override GetOutgoingDocumentResponse GetOutgoingDocument(GetOutgoingDocumentRequest request)
    {
        GetOutgoingDocumentResponse response = new GetOutgoingDocumentResponse();

        try
        {
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Authorization", _apiToken),
                new KeyValuePair<string, string>("Accept", "application/json, application/xml")
            };
            
            // Outgoing documents are fetched from the same document/get path as incoming ones;
            // only the response type and error code differ.
            response.ProviderRawRequest = $"GET {_apiBaseUrl}/api/v2/document/get/{request.DocumentIdentifier}";
            var httpResponse = _httpClient.Get(new Uri($"{_apiBaseUrl}/api/v2/document/get/{request.DocumentIdentifier}"), headers).GetAwaiter().GetResult();
            
            if (httpResponse.IsSuccessStatusCode)
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                if (responseJson == null)
                {
                    throw new FiscalizationException(new FiscalizationError("InvalidResponse", "Servis nije vratio XML"));
                }

                // Same extraction as for incoming documents: the handler's XML is kept as the
                // original and then parsed into an ElectronicDocument.
                var invoiceXml = _messageHandler.ProcessGetDocumentResponse(responseJson);
                var document = new ElectronicDocument(invoiceXml,false);
                
                response.OriginalXmlDocument = invoiceXml;
                response.Document = document;
                response.DocumentIdentifier = request.DocumentIdentifier;
                // The status is left Undefined here as well; GetOutgoingDocumentFiskStatus is the
                // one that reports it.
                response.DocumentStatus = DocumentStatusEnum.Undefined;
            }
            else
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                throw new FiscalizationException(new FiscalizationError("HttpRequestFailed",
                    $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {responseJson}"));
            }

            response.Success = true;
        }
        catch (FiscalizationException fe)
        {
            response.Success = false;
            response.Errors = fe.Errors;
            return response;
        }
        catch (Exception e)
        {
            response.Success = false;
            var error = new FiscalizationError("GetOutgoingDocumentFailed",
                $"GetOutgoingDocument zahtjev nije prošao. Ex: {e.ToString()}");
            response.Errors.Add(error);
            return response;
        }

        return response;
    }

    /// <inheritdoc cref="FiscalizationProviderBase.GetOutgoingDocumentFiskStatus(GetOutgoingDocumentFiskStatusRequest)"/>
    public override GetOutgoingDocumentFiskStatusResponse GetOutgoingDocumentFiskStatus(GetOutgoingDocumentFiskStatusRequest request)
    {
        GetOutgoingDocumentFiskStatusResponse response = new GetOutgoingDocumentFiskStatusResponse();

        try
        {
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Authorization", _apiToken)
            };
            
            response.ProviderRawRequest = $"GET {_apiBaseUrl}/api/v2/document/status/{request.DocumentIdentifier}";
            
            var httpResponse = _httpClient.Get(new Uri($"{_apiBaseUrl}/api/v2/document/status/{request.DocumentIdentifier}"), headers).GetAwaiter().GetResult();
            
            if (httpResponse.IsSuccessStatusCode)
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                // As for incoming documents, the handler writes the parsed status directly into
                // the response.
                _messageHandler.ProcessGetOutgoingDocumentFiskStatusResponse(responseJson, response);
            }
            else
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                throw new FiscalizationException(new FiscalizationError("HttpRequestFailed",
                    $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {responseJson}"));
            }

            response.Success = true;
        }
        catch (FiscalizationException fe)
        {
            response.Success = false;
            response.Errors = fe.Errors;
            return response;
        }
        catch (Exception e)
        {
            response.Success = false;
            var error = new FiscalizationError("GetOutgoingDocumentFiskStatusFailed",
                $"GetOutgoingDocumentFiskStatus zahtjev nije prošao. Ex: {e.ToString()}");
            response.Errors.Add(error);
            return response;
        }

        return response;
    }
    
    /// <inheritdoc cref="FiscalizationProviderBase.MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest)"/>
    public override MarkInvoiceAsPaidResponse MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest request)
    {
        MarkInvoiceAsPaidResponse response = new MarkInvoiceAsPaidResponse();

        try
        {
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Authorization", _apiToken)
            };

            // The paid-marking body is built by the handler, and the identifier also goes into the
            // ereporting/paid path.
            string markAsPaidRequest = _messageHandler.BuildMarkInvoiceAsPaidRequest(request);
            response.ProviderRawRequest = markAsPaidRequest;
            var content = new StringContent(markAsPaidRequest, Encoding.UTF8, "application/json");
            
            // A POST is used, as for rejections; the two calls differ only in the path segment and
            // the body builder.
            var httpResponse = _httpClient.Post(
                new Uri($"{_apiBaseUrl}/api/v2/ereporting/paid/{request.DocumentIdentifier}"),
                content,
                headers
            ).GetAwaiter().GetResult();

            if (httpResponse.IsSuccessStatusCode)
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                // The handler's result is not kept, so it affects the outcome only if it throws,
                // which the catches turn into a failure.
                _messageHandler.ProcessMarkAsPaidResponse(responseJson);
            }
            else
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                throw new FiscalizationException(new FiscalizationError("HttpRequestFailed",
                    $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {responseJson}"));
            }

            // The identifier is echoed back only after a 2xx reply and a completed parse.
            response.DocumentIdentifier = request.DocumentIdentifier;
            response.Success = true;
        }
        catch (FiscalizationException fe)
        {
            response.Success = false;
            response.Errors = fe.Errors;
            return response;
        }
        catch (Exception e)
        {
            response.Success = false;
            var error = new FiscalizationError("MarkAsPaidFailed",
                $"MarkInvoiceAsPaid zahtjev nije prošao. Ex: {e.ToString()}");
            response.Errors.Add(error);
            return response;
        }

        return response;
    }

    
    /// <inheritdoc cref="FiscalizationProviderBase.GetDocumentVisualization(GetDocumentVisualizationRequest)"/>
    public override GetDocumentVisualizationResponse GetDocumentVisualization(GetDocumentVisualizationRequest request)
    {
        GetDocumentVisualizationResponse response = new GetDocumentVisualizationResponse();

        try
        {
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Authorization", _apiToken)
            };
            
            // The visualization is fetched with a GET on the identifier's path, and the handler
            // turns the reply into the response content.
            response.ProviderRawRequest = $"GET {_apiBaseUrl}/api/v2/document/visualization/{request.DocumentIdentifier}";
            
            var httpResponse = _httpClient.Get(new Uri($"{_apiBaseUrl}/api/v2/document/visualization/{request.DocumentIdentifier}"), headers).GetAwaiter().GetResult();
            
            if (httpResponse.IsSuccessStatusCode)
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                // The handler stores its parsed result in the given response object, as the status
                // methods do.
                _messageHandler.ProcessGetDocumentVisualizationResponse(responseJson, response);
            }
            else
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                throw new FiscalizationException(new FiscalizationError("HttpRequestFailed",
                    $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {responseJson}"));
            }

            response.Success = true;
        }
        catch (FiscalizationException fe)
        {
            response.Success = false;
            response.Errors = fe.Errors;
            return response;
        }
        catch (Exception e)
        {
            response.Success = false;
            var error = new FiscalizationError("CheckAmsStatusFailed",
                $"CheckAmsStatus zahtjev nije prošao. Ex: {e.ToString()}");
            response.Errors.Add(error);
            return response;
        }

        return response;
    }

    /// <inheritdoc cref="FiscalizationProviderBase.SendOutgoingDocument(SendOutgoingDocumentRequest)"/>
    public override SendOutgoingDocumentResponse SendOutgoingDocument(SendOutgoingDocumentRequest request)
    {
        SendOutgoingDocumentResponse response = new SendOutgoingDocumentResponse();

        try
        {
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Authorization", _apiToken)
            };

            // The outgoing document is serialized by the handler into one JSON body for the send
            // endpoint.
            string sendRequest = _messageHandler.BuildSendOutgoingDocumentRequest(request);
            response.ProviderRawRequest = sendRequest;
            var content = new StringContent(sendRequest, Encoding.UTF8, "application/json");
                
            // Sending is a single POST; a 2xx reply still counts as success only if it carries a
            // document ID.
            var httpResponse = _httpClient.Post(new Uri($"{_apiBaseUrl}/api/v2/document/send"), content, headers).GetAwaiter().GetResult();
                
            if (httpResponse.IsSuccessStatusCode)
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                // The parsed reply gives the provider's electronic document ID, which later calls
                // such as status, download and mark-as-paid take as DocumentIdentifier.
                PondiSendDocumentResponse sendDocumentResponse = _messageHandler.ProcessSendOutgoingDocumentResponse(responseJson);
                // A null result or a blank or whitespace-only ID is treated as a failed send, even
                // though the HTTP status was 2xx.
                if (sendDocumentResponse == null || string.IsNullOrWhiteSpace(sendDocumentResponse.Id))
                {
                    throw new FiscalizationException(new FiscalizationError("InvalidResponse", "Servis nije vratio Electronic Document ID"));
                }
                
                // The provider's ID is returned instead of the caller's own document number.
                response.DocumentIdentifier = sendDocumentResponse.Id;
            }
            else
            {
                var responseJson = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = responseJson;

                throw new FiscalizationException(new FiscalizationError("HttpRequestFailed",
                    $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {responseJson}"));
            }

            response.Success = true;
        }
        catch (FiscalizationException fe)
        {
            response.Success = false;
            response.Errors = fe.Errors;
            return response;
        }
        catch (Exception e)
        {
            response.Success = false;
            var error = new FiscalizationError("QueryOutboxFailed",
                $"QueryOutbox zahtjev nije prošao. Ex: {e.ToString()}");
            response.Errors.Add(error);
            return response;
        }

        return response;
    }
    
    /// <inheritdoc cref="FiscalizationProviderBase.CreateOrganizationUser(CreateOrganizationUserRequest)"/>
    public override CreateOrganizationUserResponse CreateOrganizationUser(CreateOrganizationUserRequest request)
    {
        // Unsupported operations return a failed response with one OperationNotSupported error,
        // without any exception or HTTP call.
        CreateOrganizationUserResponse response = new CreateOrganizationUserResponse();
        var error = new FiscalizationError("OperationNotSupported","SDK/provider ne podržava ovu operaciju");
        response.Errors.Add(error);
        response.Success = false;
        return response;
            
    }

    /// <inheritdoc cref="FiscalizationProviderBase.FindOrganizationByVatNumber(FindOrganizationByVatNumberRequest)"/>
    public override FindOrganizationByVatNumberResponse FindOrganizationByVatNumber(FindOrganizationByVatNumberRequest request)
    {
        // Looking up an organization by VAT number is not available through this provider and
        // always fails in the same way.
        FindOrganizationByVatNumberResponse response = new FindOrganizationByVatNumberResponse();
        var error = new FiscalizationError("OperationNotSupported","SDK/provider ne podržava ovu operaciju");
        response.Errors.Add(error);
        response.Success = false;
        return response;
    }

    /// <inheritdoc cref="FiscalizationProviderBase.GenerateOrganizationApiKey(GenerateOrganizationApiKeyRequest)"/>
    public override GenerateOrganizationApiKeyResponse GenerateOrganizationApiKey(GenerateOrganizationApiKeyRequest request)
    {
        // API key generation always returns the same OperationNotSupported failure.
        GenerateOrganizationApiKeyResponse response = new GenerateOrganizationApiKeyResponse();
        var error = new FiscalizationError("OperationNotSupported","SDK/provider ne podržava ovu operaciju");
        response.Errors.Add(error);
        response.Success = false;
        return response;
    }

    /// <inheritdoc cref="FiscalizationProviderBase.GetApiUsageInfo(GetApiUsageInfoRequest)"/>
    public override GetApiUsageInfoResponse GetApiUsageInfo(GetApiUsageInfoRequest request)
    {
        // Usage information always returns the same not-supported failure without contacting the
        // service.
        GetApiUsageInfoResponse response = new GetApiUsageInfoResponse();
        var error = new FiscalizationError("OperationNotSupported","SDK/provider ne podržava ovu operaciju");
        response.Errors.Add(error);
        response.Success = false;
        return response;
    }

    /// <inheritdoc cref="FiscalizationProviderBase.NotifyImport(NotifyImportRequest)"/>
    public override NotifyImportResponse NotifyImport(NotifyImportRequest request)
    {
        // Import notification always returns a failure and makes no network call.
        NotifyImportResponse response = new NotifyImportResponse();
        var error = new FiscalizationError("OperationNotSupported","SDK/provider ne podržava ovu operaciju");
        response.Errors.Add(error);
        response.Success = false;
        return response;
    }
        
    /// <inheritdoc cref="FiscalizationProviderBase.RegisterOrganization(RegisterOrganizationRequest)"/>
    public override RegisterOrganizationResponse RegisterOrganization(RegisterOrganizationRequest request)
    {
        // Organization registration always fails in the same way, so a caller can tell it apart
        // from a failed HTTP call only by the error code.
        RegisterOrganizationResponse response = new RegisterOrganizationResponse();
        var error = new FiscalizationError("OperationNotSupported","SDK/provider ne podržava ovu operaciju");
        response.Errors.Add(error);
        response.Success = false;
        return response;
    }

    /// <inheritdoc cref="FiscalizationProviderBase.ReportUndeliveredDocument(ReportUndeliveredDocumentRequest)"/>
    public override ReportUndeliveredDocumentResponse ReportUndeliveredDocument(ReportUndeliveredDocumentRequest request)
    {
        // Reporting an undelivered document always returns the not-supported error as well.
        ReportUndeliveredDocumentResponse response = new ReportUndeliveredDocumentResponse();
        var error = new FiscalizationError("OperationNotSupported","SDK/provider ne podržava ovu operaciju");
        response.Errors.Add(error);
        response.Success = false;
        return response;
    }
}
