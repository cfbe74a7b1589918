/*
 * Maps each fiscalization operation of the base provider onto one blocking JSON POST to an
 * e-invoicing HTTP API, and turns every outcome of an operation into a response object instead of
 * a thrown exception. Supported operations share one path: the message handler serialises the
 * request, the custom HTTP client posts it to a path under the base URL fixed in the constructor,
 * and on a success status the handler parses the body into the response. A non-success status, or
 * a failed check of the parsed body, throws a FiscalizationException, which the method's own catch
 * turns into Errors with Success false. The raw request and response text are copied onto the
 * response as soon as they exist, so they are kept even when the call fails. Echo runs a
 * QueryOutbox call, and the organisation, API-usage, undelivered-report and visualization
 * operations return an OperationNotSupported error without contacting the API.
 */
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Exceptions;
using Lorvodor.Ecr.FiscalizationHR20.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Lorvodor.Ecr.FiscalizationHR20.Net8.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun;
using Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging;
using Newtonsoft.Json;
namespace Lorvodor.Ecr.FiscalizationHR20.Net8.Providers.MojERacun
{
    /// <summary>
    /// Provider za Moj-eRačun API
    /// </summary>
    internal class MerEInvoiceProvider : FiscalizationProviderBase
    {
        /// <summary>
        /// Injected client through which every API call is posted; each Post task is awaited
        /// synchronously, so each public method blocks its caller until the HTTP round trip ends.
        /// </summary>
        private readonly FiscalizationHttpClient _customHttpClient;
        /// <summary>
        /// Builds the JSON bodies and parses the replies for every endpoint; created once in the
        /// constructor and reused by all operations.
        /// </summary>
        private readonly MojERacunMessageHandler _messageHandler;
        
        /// <summary>
        /// Prefix joined with each endpoint path by plain string interpolation; it is fixed at
        /// construction, so changing environment or override needs a new provider instance.
        /// </summary>
        private readonly string _apiBaseUrl;
        /// <summary>
        /// Base address used when the settings are not marked as production.
        /// </summary>
        private const string DEMO_URL = "https://demo.moj-eracun.hr";
        /// <summary>
        /// Base address used when IsProduction is true and no custom URL is configured.
        /// </summary>
        private const string PRODUCTION_URL = "https://www.moj-eracun.hr";
        /// <summary>
        /// Key looked up in ProviderCustomConfiguration; when present, its value replaces the base
        /// URL whatever IsProduction says.
        /// </summary>
        private const string CUSTOM_API_URL_SETTING_KEY = "MerEInvoice.CustomApiUrl";

        /// <summary>
        /// Kreira novu instancu MerEInvoiceProvider
        /// </summary>
        /// <param name="customHttpClient">Custom HTTP klijent s podrškom za TLS certifikate</param>
        /// <param name="settings">Postavke providera</param>
        public MerEInvoiceProvider(FiscalizationHttpClient customHttpClient, FiscalizationProviderSettings settings) : base(FiscalizationProviderType.MojERacun, settings)
        {
            // Rejects a null client at construction, so the operations below never have to check
            // it before posting.
            _customHttpClient = customHttpClient ?? throw new ArgumentNullException(nameof(customHttpClient));
            // The handler gets the base class's ProviderSettings, not the settings argument, so it
            // sees whatever the base constructor stored.
            _messageHandler = new MojERacunMessageHandler(ProviderSettings);

            // Environment default first, so the custom override below only needs to overwrite it.
            _apiBaseUrl = settings.IsProduction ? PRODUCTION_URL : DEMO_URL;

            // The null check lets the custom configuration be absent; the override value is used
            // verbatim, and because every endpoint path starts with a slash, a value ending in one
            // produces a double slash before the path.
            if (settings.ProviderCustomConfiguration != null && settings.ProviderCustomConfiguration.ContainsKey(CUSTOM_API_URL_SETTING_KEY))
            {
                _apiBaseUrl = settings.ProviderCustomConfiguration[CUSTOM_API_URL_SETTING_KEY];
            }
        }

        /// <summary>
        /// Parameterless constructor that leaves the client, handler and base URL at their default
        /// null values, because none of the three readonly fields is assigned here.
        /// </summary>
        private MerEInvoiceProvider() : base()
        {
        }

