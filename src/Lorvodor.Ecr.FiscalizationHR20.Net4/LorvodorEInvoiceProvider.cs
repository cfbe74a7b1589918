/*
 * Connects the fiscalization provider abstraction to one e-invoice REST API, mapping each
 * operation onto a POST to an endpoint under a base URL chosen at construction. Each operation
 * follows the same path: build auth headers from the stored token, let the message handler build
 * the request body, post it through WebRequestHelper, let the handler parse the reply, then copy
 * the results onto the response object. The raw request and raw reply are kept on every response
 * for diagnostics. Failures come back to the caller as Success = false with a list of errors, not
 * as thrown exceptions. The handler, base URLs, token and company VAT number are set once in the
 * constructor and shared by every call.
 */
using Newtonsoft.Json;
using Lorvodor.Ecr.FiscalizationHR20.Contracts.Ubl;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Exceptions;
using Lorvodor.Ecr.FiscalizationHR20.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Helpers.Http;
using Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun;
using Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4
{
    internal class LorvodorEInvoiceProvider : FiscalizationProviderBase
    {
        /// <summary>
        /// Builds every JSON request body and parses every reply; all the operations below depend
        /// on it to turn typed requests into wire strings and back.
        /// </summary>
        private readonly LorvodorERacunMessageHandler _messageHandler;
        /// <summary>
        /// Root for every REST call; endpoint paths such as "/documents/send" are appended to it,
        /// so it must not end with a slash.
        /// </summary>
        private readonly string _apiBaseUrl;
        /// <summary>
        /// Web portal root, separate from the API root; it is returned to callers as the login
        /// address after a user is created, and the custom API URL setting does not change it.
        /// </summary>
        private readonly string _portalBaseUrl;
        /// <summary>
        /// Key looked up in ProviderCustomConfiguration; when present, its value replaces the demo
        /// or production API root.
        /// </summary>
        private const string CUSTOM_API_URL_SETTING_KEY = "LorvodorEInvoice.CustomApiUrl";

        #region Provider specific constants
        /// <summary>
        /// Demo API root, used when settings.IsProduction is false.
        /// </summary>
        private const string DEMO_URL = "https://hr.u-dev.melmeria.network/api/rest/v1";
        /// <summary>
        /// Production API root, used when settings.IsProduction is true.
        /// </summary>
        private const string PRODUCTION_URL = "https://hr.melmeria.eu/api/rest/v1";

        /// <summary>
        /// Demo portal root, paired with DEMO_URL by the same IsProduction switch.
        /// </summary>
        private const string DEMO_PORTAL_URL = "https://hr.u-dev.melmeria.network";
        /// <summary>
        /// Production portal root, paired with PRODUCTION_URL by the same IsProduction switch.
        /// </summary>
        private const string PRODUCTION_PORTAL_URL = "https://hr.melmeria.eu";
        #endregion

        /// <summary>
        /// Sent as the Authorization header value exactly as configured, with no scheme prefix
        /// added.
        /// </summary>
        string _apiToken;
        /// <summary>
        /// Holds the organization's tax number with an "HR" prefix guaranteed; only
        /// SendOutgoingDocument sends it, in the companyVatNumber header.
        /// </summary>
        string _companyVatNumber;

        /// <summary>
        /// Selects the API and portal roots, applies any custom API URL, and normalizes the company
        /// VAT number; settings.Organization, settings.Authentication and Organization.TaxNumber
        /// must be non-null or this throws.
        /// </summary>
        public LorvodorEInvoiceProvider(FiscalizationProviderSettings settings) : base(FiscalizationProviderType.LorvodorERacun, settings)
        {
            _messageHandler = new LorvodorERacunMessageHandler(ProviderSettings);
            // Both roots come from the one IsProduction flag, so API and portal always point at
            // the same environment unless the custom API URL overrides the API root.
            _apiBaseUrl = settings.IsProduction ? PRODUCTION_URL : DEMO_URL;
            _portalBaseUrl = settings.IsProduction ? PRODUCTION_PORTAL_URL : DEMO_PORTAL_URL;

            // The custom URL is applied only when the configuration dictionary exists and contains
            // the key; the portal URL is left untouched either way.
            if (settings.ProviderCustomConfiguration != null && settings.ProviderCustomConfiguration.ContainsKey(CUSTOM_API_URL_SETTING_KEY))
            {
                _apiBaseUrl = settings.ProviderCustomConfiguration[CUSTOM_API_URL_SETTING_KEY];
            }

            // Only a custom value can empty the root, because both constants are non-empty; a
            // configured null or empty custom URL therefore fails construction with
            // InvalidConfiguration.
            if (string.IsNullOrEmpty(_apiBaseUrl))
            {
                throw new FiscalizationException(new FiscalizationError("InvalidConfiguration", "Lorvodor e-račun API URL nije konfiguriran."));
            }

            _companyVatNumber = settings.Organization.TaxNumber;
            _apiToken = settings.Authentication.ApiToken;
            // StartsWith is case-sensitive and culture-aware, so a value like "12345678901"
            // becomes "HR12345678901", while one already starting with "HR" is kept unchanged.
            if (!_companyVatNumber.StartsWith("HR"))
            {
                _companyVatNumber = "HR" + _companyVatNumber;
            }
        }

        private LorvodorEInvoiceProvider() { }

        /// <summary>
        /// Checks connectivity and credentials by running a real outbox query, since it has no
        /// dedicated ping endpoint; the incoming request is not used.
        /// </summary>
        public override EchoResponse Echo(EchoRequest request)
        {
            var response = new EchoResponse();
            try
            {
                // Queries a two-day window, from the start of yesterday to the start of today in
                // local time, to keep the probe small.
                var queryOutboxRequest = new QueryOutboxRequest
                {
                    DateFrom = DateTime.Now.Date.AddDays(-1),
                    DateTo = DateTime.Now.Date
                };
                // QueryOutbox catches its own exceptions and reports through Success, so its
                // failure must be turned back into an exception here to reach the shared error
                // handling below.
                var queryOutboxResponse = QueryOutbox(queryOutboxRequest);
                response.ProviderRawRequest = queryOutboxResponse.ProviderRawRequest;
                response.ProviderRawResponse = queryOutboxResponse.ProviderRawResponse;
                if (!queryOutboxResponse.Success)
                {
                    // Rethrowing with the outbox errors lets the FiscalizationException catch copy
                    // them unchanged onto the echo response.
                    throw new FiscalizationException(queryOutboxResponse.Errors);
                }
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
                // Any other exception is wrapped in an EchoFailed error whose message carries the
                // full exception text, stack trace included.
                var error = new FiscalizationError("EchoFailed", $"Echo request failed. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Posts the document as UTF-8 XML bytes and returns the identifier the service assigns;
        /// unlike most operations, it does not use the message handler to build the body.
        /// </summary>
        public override SendOutgoingDocumentResponse SendOutgoingDocument(SendOutgoingDocumentRequest request)
        {
            var response = new SendOutgoingDocumentResponse();
            try
            {
                // Besides the token, this call sends the normalized company VAT number as a
                // header, which no other operation does.
                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken },
                    { "companyVatNumber", _companyVatNumber },
                };
                // The software id header is optional and only added when ProviderSettings exists
                // and the id is not blank; Add cannot collide because the key is not present
                // before.
                if (request.ProviderSettings != null && !string.IsNullOrWhiteSpace(request.ProviderSettings.SoftwareId))
                {
                    defaultHeaders.Add("x-software-id", request.ProviderSettings.SoftwareId);
                }

                // The raw request is the document's XML text; it is stored on the response before
                // posting so it is kept even if the post throws.
                var rawRequest = request.Document.SerializeToXmlString();
                var requestBytes = Encoding.UTF8.GetBytes(rawRequest);
                response.ProviderRawRequest = rawRequest;

                var rawResponse = WebRequestHelper.PostByteArray($"{_apiBaseUrl}/documents/send", requestBytes, defaultHeaders);
                response.ProviderRawResponse = rawResponse;
                // The handler parses the reply and yields the document id; if parsing throws a
                // FiscalizationException, its errors become the response errors.
                var responseMessage = _messageHandler.ProcessSendOutgoingDocumentResponse(rawResponse);

                response.DocumentIdentifier = responseMessage.DocumentId;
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
                var error = new FiscalizationError("SendOutgoingDocumentFailed", $"SendOutgoingDocument zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Reads the inbox status list page by page and merges all pages into one document list.
        /// </summary>
        public override QueryInboxResponse QueryInbox(QueryInboxRequest request)
        {
            var response = new QueryInboxResponse();
            try
            {
                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };
                // The same request body is reused for every page; only the pageNumber and pageSize
                // query parameters change.
                var rawRequest = _messageHandler.BuildQueryInboxRequest(request);
                response.ProviderRawRequest = rawRequest;

                // Pages are 1-based; totalPages starts at 0 and is overwritten by each page's
                // reply.
                int currentPage = 1;
                int pageSize = 1000;
                int totalPages = 0;
                List<string> allPagedRawResponses = new List<string>();
                List<InboxDocumentListItem> docs = new List<InboxDocumentListItem>();

                // A do-while is used so the first page is always fetched before the total is
                // known; with totalPages 3, pages 1, 2 and 3 are fetched, and with 0 or 1 the loop
                // stops after page 1.
                do
                {
                    var pagedRawResponse = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/documents/inbox/status?pageNumber={currentPage}&pageSize={pageSize}", rawRequest, defaultHeaders);

                    allPagedRawResponses.Add(pagedRawResponse);

                    // totalPages is re-read from every page, so the latest reply decides whether
                    // another page is requested.
                    var pagedDocs = _messageHandler.ProcessQueryInboxResponse(pagedRawResponse, out totalPages);
                    docs.AddRange(pagedDocs);
                    currentPage = currentPage + 1;

                } while (currentPage <= totalPages);

                // The raw response is a JSON array holding each page's raw reply string in fetch
                // order, not a single merged reply.
                response.ProviderRawResponse = JsonConvert.SerializeObject(allPagedRawResponses);
                response.Documents = docs;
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
                var error = new FiscalizationError("QueryInboxFailed", $"QueryInbox zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Downloads one received document as XML bytes and wraps it in an ElectronicDocument; the
        /// status is not known from this endpoint.
        /// </summary>
        public override GetIncomingDocumentResponse GetIncomingDocument(GetIncomingDocumentRequest request)
        {
            var response = new GetIncomingDocumentResponse();
            try
            {
                // Accept asks for the raw document bytes rather than a JSON envelope.
                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken },
                    { "Accept", "application/octet-stream"},
                };
                if (request.ProviderSettings != null && !string.IsNullOrWhiteSpace(request.ProviderSettings.SoftwareId))
                {
                    defaultHeaders.Add("x-software-id", request.ProviderSettings.SoftwareId);
                }

                var rawRequest = _messageHandler.BuildGetIncomingDocumentRequest(request);
                response.ProviderRawRequest = rawRequest;

                // The body goes through PostJson, whose bytes result is checked for null before
                // use, unlike the string-returning PostJsonWithHeaders used by most other
                // operations.
                var docBytes = WebRequestHelper.PostJson($"{_apiBaseUrl}/documents/get", rawRequest, defaultHeaders);
                if (docBytes == null)
                {
                    throw new FiscalizationException(new FiscalizationError("GetIncomingDocumentFailed", $"Response document is null"));
                }
                // The true flag is the only difference from GetOutgoingDocument, which passes
                // false for the same bytes.
                var document = new ElectronicDocument(docBytes, true);
                // The raw response is the original XML text rebuilt from the bytes and is stored
                // twice: as ProviderRawResponse and as OriginalXmlDocument.
                var rawResponse = docBytes.ToOriginalXmlDocumentString();
                response.ProviderRawResponse = rawResponse;

                response.DocumentIdentifier = request.DocumentIdentifier;
                // This endpoint returns only the document, so the status is reported as Undefined
                // rather than guessed.
                response.DocumentStatus = DocumentStatusEnum.Undefined;
                response.Document = document;
                response.OriginalXmlDocument = rawResponse;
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
                var error = new FiscalizationError("GetIncomingDocumentFailed", $"GetIncomingDocument zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Reads the outbox status list page by page, in the same way as QueryInbox, and merges the
        /// pages into one list.
        /// </summary>
        public override QueryOutboxResponse QueryOutbox(QueryOutboxRequest request)
        {
            var response = new QueryOutboxResponse();
            try
            {
                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                // The built body is not stored as ProviderRawRequest here, unlike QueryInbox.
                var rawRequest = _messageHandler.BuildQueryOutboxRequest(request);

                int currentPage = 1;
                int pageSize = 1000;
                var totalPages = 0;
                var allPagedRawResponses = new List<string>();
                var docs = new List<OutboxDocumentListItem>();

                // Always fetches page 1 first; further pages follow only while currentPage does
                // not exceed the totalPages reported by the latest reply.
                do
                {
                    var pagedRawResponse = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/documents/outbox/status?pageNumber={currentPage}&pageSize={pageSize}", rawRequest, defaultHeaders);

                    allPagedRawResponses.Add(pagedRawResponse);

                    var pagedDocs = _messageHandler.ProcessQueryOutboxResponse(pagedRawResponse, out totalPages);
                    docs.AddRange(pagedDocs);
                    currentPage = currentPage + 1;

                } while (currentPage <= totalPages);

                // Stored as a JSON array of the per-page raw replies, so a three-page result
                // yields an array with three strings.
                response.ProviderRawResponse = JsonConvert.SerializeObject(allPagedRawResponses);
                response.Documents = docs;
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
                var error = new FiscalizationError("QueryOutboxFailed", $"QueryOutbox zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Downloads one sent document from the same get endpoint used for incoming documents and
        /// wraps it with the false flag.
        /// </summary>
        public override GetOutgoingDocumentResponse GetOutgoingDocument(GetOutgoingDocumentRequest request)
        {
            var response = new GetOutgoingDocumentResponse();
            try
            {
                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken },
                    { "Accept", "application/octet-stream" }
                };
                if (request.ProviderSettings != null && !string.IsNullOrWhiteSpace(request.ProviderSettings.SoftwareId))
                {
                    defaultHeaders.Add("x-software-id", request.ProviderSettings.SoftwareId);
                }

                var rawRequest = _messageHandler.BuildGetOutgoingDocumentRequest(request);
                response.ProviderRawRequest = rawRequest;

                // A null result means no bytes came back; it becomes a GetOutgoingDocumentFailed
                // error instead of failing inside the ElectronicDocument constructor.
                var docBytes = WebRequestHelper.PostJson($"{_apiBaseUrl}/documents/get", rawRequest, defaultHeaders);
                if (docBytes == null)
                {
                    throw new FiscalizationException(new FiscalizationError("GetOutgoingDocumentFailed", $"Response document is null"));
                }
                var document = new ElectronicDocument(docBytes, false);
                var rawResponse = docBytes.ToOriginalXmlDocumentString();
                response.ProviderRawResponse = rawResponse;

                response.DocumentIdentifier = request.DocumentIdentifier;
                response.DocumentStatus = DocumentStatusEnum.Undefined;
                response.Document = document;
                response.OriginalXmlDocument = rawResponse;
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
                var error = new FiscalizationError("GetOutgoingDocumentFailed", $"GetOutgoingDocument zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Supports only rejection of an incoming document; any other target status returns a
        /// NotSupported error before any network call.
        /// </summary>
        public override ChangeIncomingDocumentStatusResponse ChangeIncomingDocumentStatus(ChangeIncomingDocumentStatusRequest request)
        {
            var response = new ChangeIncomingDocumentStatusResponse();
            try
            {
                if (request.UpdatedDocumentStatus != DocumentStatusEnum.Rejected)
                {
                    var error = new FiscalizationError("NotSupported", $"Lorvodor e-Račun nema podržanu promjenu statusa u: {request.UpdatedDocumentStatus.ToString()}");
                    throw new FiscalizationException(error);
                }
                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                // The reject body needs the document issue date; DateTime.MinValue means the
                // caller did not supply one, so it is fetched from the document itself.
                var issueDate = request.DocumentIssueDate;
                if (request.DocumentIssueDate == DateTime.MinValue)
                {
                    var getDocRequest = new GetIncomingDocumentRequest
                    {
                        ProviderSettings = request.ProviderSettings,
                        DocumentIdentifier = request.DocumentIdentifier
                    };
                    // Uses this provider's own download, which reports failures through Success
                    // rather than by throwing, so the else branch rethrows its errors.
                    var getDocResponse = this.GetIncomingDocument(getDocRequest);
                    if (getDocResponse.Success)
                    {
                        var doc = getDocResponse.Document;
                        if (doc.DocumentType == DocumentTypeEnum.Invoice)
                        {
                            // Combines the date part of IssueDate with the time part of IssueTime;
                            // both must have values, or .Value throws and the general catch
                            // reports the failure.
                            issueDate = new DateTime(doc.Invoice.IssueDate.Value.Year, doc.Invoice.IssueDate.Value.Month, doc.Invoice.IssueDate.Value.Day, doc.Invoice.IssueTime.Value.Hour, doc.Invoice.IssueTime.Value.Minute, doc.Invoice.IssueTime.Value.Second);
                            // The supplier tax number is filled from the downloaded document only
                            // on this path; a caller that supplies an issue date must supply it as
                            // well.
                            request.SupplierTaxNumber = this.GetSupplierTaxNumber(doc);
                        }
                        else if (doc.DocumentType == DocumentTypeEnum.CreditNote)
                        {
                            issueDate = new DateTime(doc.CreditNote.IssueDate.Value.Year, doc.CreditNote.IssueDate.Value.Month, doc.CreditNote.IssueDate.Value.Day, doc.CreditNote.IssueTime.Value.Hour, doc.CreditNote.IssueTime.Value.Minute, doc.CreditNote.IssueTime.Value.Second);
                            request.SupplierTaxNumber = this.GetSupplierTaxNumber(doc);
                        }
                        else
                        {
                            // Documents that are neither invoices nor credit notes have no issue
                            // date read here, so the status change fails.
                            throw new FiscalizationException(new FiscalizationError("ChangeIncomingDocumentStatusFailed", "Nije moguće dohvatiti datum izdavanja dokumenta za promjenu statusa."));
                        }
                    }
                    else
                    {
                        throw new FiscalizationException(getDocResponse.Errors);
                    }
                }
                // The request object passed in is mutated, so the caller sees the resolved issue
                // date and supplier tax number after the call.
                request.DocumentIssueDate = issueDate;

                var rawRequest = _messageHandler.BuildRejectDocumentRequest(request);
                response.ProviderRawRequest = rawRequest;

                var rawResponse = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/documents/reject", rawRequest, defaultHeaders);
                response.ProviderRawResponse = rawResponse;
                // The reply is only validated by the handler; nothing from it is copied to the
                // response apart from the raw text.
                _messageHandler.ProcessRejectDocumentResponse(rawResponse);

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
                var error = new FiscalizationError("ChangeIncomingDocumentStatusFailed", $"ChangeIncomingDocumentStatus zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Finds the supplier's tax number in an invoice or credit note, preferring the VAT tax
        /// scheme and falling back to the endpoint id; it returns null when neither matches or the
        /// input is null.
        /// </summary>
        private string GetSupplierTaxNumber(ElectronicDocument electronicDocument)
        {
            if(electronicDocument == null)
            {
                return null;
            }
            if(electronicDocument.DocumentType == DocumentTypeEnum.Invoice)
            {
                // Takes the first tax scheme whose ID is "VAT"; a scheme with a null TaxScheme or
                // ID would throw here.
                var partyTaxScheme = electronicDocument.Invoice.AccountingSupplierParty.Party.PartyTaxScheme.FirstOrDefault(s => s.TaxScheme.ID.Value == "VAT");
                if (partyTaxScheme != null)
                {
                    // Strips every non-digit, so a CompanyID of "HR12345678901" yields
                    // "12345678901".
                    return Regex.Replace(partyTaxScheme.CompanyID.Value, "[^0-9]", "");
                }
                else if(electronicDocument.Invoice.AccountingSupplierParty.Party.EndpointID.schemeID == "9934")
                {
                    // The endpoint id is returned as stored, without stripping non-digits, and
                    // only when its schemeID is "9934".
                    return electronicDocument.Invoice.AccountingSupplierParty.Party.EndpointID.Value;
                }
            }
            // This check is not an else branch, but the two document types are exclusive, so at
            // most one branch applies; an invoice with no match falls through to null.
            if (electronicDocument.DocumentType == DocumentTypeEnum.CreditNote)
            {
                var partyTaxScheme = electronicDocument.CreditNote.AccountingSupplierParty.Party.PartyTaxScheme.FirstOrDefault(s => s.TaxScheme.ID.Value == "VAT");
                if (partyTaxScheme != null)
                {
                    return Regex.Replace(partyTaxScheme.CompanyID.Value, "[^0-9]", "");
                }
                else if (electronicDocument.CreditNote.AccountingSupplierParty.Party.EndpointID.schemeID == "9934")
                {
                    return electronicDocument.CreditNote.AccountingSupplierParty.Party.EndpointID.Value;
                }
            }

            // Reached for other document types and when neither the VAT scheme nor the endpoint id
            // matched.
            return null;
        }

        /// <summary>
        /// Reports an invoice as paid; the result carries only the identifier from the request and
        /// the raw exchange.
        /// </summary>
        public override MarkInvoiceAsPaidResponse MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest request)
        {
            var response = new MarkInvoiceAsPaidResponse();
            try
            {
                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                var rawRequest = _messageHandler.BuildMarkPaidRequest(request);
                response.ProviderRawRequest = rawRequest;

                var rawResponse = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/documents/paid", rawRequest, defaultHeaders);
                response.ProviderRawResponse = rawResponse;
                // The handler checks the reply and throws a FiscalizationException on failure;
                // nothing else is read from it.
                _messageHandler.ProcessMarkPaidResponse(rawResponse);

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
                var error = new FiscalizationError("MarkInvoiceAsPaidFailed", $"MarkInvoiceAsPaid zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Registers an organization with the service and returns the organization id that the
        /// reply carries.
        /// </summary>
        public override RegisterOrganizationResponse RegisterOrganization(RegisterOrganizationRequest request)
        {
            var response = new RegisterOrganizationResponse();
            try
            {
                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                var rawRequest = _messageHandler.BuildRegisterOrganizationRequest(request);
                response.ProviderRawRequest = rawRequest;

                var rawResponse = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/organizations/register", rawRequest, defaultHeaders);
                response.ProviderRawResponse = rawResponse;
                var responseMessage = _messageHandler.ProcessRegisterOrganizationResponse(rawResponse);

                response.OrganizationId = responseMessage.OrganizationId;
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
                var error = new FiscalizationError("RegisterOrganization", $"RegisterOrganization zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Returns usage counters for one calendar month, requiring both Year and Month, and maps
        /// known metric names onto common metric types.
        /// </summary>
        public override GetApiUsageInfoResponse GetApiUsageInfo(GetApiUsageInfoRequest request)
        {
            var response = new GetApiUsageInfoResponse();
            try
            {
                // Any period type other than Monthly is rejected before any request is built.
                if (request.PeriodType != ApiUsagePeriodTypeEnum.Monthly)
                {
                    throw new FiscalizationException(new FiscalizationError("NotSupported", $"Lorvodor e-račun nema podržanu vrstu perioda za: {request.PeriodType.ToString()}"));
                }
                // After the first check the period is always Monthly here, so a missing year or
                // month is reported as InvalidRequest before calling the API.
                if (request.PeriodType == ApiUsagePeriodTypeEnum.Monthly)
                {
                    if (!request.Year.HasValue)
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

                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                var rawRequest = _messageHandler.BuildGetApiUsageInfoRequest(request);
                response.ProviderRawRequest = rawRequest;

                var rawResponse = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/billing/monthly-usage", rawRequest, defaultHeaders);
                response.ProviderRawResponse = rawResponse;
                var responseMessage = _messageHandler.ProcessGetApiUsageInfoResponse(rawResponse);

                // One metric is produced per reply item, in reply order; every value is treated as
                // a number.
                foreach (var metric in responseMessage.Items)
                {
                    var usageMetric = new ApiUsageMetric
                    {
                        MetricValueType = ApiUsageMetricValueType.Number,
                        MetricValue = metric.MetricUsage,
                        ProviderMetricName = metric.MetricName
                    };

                    // Names are compared exactly and case-sensitively; any other name is kept as
                    // Unknown with its original name in ProviderMetricName.
                    if (metric.MetricName == "documents/total")
                    {
                        usageMetric.MetricType = ApiUsageMetricType.TotalDocuments;
                    }
                    else if (metric.MetricName == "documents/out")
                    {
                        usageMetric.MetricType = ApiUsageMetricType.SentDocuments;
                    }
                    else if (metric.MetricName == "documents/in")
                    {
                        usageMetric.MetricType = ApiUsageMetricType.ReceivedDocuments;
                    }
                    else
                    {
                        usageMetric.MetricType = ApiUsageMetricType.Unknown;
                    }
                    response.Metrics.Add(usageMetric);
                }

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
                var error = new FiscalizationError("GetApiUsageInfo", $"GetApiUsageInfo zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Looks up an organization by VAT number and copies its details, with extra address and
        /// identifier fields, into AdditionalData.
        /// </summary>
        public override FindOrganizationByVatNumberResponse FindOrganizationByVatNumber(FindOrganizationByVatNumberRequest request)
        {
            var response = new FindOrganizationByVatNumberResponse();
            try
            {
                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                var rawRequest = _messageHandler.BuildFindOrganizationByVatNumberRequest(request);
                response.ProviderRawRequest = rawRequest;

                var rawResponse = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/organizations/findByVatNumber", rawRequest, defaultHeaders);
                response.ProviderRawResponse = rawResponse;

                // An empty reply counts as success with no fields filled, so callers must check
                // OrganizationId or VatNumber to tell whether anything was found.
                if (!String.IsNullOrEmpty(rawResponse))
                {
                    var responseMessage = _messageHandler.ProcessFindOrganizationByVatNumberResponse(rawResponse);
                    if (responseMessage == null)
                    {
                        throw new FiscalizationException(new FiscalizationError("FindOrganizationByVatNumberFailed", $"FindOrganizationByVatNumber response is null"));
                    }
                    response.VatNumber = responseMessage.VatNumber;
                    response.FullName = responseMessage.FullName;
                    response.OrganizationId = responseMessage.OrganizationId;
                    // The indexer assigns each key, so duplicate keys are overwritten rather than
                    // throwing; null values are stored as-is.
                    response.AdditionalData["Gln"] = responseMessage.Gln;
                    response.AdditionalData["LocalBusinessId"] = responseMessage.LocalBusinessId;
                    response.AdditionalData["AddressCity"] = responseMessage.AddressCity;
                    response.AdditionalData["AddressContact"] = responseMessage.AddressContact;
                    response.AdditionalData["AddressExtraLine1"] = responseMessage.AddressExtraLine1;
                    response.AdditionalData["AddressExtraLine2"] = responseMessage.AddressExtraLine2;
                    response.AdditionalData["AddressExtraLine3"] = responseMessage.AddressExtraLine3;
                    response.AdditionalData["AddressPostalCode"] = responseMessage.AddressPostalCode;
                    response.AdditionalData["AddressState"] = responseMessage.AddressState;
                    response.AdditionalData["WebAddress"] = responseMessage.WebAddress;
                    response.AdditionalData["PeppolId"] = responseMessage.PeppolId;
                    response.AdditionalData["DunsNumber"] = responseMessage.DunsNumber;
                }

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
                var error = new FiscalizationError("FindOrganizationByVatNumber", $"FindOrganizationByVatNumber zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Creates a portal user and returns its id together with the portal root as the login
        /// address.
        /// </summary>
        public override CreateOrganizationUserResponse CreateOrganizationUser(CreateOrganizationUserRequest request)
        {
            var response = new CreateOrganizationUserResponse();
            try
            {
                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                var rawRequest = _messageHandler.BuildCreateOrganizationUserRequest(request);
                response.ProviderRawRequest = rawRequest;

                var rawResponse = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/users/new", rawRequest, defaultHeaders);
                response.ProviderRawResponse = rawResponse;
                var responseMessage = _messageHandler.ProcessCreateOrganizationUserResponse(rawResponse);

                // A null reply or an empty UserId is treated as failure even when the HTTP call
                // succeeded.
                if (responseMessage == null)
                {
                    throw new FiscalizationException(new FiscalizationError("CreateOrganizationUserFailed", $"CreateOrganizationUser response is null"));
                }
                if (String.IsNullOrEmpty(responseMessage.UserId))
                {
                    throw new FiscalizationException(new FiscalizationError("CreateOrganizationUserFailed", $"CreateOrganizationUser UserId is null or empty"));
                }

                if (responseMessage != null)
                {
                    response.UserId = responseMessage.UserId;
                    // The login address is the portal root chosen in the constructor; the custom
                    // API URL setting does not affect it.
                    response.LoginUrl = _portalBaseUrl;
                }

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
                var error = new FiscalizationError("CreateOrganizationUser", $"CreateOrganizationUser zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Requests a new API key for an organization through the extended generation endpoint and
        /// returns the key.
        /// </summary>
        public override GenerateOrganizationApiKeyResponse GenerateOrganizationApiKey(GenerateOrganizationApiKeyRequest request)
        {
            var response = new GenerateOrganizationApiKeyResponse();
            try
            {
                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                var rawRequest = _messageHandler.BuildGenerateOrganizationApiKeyRequest(request);
                response.ProviderRawRequest = rawRequest;

                var rawResponse = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/apikeys/generateExtended", rawRequest, defaultHeaders);
                response.ProviderRawResponse = rawResponse;
                var responseMessage = _messageHandler.ProcessGenerateOrganizationApiKeyResponse(rawResponse);

                if (responseMessage == null)
                {
                    throw new FiscalizationException(new FiscalizationError("GenerateOrganizationApiKeyFailed", $"GenerateOrganizationApiKey response is null"));
                }
                // An empty key is a failure, so a successful response always carries a non-empty
                // ApiKey.
                if (String.IsNullOrEmpty(responseMessage.ApiKey))
                {
                    throw new FiscalizationException(new FiscalizationError("GenerateOrganizationApiKeyFailed", $"GenerateOrganizationApiKey ApiKey is null or empty"));
                }

                if (responseMessage != null)
                {
                    response.ApiKey = responseMessage.ApiKey;
                }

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
                var error = new FiscalizationError("GenerateOrganizationApiKey", $"GenerateOrganizationApiKey zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Has no endpoint behind it and returns an OperationNotSupported error without a network
        /// call.
        /// </summary>
        public override ReportUndeliveredDocumentResponse ReportUndeliveredDocument(ReportUndeliveredDocumentRequest request)
        {
            ReportUndeliveredDocumentResponse response = new ReportUndeliveredDocumentResponse();
            var error = new FiscalizationError("OperationNotSupported", $"Provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        /// <summary>
        /// Has no endpoint behind it and returns an OperationNotSupported error without a network
        /// call.
        /// </summary>
        public override NotifyImportResponse NotifyImport(NotifyImportRequest request)
        {
            NotifyImportResponse response = new NotifyImportResponse();
            var error = new FiscalizationError("OperationNotSupported", $"Provider ne podržava ovu operaciju");
            response.Errors.Add(error);
            response.Success = false;
            return response;
        }

        /// <summary>
        /// Looks up the service's document ids for a document number given in the request.
        /// </summary>
        public override GetDocumentElectronicIdResponse GetDocumentElectronicId(GetDocumentElectronicIdRequest request)
        {
            var response = new GetDocumentElectronicIdResponse();
            try
            {
                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                var rawRequest = _messageHandler.BuildGetDocumentElectronicIdRequest(request);
                response.ProviderRawRequest = rawRequest;

                // Only one page is requested, up to 1000 items, newest created first, so
                // ElectronicIds keeps that order.
                var rawResponse = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/documents/getByNumber?pageNumber=1&pageSize=1000&sortDirection=desc&sortBy=created", rawRequest, defaultHeaders);
                response.ProviderRawResponse = rawResponse;
                var responseMessage = _messageHandler.ProcessGetDocumentElectronicIdResponse(rawResponse);

                if (responseMessage == null)
                {
                    throw new FiscalizationException(new FiscalizationError("GetDocumentElectronicIdFailed", $"GetDocumentElectronicId response is null"));
                }
                
                // Ids are taken in reply order; an empty Items list gives an empty list and still
                // counts as success.
                response.ElectronicIds = responseMessage.Items.Select(i => i.DocumentId).ToList();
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
                var error = new FiscalizationError("GetDocumentElectronicIdFailed", $"GetDocumentElectronicId zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Asks the service whether the organization is registered in AMS and returns that flag.
        /// </summary>
        public override CheckAmsStatusResponse CheckAmsStatus(CheckAmsStatusRequest request)
        {
            var response = new CheckAmsStatusResponse();
            try
            {
                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                var rawRequest = _messageHandler.BuildCheckAmsStatusRequest(request);
                response.ProviderRawRequest = rawRequest;

                var rawResponse = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/organizations/amsCheck", rawRequest, defaultHeaders);
                response.ProviderRawResponse = rawResponse;
                var responseMessage = _messageHandler.ProcessCheckAmsStatusResponse(rawResponse);

                if (responseMessage == null)
                {
                    throw new FiscalizationException(new FiscalizationError("CheckAmsStatusFailed", $"CheckAmsStatus response is null"));
                }

                response.IsAmsRegistered = responseMessage.IsAmsRegistered;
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
                var error = new FiscalizationError("CheckAmsStatusFailed", $"CheckAmsStatus zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Fetches the fiscalization status of a sent document; the incoming variant below posts to
        /// the same getStatus endpoint.
        /// </summary>
        public override GetOutgoingDocumentFiskStatusResponse GetOutgoingDocumentFiskStatus(GetOutgoingDocumentFiskStatusRequest request)
        {
            var response = new GetOutgoingDocumentFiskStatusResponse();
            try
            {
                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                var rawRequest = _messageHandler.BuildGetOutgoingDocumentFiskStatusRequest(request);
                response.ProviderRawRequest = rawRequest;

                var rawResponse = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/documents/getStatus", rawRequest, defaultHeaders);
                response.ProviderRawResponse = rawResponse;
                // Both status operations share one reply parser; only the Fill methods differ
                // between outgoing and incoming.
                var responseMessage = _messageHandler.ProcessGetDocumentFiskStatusResponse(rawResponse);

                if (responseMessage == null)
                {
                    throw new FiscalizationException(new FiscalizationError("GetOutgoingDocumentFiskStatusFailed", $"GetOutgoingDocumentStatus response is null"));
                }

                // The handler returns the response object to use from here on; Success is set on
                // that returned object.
                response = _messageHandler.FillGetOutgoingDocumentStatusResponse(response, responseMessage, request);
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
                var error = new FiscalizationError("GetOutgoingDocumentStatusFailed", $"GetOutgoingDocumentStatus zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Fetches the fiscalization status of a received document through the shared getStatus
        /// endpoint and parser.
        /// </summary>
        public override GetIncomingDocumentFiskStatusResponse GetIncomingDocumentFiskStatus(GetIncomingDocumentFiskStatusRequest request)
        {
            var response = new GetIncomingDocumentFiskStatusResponse();
            try
            {
                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken }
                };

                var rawRequest = _messageHandler.BuildGetIncomingDocumentFiskStatusRequest(request);
                response.ProviderRawRequest = rawRequest;

                var rawResponse = WebRequestHelper.PostJsonWithHeaders($"{_apiBaseUrl}/documents/getStatus", rawRequest, defaultHeaders);
                response.ProviderRawResponse = rawResponse;
                var responseMessage = _messageHandler.ProcessGetDocumentFiskStatusResponse(rawResponse);

                if (responseMessage == null)
                {
                    throw new FiscalizationException(new FiscalizationError("GetIncomingDocumentStatusFailed", $"GetIncomingDocumentStatus response is null"));
                }

                // Assigns the handler's result back to response, so Success is set on the object
                // the handler returned.
                response = _messageHandler.FillGetIncomingDocumentStatusResponse(response, responseMessage, request);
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
                var error = new FiscalizationError("GetIncomingDocumentStatusFailed", $"GetIncomingDocumentStatus zahtjev nije prošao. Ex: {ex.ToString()}");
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
                var defaultHeaders = new Dictionary<string, string>
                {
                    { "Authorization", _apiToken },
                    { "Accept", "application/pdf" }
                };
                if (request.ProviderSettings != null && !string.IsNullOrWhiteSpace(request.ProviderSettings.SoftwareId))
                {
                    defaultHeaders.Add("x-software-id", request.ProviderSettings.SoftwareId);
                }

                var rawRequest = _messageHandler.BuildGetPdfRequest(request);
                response.ProviderRawRequest = rawRequest;

                // Accept asks for a PDF, and PostJson returns the body as bytes rather than text.
                var pdfBytes = WebRequestHelper.PostJson($"{_apiBaseUrl}/documents/getPdf", rawRequest, defaultHeaders);

                // Both null and zero-length bodies count as failure, so a successful response
                // always carries PDF bytes.
                if (pdfBytes == null || pdfBytes.Length == 0)
                {
                    throw new FiscalizationException(new FiscalizationError("GetDocumentVisualizationFailed", $"API returned empty document"));
                }

                // The binary is not stored as the raw response; only its size in megabytes is, so
                // 524288 bytes is logged as 0.50 MB.
                var mbSize = (pdfBytes.Length / 1048576.0);
                response.ProviderRawResponse = $"API returned PDF file, size: {mbSize:0.00} MB ";
                response.Visualization = pdfBytes;
                response.VisualizationMimeType = "application/pdf";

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
                var error = new FiscalizationError("GetDocumentVisualizationFailed", $"GetDocumentVisualizationFailed zahtjev nije prošao. Ex: {ex.ToString()}");
                response.Errors.Add(error);
                return response;
            }

            return response;
        }
    }
}