        /// <summary>
        /// Provjera funkcionalnosti
        /// </summary>
        public override EchoResponse Echo(EchoRequest request)
        {
            // Collects the raw texts of the outbox query and the final outcome of the echo check.
            var response = new EchoResponse();

            try
            {
				// Queries only the last minute of the outbox, so the check needs just a reachable,
				// accepting API; an empty document list still counts as success, because only
				// Success is tested.
				var queryOutboxRequest = new QueryOutboxRequest()
				{
					DateFrom = DateTime.Now.AddMinutes(-1),
					DateTo = DateTime.Now,
				};

				// QueryOutbox reports failure through Success and Errors rather than by throwing,
				// so its result has to be inspected below.
				var queryOutboxResponse = QueryOutbox(queryOutboxRequest);

				// Raw texts are copied before the success check so a failed echo still carries the
				// exchange for diagnosis.
				response.ProviderRawRequest = queryOutboxResponse.ProviderRawRequest;
				response.ProviderRawResponse = queryOutboxResponse.ProviderRawResponse;

				if (!queryOutboxResponse.Success)
                {
					// Rethrowing the outbox errors lets the catch below copy them into the echo
					// response unchanged.
					throw new FiscalizationException(queryOutboxResponse.Errors);
				}

                response.Success = true;
            }
            catch (FiscalizationException ex)
            {
                // A FiscalizationException already holds errors in the response format, so its
                // list replaces Errors.
                response.Success = false;
                response.Errors = ex.Errors;

                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                // Any other failure becomes one EchoFailed error whose text is the full exception
                // string, stack trace included.
                var fiscalError = new FiscalizationError("EchoFailed", $"Echo request failed. Ex: {ex.ToString()}");
                response.Errors.Add(fiscalError);

                return response;
            }

            // Reached only when no exception occurred, with Success already set to true.
            return response;
        }

        /// <summary>
        /// Send outgoing document
        /// </summary>
        public override SendOutgoingDocumentResponse SendOutgoingDocument(SendOutgoingDocumentRequest request)
        {
			// Starts unsuccessful; Success becomes true only after the reply has been parsed into
			// an identifier.
			var response = new SendOutgoingDocumentResponse();

            try
            {
                // The raw request is stored before posting, so it survives a network failure
                // during the send.
                string providerRequest = _messageHandler.BuildSendOutgoingDocumentRequest(request);
                response.ProviderRawRequest = providerRequest;

                // Every endpoint in this provider receives its body as UTF-8 text with the JSON
                // media type.
                var content = new StringContent(providerRequest, System.Text.Encoding.UTF8, "application/json");
				
                // Blocking wait on the async Post; an exception from the transport lands in the
                // generic catch as SendOutgoingDocumentFailed.
                var httpResponse = _customHttpClient
                    .Post($"{_apiBaseUrl}/apis/v2/send", content)
                    .GetAwaiter()
                    .GetResult();

                // Status code alone decides between parsing the body and reporting an HTTP
                // failure.
                if (httpResponse.IsSuccessStatusCode)
                {
                    // The body is read once and used both as raw text and as input to the parser.
                    string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = providerResponse;

					// A parse exception lands in the generic catch, while ProviderRawResponse
					// already holds the text that could not be parsed.
					MerSendDocumentResponse messageHandlerResponse = _messageHandler.ProcessSendOutgoingDocumentResponse(providerResponse);

                    // The numeric electronic id is converted to text because DocumentIdentifier is
                    // a string.
                    response.DocumentIdentifier = messageHandlerResponse.ElectronicId.ToString();
				}
                else
                {
                    // The error body is still read so the service's own message appears in both
                    // the raw response and the error text.
                    string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = providerResponse;

                    // The status appears by enum name, so a 401 reply reads "status code
                    // Unauthorized", followed by the full response body.
                    throw new FiscalizationException(new[]
                    {
                        new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {providerResponse}")
                    });
				}

                // Set only after a success status and a successful parse, since both failure paths
                // throw before this line.
                response.Success = true;
            }
            catch (FiscalizationException ex)
            {
                // FiscalizationException errors are taken as they are; only unexpected exceptions
                // are wrapped below.
                response.Success = false;
                response.Errors = ex.Errors;

                return response;
            }
            catch (Exception ex)
            {
                response.Success = false;
                // Wraps unexpected exceptions, such as transport or parsing failures, into one
                // SendOutgoingDocumentFailed error with the full exception text.
                var fiscalError = new FiscalizationError("SendOutgoingDocumentFailed", $"SendOutgoingDocument zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(fiscalError);

                return response;
            }

            return response;
        }

        /// <summary>
        /// Query inbox
        /// </summary>
        public override QueryInboxResponse QueryInbox(QueryInboxRequest request)
        {
			// Holds the list of inbox items on success, or the errors on failure.
			var response = new QueryInboxResponse();

            try
            {
                // The handler translates the request's filters into the inbox status query body.
                string providerRequest = _messageHandler.BuildQueryDocumentProcessStatusInbox(request);
                response.ProviderRawRequest = providerRequest;

                var content = new StringContent(providerRequest, System.Text.Encoding.UTF8, "application/json");

                // Inbox listing uses the process-status inbox endpoint, the same one
                // GetDocumentElectronicId uses for incoming documents.
                var httpResponse = _customHttpClient
                    .Post($"{_apiBaseUrl}/apis/v2/queryDocumentProcessStatusInbox", content)
                    .GetAwaiter()
                    .GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = providerResponse;

                    // The parsed list is assigned as returned, so whatever the parser yields for
                    // an empty reply reaches the caller.
                    List<InboxDocumentListItem> messageHandlerResponse = _messageHandler.ProcessQueryDocumentProcessStatusInbox(providerResponse);

                    response.Documents = messageHandlerResponse;
                }
                else
                {
                    // A failed listing still records the service's error body before throwing.
                    string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = providerResponse;

                    throw new FiscalizationException(new[]
                    {
                        new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {providerResponse}")
                    });
				}

                // Success only after the list was parsed and assigned.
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
                // Unexpected exceptions become a single QueryInboxFailed error with the full
                // exception text.
                var fiscalError = new FiscalizationError("QueryInboxFailed", $"QueryInbox zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(fiscalError);

                return response;
            }

            return response;
        }

        /// <summary>
        /// Get incoming document
        /// </summary>
        public override GetIncomingDocumentResponse GetIncomingDocument(GetIncomingDocumentRequest request)
        {
            // Receives the document body and echoes the requested identifier.
            var response = new GetIncomingDocumentResponse();

            try
            {
                // Uses the same request builder as GetOutgoingDocument; both directions post to
                // the same receive endpoint.
                string providerRequest = _messageHandler.BuildElectronicDocumentRequest(request);
                response.ProviderRawRequest = providerRequest;

                var content = new StringContent(providerRequest, System.Text.Encoding.UTF8, "application/json");

                // Only the flag passed to ElectronicDocument below differs from the outgoing
                // variant: true here, false there.
                var httpResponse = _customHttpClient
                    .Post($"{_apiBaseUrl}/apis/v2/receive", content)
                    .GetAwaiter()
                    .GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = providerResponse;

                    // The body is treated as the document itself and handed unparsed to
                    // ElectronicDocument, which may throw into the generic catch.
                    var electronicDocument = new ElectronicDocument(providerResponse, true);

                    response.Document = electronicDocument;
                    // The same text is kept as OriginalXmlDocument, so the receive reply is
                    // handled as the document's XML, not as a JSON envelope.
                    response.OriginalXmlDocument = providerResponse;
                }
                else
                {
                    // Non-success replies keep their body for the raw response and the error text.
                    string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = providerResponse;

                    throw new FiscalizationException(new[]
                    {
                        new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {providerResponse}")
                    });
                }
                
				// The identifier comes from the request because nothing in the reply is read for
				// it.
				response.DocumentIdentifier = request.DocumentIdentifier;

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
                // Unexpected failures, including a document that cannot be built from the body,
                // become one GetIncomingDocumentFailed error.
                var fiscalError = new FiscalizationError("GetIncomingDocumentFailed", $"GetIncomingDocument zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(fiscalError);

                return response;
            }

            return response;
        }

        /// <summary>
        /// Query outbox
        /// </summary>
        public override QueryOutboxResponse QueryOutbox(QueryOutboxRequest request)
        {
			// Echo also calls this method, so its result shape, with raw texts and Success, is
			// what Echo copies.
			var response = new QueryOutboxResponse();

            try
            {
                // The handler builds the outbox status query from the request's date range and
                // filters.
                string providerRequest = _messageHandler.BuildQueryDocumentProcessStatusOutbox(request);
                response.ProviderRawRequest = providerRequest;

                var content = new StringContent(providerRequest, System.Text.Encoding.UTF8, "application/json");

                var httpResponse = _customHttpClient
                    .Post($"{_apiBaseUrl}/apis/v2/queryDocumentProcessStatusOutbox", content)
                    .GetAwaiter()
                    .GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = providerResponse;

                    // Parsed outbox items are assigned directly to Documents.
                    List<OutboxDocumentListItem> messageHandlerResponse = _messageHandler.ProcessQueryDocumentProcessStatusOutbox(providerResponse);

                    response.Documents = messageHandlerResponse;
                }
                else
                {
                    // The error body is read before throwing so Echo and direct callers both see
                    // the service's message.
                    string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = providerResponse;

                    throw new FiscalizationException(new[]
                    {
                        new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {providerResponse}")
                    });
                }

                // Success after a parsed reply; an empty list is still a success.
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
                // Unexpected exceptions become a single QueryOutboxFailed error with the full
                // exception text.
                var fiscalError = new FiscalizationError("QueryOutboxFailed", $"QueryOutbox zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(fiscalError);

                return response;
            }

            return response;
        }

        /// <summary>
        /// Get outgoing document
        /// </summary>
        public override GetOutgoingDocumentResponse GetOutgoingDocument(GetOutgoingDocumentRequest request)
        {
			// Mirrors GetIncomingDocument, differing only in the ElectronicDocument flag and the
			// error code.
			var response = new GetOutgoingDocumentResponse();

            try
            {
                // Same builder and same receive endpoint as the incoming variant.
                string providerRequest = _messageHandler.BuildElectronicDocumentRequest(request);
                response.ProviderRawRequest = providerRequest;

                var content = new StringContent(providerRequest, System.Text.Encoding.UTF8, "application/json");

                var httpResponse = _customHttpClient
                    .Post($"{_apiBaseUrl}/apis/v2/receive", content)
                    .GetAwaiter()
                    .GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = providerResponse;

                    // False here marks the document as outgoing, while the incoming path passes
                    // true.
                    var electronicDocument = new ElectronicDocument(providerResponse, false);

                    response.Document = electronicDocument;
                    // The raw body is kept as the original XML alongside the built document.
                    response.OriginalXmlDocument = providerResponse;
                }
                else
                {
                    string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = providerResponse;

                    throw new FiscalizationException(new[]
                    {
                        new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {providerResponse}")
                    });
                }
                
				// The identifier is echoed from the request, as in the incoming variant.
				response.DocumentIdentifier = request.DocumentIdentifier;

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
                // Unexpected failures are reported as GetOutgoingDocumentFailed with the full
                // exception text.
                var fiscalError = new FiscalizationError("GetOutgoingDocumentFailed", $"GetOutgoingDocument zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(fiscalError);

                return response;
            }

            return response;
        }


        /// <summary>
        /// Change incoming document status
        /// </summary>
        public override ChangeIncomingDocumentStatusResponse ChangeIncomingDocumentStatus(ChangeIncomingDocumentStatusRequest request)
        {
			// One method, two endpoints: rejection and every other status change use different
			// request builders and reply checks.
			var response = new ChangeIncomingDocumentStatusResponse();

            try
            {
                // Only Rejected goes to the rejection endpoint; any other value of
                // UpdatedDocumentStatus goes to the process-status update endpoint below.
                if (request.UpdatedDocumentStatus == DocumentStatusEnum.Rejected)
                {
                    // The rejection body comes from its own builder, separate from the one used
                    // for general status updates.
                    string providerRequest = _messageHandler.BuildRejectDocumentRequest(request);
                    response.ProviderRawRequest = providerRequest;

                    var content = new StringContent(providerRequest, System.Text.Encoding.UTF8, "application/json");

                    // Rejection uses the fiscalization API path, not the versioned apis path used
                    // by the other branch.
                    var httpResponse = _customHttpClient
                        .Post($"{_apiBaseUrl}/api/fiscalization/reject", content)
                        .GetAwaiter()
                        .GetResult();

                    if (httpResponse.IsSuccessStatusCode)
                    {
                        string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        response.ProviderRawResponse = providerResponse;

                        // A success status is not enough here; the parsed reply is checked for
                        // error fields next.
                        MerRejectDocumentResponse messageHandlerResponse = _messageHandler.ProcessRejectDocumentResponse(providerResponse);

                        // Either a TraceId or a Message in the reply marks the rejection as
                        // failed; for example Message "x" with an empty TraceId yields an error
                        // ending "x (TraceId: )".
                        if (!string.IsNullOrEmpty(messageHandlerResponse.TraceId) ||
                            !string.IsNullOrEmpty(messageHandlerResponse.Message))
                        {
                            throw new FiscalizationException(new FiscalizationError("ChangeIncomingDocumentStatusFailed", $"Dogodila se pogreška kod odbijanja e-računa. Greška: {messageHandlerResponse.Message} (TraceId: {messageHandlerResponse.TraceId})"));
                        }
					}
					else
					{
						// An HTTP failure on the rejection path is reported like every other HTTP
						// failure, with status name and body.
						string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
						response.ProviderRawResponse = providerResponse;

						throw new FiscalizationException(new[]
					    {
						    new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {providerResponse}")
					    });
                    }
                }
                else
                {
                    // All other statuses are serialised by the general status-change builder.
                    string providerRequest = _messageHandler.BuildChangeIncomingDocumentStatusRequest(request);
                    response.ProviderRawRequest = providerRequest;

                    var content = new StringContent(providerRequest, System.Text.Encoding.UTF8, "application/json");

                    // Status changes other than rejection go to the versioned process-status
                    // update endpoint.
                    var httpResponse = _customHttpClient
                        .Post($"{_apiBaseUrl}/apis/v2/UpdateDokumentProcessStatus", content)
                        .GetAwaiter()
                        .GetResult();

                    if (httpResponse.IsSuccessStatusCode)
                    {
                        string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        response.ProviderRawResponse = providerResponse;

                        // The return value, if any, is not used; only an exception thrown while
                        // processing the reply changes the outcome.
                        _messageHandler.ProcessChangeIncomingDocumentStatus(providerResponse);
                    }
                    else
                    {
                        // HTTP failure on the update path, reported with status name and body.
                        string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        response.ProviderRawResponse = providerResponse;

                        throw new FiscalizationException(new[]
                        {
                            new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {providerResponse}")
                        });
                    }
                }
               
				// Runs after either branch, so both rejection and other status changes echo the
				// request's identifier.
				response.DocumentIdentifier = request.DocumentIdentifier;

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
                // Unexpected exceptions from either branch share the
                // ChangeIncomingDocumentStatusFailed code.
                var fiscalError = new FiscalizationError("ChangeIncomingDocumentStatusFailed", $"ChangeIncomingDocumentStatus zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(fiscalError);

                return response;
            }

            return response;
        }

		/// <summary>
		/// Oznaci račun kao plaćen
		/// </summary>
		public override MarkInvoiceAsPaidResponse MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest request)
        {
			// Sends the paid marker and validates the reply the same way a rejection reply is
			// validated.
			var response = new MarkInvoiceAsPaidResponse();

            try
            {
                // The handler builds the mark-as-paid body from the request.
                string providerRequest = _messageHandler.BuildMarkAsPaidRequest(request);
                response.ProviderRawRequest = providerRequest;

                var content = new StringContent(providerRequest, System.Text.Encoding.UTF8, "application/json");

                // Posted to the fiscalization API path, like rejection and the fiscal status
                // queries.
                var httpResponse = _customHttpClient
                    .Post($"{_apiBaseUrl}/api/fiscalization/markPaid", content)
                    .GetAwaiter()
                    .GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = providerResponse;

                    // The parsed reply carries TraceId and Message fields that signal an error
                    // even under a success status.
                    MerMarkAsPaidResponse messageHandlerResponse = _messageHandler.ProcessMarkAsPaidResponse(providerResponse);

                    // A non-empty TraceId or Message is treated as failure, and both appear in the
                    // error text.
                    if (!string.IsNullOrEmpty(messageHandlerResponse.TraceId) ||
                        !string.IsNullOrEmpty(messageHandlerResponse.Message))
                    {
                        throw new FiscalizationException(new FiscalizationError("MarkInvoiceAsPaidFailed", $"Dogodila se pogreška kod eIzvještavanja. Greška: {messageHandlerResponse.Message} (TraceId: {messageHandlerResponse.TraceId})"));
                    }

                    // Set only inside the success branch, after the reply passed the error-field
                    // check.
                    response.DocumentIdentifier = request.DocumentIdentifier;
                }
                else
                {
                    // An HTTP failure records the body, then throws with status name and body.
                    string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = providerResponse;

                    throw new FiscalizationException(new[]
                    {
                        new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {providerResponse}")
                    });
                }


                // Success is reached only through the success branch above, since the other branch
                // throws.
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
                // Unexpected failures become a single MarkInvoiceAsPaidFailed error with the full
                // exception text.
                var fiscalError = new FiscalizationError("MarkInvoiceAsPaidFailed", $"MarkInvoiceAsPaid zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(fiscalError);

                return response;
            }

            return response;
        }

		/// <summary>
		/// Registracija organizacije na MER providera
		/// </summary>
		public override RegisterOrganizationResponse RegisterOrganization(RegisterOrganizationRequest request)
        {
			// No request is built or sent, so the raw request and response keep their initial
			// values.
			var response = new RegisterOrganizationResponse();

			// The fixed OperationNotSupported code lets callers tell an unsupported operation
			// apart from a failed call.
			var error = new FiscalizationError("OperationNotSupported", $"Provider ne podržava ovu operaciju");
			response.Errors.Add(error);

			response.Success = false;

			return response;
		}

		/// <summary>
		/// Dohvat informacija o API usage organizacije
		/// </summary>
		public override GetApiUsageInfoResponse GetApiUsageInfo(GetApiUsageInfoRequest request)
        {
			// Returns the same OperationNotSupported result without contacting the API.
			var response = new GetApiUsageInfoResponse();

			// Same code and text as every other unsupported operation in this provider.
			var error = new FiscalizationError("OperationNotSupported", $"Provider ne podržava ovu operaciju");
			response.Errors.Add(error);

			response.Success = false;

			return response;
		}

		/// <summary>
		/// Vraća organizaciju s obzirom na VAT broj
		/// </summary>
        public override FindOrganizationByVatNumberResponse FindOrganizationByVatNumber(FindOrganizationByVatNumberRequest request)
        {
			// Lookup by VAT number is not offered; the response carries only the unsupported
			// error.
			var response = new FindOrganizationByVatNumberResponse();

			// Fixed error; the request argument is never read.
			var error = new FiscalizationError("OperationNotSupported", $"Provider ne podržava ovu operaciju");
			response.Errors.Add(error);

			response.Success = false;

			return response;
		}

		/// <summary>
		/// Dodavanje novog korisnika organizacije
		/// </summary>
		public override CreateOrganizationUserResponse CreateOrganizationUser(CreateOrganizationUserRequest request)
        {
			// Creating organisation users is not offered through this provider.
			var response = new CreateOrganizationUserResponse();

			// OperationNotSupported, with Success set to false below.
			var error = new FiscalizationError("OperationNotSupported", $"Provider ne podržava ovu operaciju");
			response.Errors.Add(error);

			response.Success = false;

			return response;
		}

		/// <summary>
		/// Kreiranje novog API ključa
		/// </summary>
		public override GenerateOrganizationApiKeyResponse GenerateOrganizationApiKey(GenerateOrganizationApiKeyRequest request)
        {
			// API key generation is not offered; no HTTP call is made.
			var response = new GenerateOrganizationApiKeyResponse();

			// Same unsupported error as the other organisation operations.
			var error = new FiscalizationError("OperationNotSupported", $"Provider ne podržava ovu operaciju");
			response.Errors.Add(error);

			response.Success = false;

			return response;
		}
		
        /// <summary>
		/// Prijava nedostavljenog računa porezu
		/// </summary>
        public override ReportUndeliveredDocumentResponse ReportUndeliveredDocument(ReportUndeliveredDocumentRequest request)
        {
            // Reporting an undelivered document is not offered; the request is ignored.
            var response = new ReportUndeliveredDocumentResponse();

			// OperationNotSupported, matching the other unsupported operations.
			var error = new FiscalizationError("OperationNotSupported", $"Provider ne podržava ovu operaciju");
			response.Errors.Add(error);

			response.Success = false;

			return response;
		}

		/// <summary>
		/// NotifyImport
		/// </summary>
		public override NotifyImportResponse NotifyImport(NotifyImportRequest request)
        {
			// Posts an import notification and accepts only a reply whose status reads ok.
			var response = new NotifyImportResponse();

            try
            {
                // The body comes from the handler, while the document identifier also travels in
                // the URL path.
                string providerRequest = _messageHandler.BuildNotifyImportRequest(request);
                response.ProviderRawRequest = providerRequest;

                var content = new StringContent(providerRequest, System.Text.Encoding.UTF8, "application/json");

                // DocumentIdentifier is interpolated into the path without escaping, so characters
                // such as a slash or a question mark change the requested URL.
                var httpResponse = _customHttpClient
                    .Post($"{_apiBaseUrl}/apis/v2/notifyimport/{request.DocumentIdentifier}", content)
                    .GetAwaiter()
                    .GetResult();


                if (httpResponse.IsSuccessStatusCode)
                {
                    string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = providerResponse;

                    // The parsed reply's Status field alone decides success below.
                    MerNotifyImportResponse messageHandlerResponse = _messageHandler.ProcessNotifyImportResponse(providerResponse);

                    // A missing or empty status is a failure in its own right, reported separately
                    // from a wrong status.
                    if (string.IsNullOrEmpty(messageHandlerResponse.Status))
                    {
                        throw new FiscalizationException(new FiscalizationError("NotifyImportFailed", $"Nije vraćen status u odgovoru."));
                    }
                    
                    // Case-insensitive, so "OK" and "Ok" pass while any other text, such as
                    // "error", fails with that status in the message.
                    if (!String.Equals(messageHandlerResponse.Status, "ok", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new FiscalizationException(new FiscalizationError("NotifyImportFailed", $"Dogodila se pogreška kod NotifyImport. Status: {messageHandlerResponse.Status}"));
                    }
                }
                else
                {
                    // HTTP failure, reported with status name and body like the other operations.
                    string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = providerResponse;

                    throw new FiscalizationException(new[]
                    {
                        new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {providerResponse}")
                    });
                }

                // Reached only when the HTTP status succeeded and the reply status was ok.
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
                var fiscalError = new FiscalizationError("NotifyImportFailed", $"NotifyImport zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(fiscalError);

                return response;
            }

            return response;
        }

		/// <summary>
		/// Vraća elektronički idenitifikator dokumenta
		/// </summary>
		public override GetDocumentElectronicIdResponse GetDocumentElectronicId(GetDocumentElectronicIdRequest request)
        {
			// Looks up electronic ids for one document number in the outbox or inbox listing, most
			// numeric first.
			var response = new GetDocumentElectronicIdResponse();

            try
            {
                // Only Outgoing queries the outbox; every other DocumentDirection value queries
                // the inbox.
                if (request.DocumentDirection == DocumentDirectionEnum.Outgoing)
                {
                    // This builder overload takes the document number and only the year of the
                    // issue date; month and day are not sent.
                    var providerRequest = _messageHandler.BuildQueryDocumentProcessStatusOutbox(request.DocumentId, request.DocumentIssueDate.Year);
                    response.ProviderRawRequest = providerRequest;

                    var content = new StringContent(providerRequest, System.Text.Encoding.UTF8, "application/json");

                    // Same outbox endpoint as QueryOutbox, but with the narrower single-document
                    // query.
                    var httpResponse = _customHttpClient
                        .Post($"{_apiBaseUrl}/apis/v2/queryDocumentProcessStatusOutbox", content)
                        .GetAwaiter()
                        .GetResult();

                    if (httpResponse.IsSuccessStatusCode)
                    {
                        string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        response.ProviderRawResponse = providerResponse;

                        // Several items can match one document number, so all their ids are
                        // returned rather than one.
                        var outboxDocumentListItems = _messageHandler.ProcessQueryDocumentProcessStatusOutbox(providerResponse);

                        if (outboxDocumentListItems != null && outboxDocumentListItems.Any())
                        {
                            // Sorted by DocumentId read as a number, largest first; an id that is
                            // not numeric sorts as 0, so "120","abc","95" becomes
                            // "120","95","abc".
                            response.ElectronicIds = outboxDocumentListItems
                                .OrderByDescending(d => long.TryParse(d.DocumentId, out long id) ? id : 0)
                                .Select(d => d.DocumentId)
                                .ToList();
                        }
                        else
                        {
                            // No matches, or a null list from the parser, yield an empty list
                            // rather than null.
                            response.ElectronicIds = new List<string>();
                        }
                    }
                    else
                    {
                        // HTTP failure on the outbox query, reported with status name and body.
                        string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        response.ProviderRawResponse = providerResponse;

                        throw new FiscalizationException(new[]
                        {
                            new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {providerResponse}")
                        });
                    }
                }
                else
                {
                    // Inbox counterpart of the outbox query, again sending the document number and
                    // issue year.
                    string providerRequest = _messageHandler.BuildQueryDocumentProcessStatusInbox(request.DocumentId, request.DocumentIssueDate.Year);
                    response.ProviderRawRequest = providerRequest;

                    var content = new StringContent(providerRequest, System.Text.Encoding.UTF8, "application/json");

                    var httpResponse = _customHttpClient
                        .Post($"{_apiBaseUrl}/apis/v2/queryDocumentProcessStatusInbox", content)
                        .GetAwaiter()
                        .GetResult();

                    if (httpResponse.IsSuccessStatusCode)
                    {
                        string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        response.ProviderRawResponse = providerResponse;

                        // Inbox items carry a supplier id used for the optional filter below.
                        var inboxDocumentListItems = _messageHandler.ProcessQueryDocumentProcessStatusInbox(providerResponse);

                        if (inboxDocumentListItems != null && inboxDocumentListItems.Any())
                        {
                            // An empty SupplierVatNumber keeps every item; otherwise a plain
                            // substring test is used, so "12345" also matches a supplier id such
                            // as "HR12345", before the same descending numeric sort.
                            response.ElectronicIds = inboxDocumentListItems
                                .Where(d => string.IsNullOrEmpty(request.SupplierVatNumber) ||
                                            d.SupplierId.Contains(request.SupplierVatNumber))
                                .OrderByDescending(d => long.TryParse(d.DocumentId, out long id) ? id : 0)
                                .Select(d => d.DocumentId)
                                .ToList();
                        }
                        else
                        {
                            // Empty list when the inbox query found nothing.
                            response.ElectronicIds = new List<string>();
                        }
                    }
                    else
                    {
                        // HTTP failure on the inbox query, reported with status name and body.
                        string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        response.ProviderRawResponse = providerResponse;

                        throw new FiscalizationException(new[]
                        {
                            new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {providerResponse}")
                        });
                    }
                }

                // Success covers both directions, including the empty-list outcome.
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
                var fiscalError = new FiscalizationError("NotifyImportFailed", $"NotifyImport zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(fiscalError);

                return response;
            }

            return response;
        }

        /// <summary>
        /// Provjerava je li korisnik AMS pretplatnik!
        /// </summary>
        public override CheckAmsStatusResponse CheckAmsStatus(CheckAmsStatusRequest request)
        {
            // Reports whether the checked identifier is registered, based only on the parsed
            // reply.
            var response = new CheckAmsStatusResponse();
            
            try
            {
                // The handler builds the identifier check body from the request.
                string providerRequest = _messageHandler.BuildCheckIdentifierRequest(request);
                response.ProviderRawRequest = providerRequest;

                var content = new StringContent(providerRequest, System.Text.Encoding.UTF8, "application/json");

                // Posted to the identifier check path, separate from the document endpoints.
                var httpResponse = _customHttpClient
                    .Post($"{_apiBaseUrl}/api/mps/check", content)
                    .GetAwaiter()
                    .GetResult();

                if (httpResponse.IsSuccessStatusCode)
                {
                    string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.ProviderRawResponse = providerResponse;

                    // The parsed object's contents are not inspected; only whether it is null
                    // matters.
                    MerCheckIdentifierResponse messageHandlerResponse = _messageHandler.ProcessCheckIdentifierResponse(providerResponse);

                    // A null parse result means not registered, and any non-null result means
                    // registered, whatever its fields hold.
                    if (messageHandlerResponse == null)
                    {
                        response.IsAmsRegistered = false;
                    }
                    else
                    {
                        response.IsAmsRegistered = true;
                    }
                }
                else
                {
					// An HTTP failure is an error, not a "not registered" answer.
					string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
					response.ProviderRawResponse = providerResponse;

					throw new FiscalizationException(new[]
                    {
						new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {providerResponse}")
					});
				}

                // Success means the check ran; the answer itself is in IsAmsRegistered.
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
                var fiscalError = new FiscalizationError("CheckAmsStatusFailed", $"CheckAmsStatus zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(fiscalError);

                return response;
            }

            return response;
        }

        /// <summary>
        /// Queries the fiscal status of outgoing documents, reading the body before checking the
        /// status so raw text is stored once for both outcomes, then lets the handler parse the
        /// reply and fill the response object it returns, which replaces the local response before
        /// Success is set on it.
        /// </summary>
        public override GetOutgoingDocumentFiskStatusResponse GetOutgoingDocumentFiskStatus(GetOutgoingDocumentFiskStatusRequest request)
        {
            var response = new GetOutgoingDocumentFiskStatusResponse();

            try
            {
                // The handler builds the outbox fiscal status body from the request.
                string providerRequest = _messageHandler.BuildGetOutcomingDocumentStatusRequest(request);
                response.ProviderRawRequest = providerRequest;

                var content = new StringContent(providerRequest, System.Text.Encoding.UTF8, "application/json");

                var httpResponse = _customHttpClient
                    .Post($"{_apiBaseUrl}/api/fiscalization/statusOutbox", content)
                    .GetAwaiter()
                    .GetResult();

                // Read before the status check, so one read serves both the error text and the
                // parser.
                string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = providerResponse;

                if (!httpResponse.IsSuccessStatusCode)
                {
                    throw new FiscalizationException(new[]
                    {
                        new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {providerResponse}")
                    });
                }

                // Parses the reply into the status messages the handler later maps onto the
                // response.
                var messages = _messageHandler.ProcessGetOutcomingDocumentStatusResponse(providerResponse);

                // The handler receives the response, the parsed messages and the original request,
                // and its returned object replaces the local one, so Success is set on what it
                // returns.
                response = _messageHandler.FillGetOutgoingDocumentStatusResponse(response, messages, request);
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
                // Unexpected exceptions, including ones from the handler's fill step, become
                // GetOutgoingDocumentStatusFailed.
                var fiscalError = new FiscalizationError("GetOutgoingDocumentStatusFailed", $"GetOutgoingDocumentStatus zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(fiscalError);

                return response;
            }

            return response;
        }

        /// <summary>
        /// Incoming counterpart of the outgoing fiscal status query, posting to the inbox status
        /// path, reading the body before the status check, and replacing the response with the
        /// object the handler fills from the parsed messages and the request.
        /// </summary>
        public override GetIncomingDocumentFiskStatusResponse GetIncomingDocumentFiskStatus(GetIncomingDocumentFiskStatusRequest request)
        {
            var response = new GetIncomingDocumentFiskStatusResponse();

            try
            {
                // The handler builds the inbox fiscal status body from the request.
                string providerRequest = _messageHandler.BuildGetIncomingDocumentStatusRequest(request);
                response.ProviderRawRequest = providerRequest;

                var content = new StringContent(providerRequest, System.Text.Encoding.UTF8, "application/json");

                var httpResponse = _customHttpClient
                    .Post($"{_apiBaseUrl}/api/fiscalization/statusInbox", content)
                    .GetAwaiter()
                    .GetResult();

                // Raw text is stored before the status check, so a failed call still shows the
                // body.
                string providerResponse = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                response.ProviderRawResponse = providerResponse;

                if (!httpResponse.IsSuccessStatusCode)
                {
                    throw new FiscalizationException(new[]
                    {
                        new FiscalizationError("HttpRequestFailed", $"HTTP request failed with status code {httpResponse.StatusCode}. Response: {providerResponse}")
                    });
                }

                // Parses the reply into status messages for the fill step.
                var messages = _messageHandler.ProcessGetIncomingDocumentStatusResponse(providerResponse);

                // The returned response replaces the local one, and Success is set on it
                // afterwards.
                response = _messageHandler.FillGetIncomingDocumentStatusResponse(response, messages, request);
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
                // Unexpected exceptions become a single GetIncomingDocumentStatusFailed error with
                // the full exception text.
                var fiscalError = new FiscalizationError("GetIncomingDocumentStatusFailed", $"GetIncomingDocumentStatus zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(fiscalError);

                return response;
            }

            return response;
        }

		/// <summary>
		/// Vraća vizualizaciju dokumenta temeljem dostavljenog id-ja i smjera dokumenta
		/// </summary>
		public override GetDocumentVisualizationResponse GetDocumentVisualization(GetDocumentVisualizationRequest request)
        {
			// Visualization is not offered; the response carries only the unsupported error.
			var response = new GetDocumentVisualizationResponse();

			// Same OperationNotSupported code as the other unsupported operations, with Success
			// set to false below.
			var error = new FiscalizationError("OperationNotSupported", $"Provider ne podržava ovu operaciju");
			response.Errors.Add(error);

			response.Success = false;

			return response;
		}
	}
}
