/*
 * Turns the library's e-invoice requests into JSON bodies for the provider API, and turns the
 * provider's JSON replies back into the library's list items and response models. Each Build
 * method copies the credentials, the software id and the company tax numbers from the injected
 * settings into a provider request object, then serializes it. Each Process method passes the raw
 * reply to TryParseApiResponse and raises a FiscalizationException when parsing fails or anything
 * else throws. A caller sends the built string and hands the reply to the matching Process method.
 * The two Fill methods then fold a parsed fiscalization query into a caller-supplied response
 * object. The settings reference is the only state, and the handler only reads it.
 */
using Lorvodor.Ecr.FiscalizationHR20.Exceptions;
using Lorvodor.Ecr.FiscalizationHR20.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentStatusEnum = Lorvodor.Ecr.FiscalizationHR20.Enums.DocumentStatusEnum;
using DocumentTypeEnum = Lorvodor.Ecr.FiscalizationHR20.Enums.DocumentTypeEnum;

namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun
{
    /// <summary>
    /// Holds no per-call state, so one instance can serve any number of build and process calls.
    /// Settings values are read on every call and never cached, so each request reflects what the
    /// settings hold at that moment.
    /// </summary>
    public class MojERacunMessageHandler
    {
        /// <summary>
        /// Supplies Username, Password and SoftwareId, plus TaxNumber and AdditionalTaxNumber,
        /// which are sent as CompanyId and CompanyBu in every request. Authentication and
        /// Organization are dereferenced on each build, so a null in either shows up as a
        /// NullReferenceException from the Build method.
        /// </summary>
        private readonly FiscalizationProviderSettings _settings;

        public MojERacunMessageHandler(FiscalizationProviderSettings settings)
        {
            // There is no null check here, so a null settings object fails only when a Build
            // method reads it. Process and Fill methods never touch the settings.
            _settings = settings;
        }

        /// <summary>
        /// Builds a date-range outbox query: DateFrom and DateTo are formatted with ToIso8601String
        /// and sent as From and To, and no invoice number or year is set. The JSON equals what
        /// BuildQueryDocumentProcessStatusOutbox(QueryOutboxRequest) produces, because both fill
        /// the same request type with the same values.
        /// </summary>
        public string BuildQueryOutboxRequest(QueryOutboxRequest request)
        {
            var merRequest = new MerQueryProcessStatusOutboxRequest
            {
                Username = _settings.Authentication.Username,
                Password = _settings.Authentication.Password,
                SoftwareId = _settings.SoftwareId,
                CompanyId = _settings.Organization.TaxNumber,
                CompanyBu = _settings.Organization.AdditionalTaxNumber,
                From = request.DateFrom.ToIso8601String(),
                To = request.DateTo.ToIso8601String()
            };

            // Formatting.None writes the body on one line with no indentation. Every Build method
            // serializes this way.
            return JsonConvert.SerializeObject(
                merRequest,
                Formatting.None);
        }

        /// <summary>
        /// Inbox form of the date-range process-status query. It fills the same fields as the
        /// outbox version but serializes the inbox request type.
        /// </summary>
        public string BuildQueryDocumentProcessStatusInbox(QueryInboxRequest request)
        {
            var merRequest = new MerQueryProcessStatusInboxRequest
            {
                Username = _settings.Authentication.Username,
                Password = _settings.Authentication.Password,
                SoftwareId = _settings.SoftwareId,
                CompanyId = _settings.Organization.TaxNumber,
                CompanyBu = _settings.Organization.AdditionalTaxNumber,
                From = request.DateFrom.ToIso8601String(),
                To = request.DateTo.ToIso8601String()
            };

            return JsonConvert.SerializeObject(
                merRequest,
                Formatting.None);
        }


        /// <summary>
        /// Looks up one outgoing document by supplier invoice number and year instead of by date
        /// range. From and To are left unset.
        /// </summary>
        public string BuildQueryDocumentProcessStatusOutbox(string invoiceNumber, int invoiceYear)
        {
            var merRequest = new MerQueryProcessStatusOutboxRequest
            {
                Username = _settings.Authentication.Username,
                Password = _settings.Authentication.Password,
                SoftwareId = _settings.SoftwareId,
                CompanyId = _settings.Organization.TaxNumber,
                CompanyBu = _settings.Organization.AdditionalTaxNumber,
                InvoiceNumber = invoiceNumber,
                InvoiceYear = invoiceYear
            };
            return JsonConvert.SerializeObject(
                        merRequest,
                        Formatting.None);
        }

        /// <summary>
        /// Date-range form of the outbox process-status query. It uses the same ISO 8601 formatting
        /// as the other range queries, so all range requests share one date format.
        /// </summary>
        public string BuildQueryDocumentProcessStatusOutbox(QueryOutboxRequest request)
        {
            var merRequest = new MerQueryProcessStatusOutboxRequest
            {
                Username = _settings.Authentication.Username,
                Password = _settings.Authentication.Password,
                SoftwareId = _settings.SoftwareId,
                CompanyId = _settings.Organization.TaxNumber,
                CompanyBu = _settings.Organization.AdditionalTaxNumber,
                From = request.DateFrom.ToIso8601String(),
                To = request.DateTo.ToIso8601String()
            };

            return JsonConvert.SerializeObject(
                    merRequest,
                    Formatting.None);
        }


        /// <summary>
        /// Inbox counterpart of the number-and-year lookup. Initializer order has no effect on the
        /// JSON: Newtonsoft writes properties in the request class's own member order.
        /// </summary>
        public string BuildQueryDocumentProcessStatusInbox(string invoiceNumber, int invoiceYear)
        {
            var merRequest = new MerQueryProcessStatusInboxRequest
            {
                Username = _settings.Authentication.Username,
                Password = _settings.Authentication.Password,
                SoftwareId = _settings.SoftwareId,
                CompanyId = _settings.Organization.TaxNumber,
                CompanyBu = _settings.Organization.AdditionalTaxNumber,
                InvoiceYear = invoiceYear,
                InvoiceNumber = invoiceNumber
            };
            return JsonConvert.SerializeObject(
                        merRequest,
                        Formatting.None);
        }

        /// <summary>
        /// Maps a list reply of outgoing documents to OutboxDocumentListItem objects, one per
        /// element and in reply order. A null or empty list gives an empty result, not an error. No
        /// status is decoded: DocumentStatus is always Undefined, and StatusId is kept only as text
        /// in ProviderStatusId.
        /// </summary>
        public List<OutboxDocumentListItem> ProcessQueryOutboxRequest(string jsonResult)
        {
            // Created before the try block, so a successful parse with no elements still returns a
            // non-null, empty list.
            var response = new List<OutboxDocumentListItem>();

            // Error pattern shared by every Process method. A false parse result becomes a
            // FiscalizationException carrying the parser's errors. A FiscalizationException from
            // any step passes through unchanged. Any other exception raised inside the try, from
            // parsing or mapping, is wrapped as InvalidResponse.
            try
            {
                if (jsonResult.TryParseApiResponse(out List<MerQueryOutboxResponse> apiResponse, out List<FiscalizationError> errors))
                {
                    // A successful parse is still checked for null, and null is treated the same
                    // as an empty list.
                    if (apiResponse != null && apiResponse.Any())
                    {
                        foreach (var item in apiResponse)
                        {
                            // DocumentDate falls back to DateTime.MinValue when Created is missing
                            // or cannot be parsed, so MinValue here means there was no usable
                            // Created value. DocumentIssueDate is nullable and stays null in the
                            // same case.
                            var documentListItem = new OutboxDocumentListItem
                            {
                                DocumentId = item.ElectronicId,
                                BuyerId = item.RecipientBusinessNumber,
                                BuyerAdditionalId = item.RecipientBusinessUnit,
                                BuyerRegistrationName = item.RecipientBusinessName,
                                SupplierDocumentId = item.DocumentNr,

                                ProviderStatusId = item.StatusId.ToString(),
                                ProviderStatusName = item.StatusName,

                                Note = item.RejectReason,

                                DocumentDate = item.Created.TryParseToDateTime() ?? DateTime.MinValue,

                                DocumentIssueDate = item.IssueDate.TryParseToDateTime(),
                            };
                            // Only the exact type id "381" marks a credit note. Any other id,
                            // including null or a padded variant such as " 381", is treated as an
                            // invoice.
                            if (item.DocumentTypeId == "381")
                            {
                                documentListItem.DocumentType = DocumentTypeEnum.CreditNote;
                            }
                            else
                            {
                                documentListItem.DocumentType = DocumentTypeEnum.Invoice;
                            }                            

                            // This parser reads no process status, so DocumentStatus is forced to
                            // Undefined and ElectronicDocumentStatus is never assigned.
                            documentListItem.DocumentStatus = DocumentStatusEnum.Undefined;

                            response.Add(documentListItem);
                        }
                    }
                }
                else
                {
                    // Reached when TryParseApiResponse returns false. Its error list is passed on
                    // unchanged.
                    throw new FiscalizationException(errors);
                }
            }
            catch (FiscalizationException fex)
            {
                // Rethrown as is, so the catch-all below does not wrap an existing fiscalization
                // error in a generic InvalidResponse error.
                throw fex;
            }
            catch (Exception ex)
            {
                // Any other failure becomes a single InvalidResponse error. Its description embeds
                // the full exception text, stack trace included, so the underlying cause reaches
                // whoever logs it.
                throw new FiscalizationException(new FiscalizationError("InvalidResponse",
                    $"Failed to deserialize response from Moj e-Račun. Ex: {ex}"));
            }

            // Reached only on success; every failure leaves through a throw above.
            return response;
        }


        /// <summary>
        /// Maps an outgoing process-status reply and decodes status in two layers. First,
        /// DocumentProcessStatusId, when present, sets DocumentStatus and
        /// IsDocumentStatusSpecified. Then ElectronicDocumentStatus is derived from that
        /// DocumentStatus or, if it is still Undefined, from the provider's StatusId. Each reply
        /// element gives one item in reply order, and a null or empty reply gives an empty list.
        /// </summary>
        public List<OutboxDocumentListItem> ProcessQueryDocumentProcessStatusOutbox(string jsonResult)
        {
            var response = new List<OutboxDocumentListItem>();

            try
            {
                if (jsonResult.TryParseApiResponse(out List<MerQueryProcessStatusOutboxResponse> apiResponse, out List<FiscalizationError> errors))
                {
                    if (apiResponse != null && apiResponse.Any())
                    {
                        foreach (var item in apiResponse)
                        {
                            // ElectronicId is read through ?., so a missing id becomes a null
                            // DocumentId instead of throwing. StatusId is copied as a string, and
                            // the fallback switch below compares it against literal codes.
                            var documentListItem = new OutboxDocumentListItem
                            {
                                DocumentId = item.ElectronicId?.ToString(),

                                BuyerId = item.ReceiverBusinessNumber,
                                BuyerAdditionalId = item.ReceiverBusinessUnit,
                                BuyerRegistrationName = item.ReceiverBusinessName,

                                SupplierDocumentId = item.DocumentNr,

                                ProviderStatusId = item.StatusId,
                                ProviderStatusName = item.StatusName,

                                Note = item.RejectReason,

                                DocumentDate = item.Created.TryParseToDateTime() ?? DateTime.MinValue,

                                DocumentIssueDate = item.IssueDate.TryParseToDateTime(),
                            };
                            // Same credit-note rule as the outbox list parser: only "381" gives
                            // CreditNote, anything else gives Invoice.
                            if (item.DocumentTypeId == "381")
                            {
                                documentListItem.DocumentType = DocumentTypeEnum.CreditNote;
                            }
                            else
                            {
                                documentListItem.DocumentType = DocumentTypeEnum.Invoice;
                            }
                            
                            // Note already holds RejectReason from the initializer, so the effect
                            // of this branch is to clear IsDocumentReasonCodeSpecified whenever a
                            // reject reason is present.
                            if (item.RejectReason != null)
                            {
                                documentListItem.Note = item.RejectReason;
                                documentListItem.IsDocumentReasonCodeSpecified = false;
                            }

                            // When DocumentProcessStatusId is null, this switch is skipped and
                            // DocumentStatus keeps the value the item was constructed with. The
                            // Undefined check below then decides whether the StatusId fallback
                            // runs.
                            if (item.DocumentProcessStatusId != null)
                            {
                                switch (item.DocumentProcessStatusId)
                                {
                                    // Codes are compared as exact strings. Only "0" to "4" and
                                    // "99" are recognised, so "00" or " 1" falls to the default
                                    // branch.
                                    case ("0"):
                                        documentListItem.DocumentStatus = DocumentStatusEnum.Approved;
                                        documentListItem.IsDocumentStatusSpecified = true;
                                        break;
                                    case ("1"):
                                        documentListItem.DocumentStatus = DocumentStatusEnum.Rejected;
                                        documentListItem.IsDocumentStatusSpecified = true;
                                        break;
                                    case ("2"):
                                        documentListItem.DocumentStatus = DocumentStatusEnum.PaymentFulfilled;
                                        documentListItem.IsDocumentStatusSpecified = true;
                                        break;
                                    case ("3"):
                                        documentListItem.DocumentStatus = DocumentStatusEnum.PaymentPartiallyFulfilled;
                                        documentListItem.IsDocumentStatusSpecified = true;
                                        break;
                                    case ("4"):
                                        documentListItem.DocumentStatus = DocumentStatusEnum.ReceivingConfirmed;
                                        documentListItem.IsDocumentStatusSpecified = true;
                                        break;
                                    case ("99"):
                                        documentListItem.DocumentStatus = DocumentStatusEnum.Received;
                                        documentListItem.IsDocumentStatusSpecified = true;
                                        break;
                                    // An unknown code clears IsDocumentStatusSpecified and leaves
                                    // DocumentStatus Undefined, which sends the item to the
                                    // StatusId fallback. Example: DocumentProcessStatusId "7" with
                                    // StatusId "45" ends with DocumentStatus Undefined and
                                    // ElectronicDocumentStatus Rejected.
                                    default:
                                        documentListItem.DocumentStatus = DocumentStatusEnum.Undefined;
                                        documentListItem.IsDocumentStatusSpecified = false;
                                        break;
                                }
                            }

                            // Fallback layer: with no usable process status, the electronic status
                            // comes from the provider's StatusId instead.
                            if (documentListItem.DocumentStatus == DocumentStatusEnum.Undefined)
                            {
                                if (documentListItem.ProviderStatusId != null)
                                {
                                    // Six codes are mapped: "20" and "30" both give Sent, "45" and
                                    // "50" both give Rejected, "40" gives Received and "70" gives
                                    // Undeliverable. The switch has no default, so any other
                                    // StatusId leaves ElectronicDocumentStatus at the value the
                                    // item already holds.
                                    switch (documentListItem.ProviderStatusId)
                                    {
                                        case ("20"):
                                            documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Sent;
                                            break;
                                        case ("30"):
                                            documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Sent;
                                            break;
                                        case ("40"):
                                            documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Received;
                                            break;
                                        case ("45"):
                                            documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Rejected;
                                            break;
                                        case ("50"):
                                            documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Rejected;
                                            break;
                                        case ("70"):
                                            // "70" is mapped only for outgoing documents; the
                                            // inbox version of this switch has no case for it.
                                            documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Undeliverable;
                                            break;
                                        
                                    }
                                }
                                else
                                {
                                    // A null StatusId sets Undefined explicitly, whereas an
                                    // unmatched StatusId leaves the field untouched.
                                    documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Undefined;
                                }

                            }
                            else
                            {
                                // Primary layer: a decoded DocumentStatus decides the electronic
                                // status. Approved, Received and ReceivingConfirmed all collapse
                                // to Received, and both payment statuses collapse to Paid.
                                // Example: DocumentProcessStatusId "3" gives
                                // PaymentPartiallyFulfilled above and Paid here.
                                switch (documentListItem.DocumentStatus)
                                {
                                    case (DocumentStatusEnum.Approved):
                                        documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Received;
                                        break;
                                    case (DocumentStatusEnum.Rejected):
                                        documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Rejected;
                                        break;
                                    case (DocumentStatusEnum.Received):
                                        documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Received;
                                        break;
                                    case (DocumentStatusEnum.ReceivingConfirmed):
                                        documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Received;
                                        break;
                                    case (DocumentStatusEnum.PaymentFulfilled):
                                        documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Paid;
                                        break;
                                    case (DocumentStatusEnum.PaymentPartiallyFulfilled):
                                        documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Paid;
                                        break;
                                    // Any other DocumentStatus value leaves
                                    // ElectronicDocumentStatus as it is.
                                    default:
                                        break;
                                }
                            }

                            response.Add(documentListItem);
                        }
                    }
                }
                else
                {
                    throw new FiscalizationException(errors);
                }
            }
            catch (FiscalizationException fex)
            {
                throw fex;
            }
            catch (Exception ex)
            {
                throw new FiscalizationException(new FiscalizationError("InvalidResponse",
                    $"Failed to deserialize response from Moj e-Račun. Ex: {ex}"));
            }
            return response;
        }

        /// <summary>
        /// Builds one process-status query per document identifier, keyed by the identifier string
        /// exactly as the caller gave it, so replies can be matched back. Example: ["101", "102"]
        /// gives two entries whose JSON differs only in ElectronicId. The first identifier that
        /// fails to parse as an Int32 aborts the whole call with InvalidDocumentIdentifier, and no
        /// partial dictionary is returned.
        /// </summary>
        public Dictionary<string, string> BuildFetchDocumentStatusesRequest(FetchDocumentStatusesRequest request)
        {
            var requests = new Dictionary<string, string>();
            // DocumentIdentifiers is enumerated directly, so a null collection throws
            // NullReferenceException and an empty one returns an empty dictionary.
            foreach (var documentIdentifier in request.DocumentIdentifiers)
            {
                // int.TryParse with default styles accepts surrounding whitespace and a leading
                // sign. It rejects decimals and values outside the Int32 range, such as
                // "3000000000".
                if (!int.TryParse(documentIdentifier, out int elId))
                {
                    throw new FiscalizationException(new FiscalizationError("InvalidDocumentIdentifier", "Document identifier must be a valid integer representing ElectronicId."));
                }

                // ElectronicId receives the parsed integer, while the dictionary key keeps the
                // original string, so " 101" is sent as 101 but keyed as " 101".
                var merRequest = new MerQueryProcessStatusOutboxRequest
                {
                    Username = _settings.Authentication.Username,
                    Password = _settings.Authentication.Password,
                    SoftwareId = _settings.SoftwareId,
                    CompanyId = _settings.Organization.TaxNumber,
                    CompanyBu = _settings.Organization.AdditionalTaxNumber,
                    ElectronicId = elId
                };

                var json = JsonConvert.SerializeObject(
                    merRequest,
                    Formatting.None);

                // Dictionary.Add throws ArgumentException for a repeated identifier, so duplicate
                // input fails the call instead of being merged. This sits outside any try block,
                // so that exception is not converted into a FiscalizationException.
                requests.Add(documentIdentifier, json);
            }

            return requests;
        }

        /// <summary>
        /// Embeds the whole outgoing document as an XML string in the File field of the JSON body,
        /// so the document travels as text inside the request and not as a separate payload.
        /// </summary>
        public string BuildSendOutgoingDocumentRequest(SendOutgoingDocumentRequest request)
        {
            var xml = request.Document.SerializeToXmlString();
            var merRequest = new MerSendDocumentRequest
            {
                Username = _settings.Authentication.Username,
                Password = _settings.Authentication.Password,
                SoftwareId = _settings.SoftwareId,
                CompanyId = _settings.Organization.TaxNumber,
                CompanyBu = _settings.Organization.AdditionalTaxNumber,
                File = xml
            };
            return JsonConvert.SerializeObject(
                    merRequest,
                    Formatting.None);
        }

        /// <summary>
        /// Returns the parsed send reply, but treats an ElectronicId of 0 as a failed send even
        /// when parsing succeeded. In that case the raw reply text goes into a DocumentNotSent
        /// error, so the caller sees exactly what the provider answered.
        /// </summary>
        public MerSendDocumentResponse ProcessSendOutgoingDocumentResponse(string jsonResult)
        {
            try
            {
                if (jsonResult.TryParseApiResponse(out MerSendDocumentResponse apiResponse, out List<FiscalizationError> errors))
                {
                    // apiResponse is dereferenced without a null check. A null result raises
                    // NullReferenceException, which the general catch turns into InvalidResponse.
                    if(apiResponse.ElectronicId == 0)
                    {
                        throw new FiscalizationException(new FiscalizationError("DocumentNotSent", $"Pogreška: {jsonResult}"));
                    }
                    return apiResponse;
                }

                // The parser reported failure, and its error list becomes the exception.
                throw new FiscalizationException(errors);
            }
            catch (FiscalizationException fex)
            {
                throw fex;
            }
            catch (Exception ex)
            {
                throw new FiscalizationException(new FiscalizationError("InvalidResponse",
                    $"Failed to deserialize response from Moj e-Račun. Ex: {ex}"));
            }
        }

        /// <summary>
        /// Builds a fetch request for one outgoing document by its provider ElectronicId. A
        /// non-numeric or out-of-range identifier throws InvalidDocumentIdentifier before any JSON
        /// is built.
        /// </summary>
        public string BuildElectronicDocumentRequest(GetOutgoingDocumentRequest request)
        {
            if (!int.TryParse(request.DocumentIdentifier, out int elId))
            {
                throw new FiscalizationException(new FiscalizationError("InvalidDocumentIdentifier", "Document identifier must be a valid integer representing ElectronicId."));
            }
            var merRequest = new MerGetDocumentRequest
            {
                Username = _settings.Authentication.Username,
                Password = _settings.Authentication.Password,
                SoftwareId = _settings.SoftwareId,
                CompanyId = _settings.Organization.TaxNumber,
                CompanyBu = _settings.Organization.AdditionalTaxNumber,
                ElectronicId = elId
            };

            return JsonConvert.SerializeObject(
                merRequest,
                Formatting.None);
        }

        /// <summary>
        /// Incoming-document overload. It builds the same MerGetDocumentRequest with the same Int32
        /// check, so the two overloads differ only in the input model they accept.
        /// </summary>
        public string BuildElectronicDocumentRequest(GetIncomingDocumentRequest request)
        {
            if (!int.TryParse(request.DocumentIdentifier, out int elId))
            {
                throw new FiscalizationException(new FiscalizationError("InvalidDocumentIdentifier", "Document identifier must be a valid integer representing ElectronicId."));
            }
            var merRequest = new MerGetDocumentRequest
            {
                Username = _settings.Authentication.Username,
                Password = _settings.Authentication.Password,
                CompanyId = _settings.Organization.TaxNumber,
                SoftwareId = _settings.SoftwareId,
                CompanyBu = _settings.Organization.AdditionalTaxNumber,
                ElectronicId = elId
            };

            return JsonConvert.SerializeObject(
                merRequest,
                Formatting.None);
        }

        /// <summary>
        /// Date-range inbox listing query with its own request type. Unlike the process-status
        /// queries, it has no number-and-year form.
        /// </summary>
        public string BuildQueryInboxRequest(QueryInboxRequest request)
        {
            var merRequest = new MerQueryInboxRequest
            {
                Username = _settings.Authentication.Username,
                Password = _settings.Authentication.Password,
                CompanyId = _settings.Organization.TaxNumber,
                CompanyBu = _settings.Organization.AdditionalTaxNumber,
                SoftwareId = _settings.SoftwareId,
                From = request.DateFrom.ToIso8601String(),
                To = request.DateTo.ToIso8601String(),
            };

            return JsonConvert.SerializeObject(
                merRequest,
                Formatting.None);
        }

        /// <summary>
        /// Maps an incoming process-status reply with the same two-layer decoding as the outbox
        /// version, with three differences. Status "99" also sets IsNewDocument. StatusId "70" has
        /// no mapping. Both payment statuses give Received instead of Paid.
        /// </summary>
        public List<InboxDocumentListItem> ProcessQueryDocumentProcessStatusInbox(string jsonResult)
        {
            var response = new List<InboxDocumentListItem>();

            try
            {
                if (jsonResult.TryParseApiResponse(out List<MerQueryProcessStatusInboxResponse> apiResponse, out List<FiscalizationError> errors))
                {
                    if (apiResponse != null && apiResponse.Any())
                    {
                        foreach (var item in apiResponse)
                        {
                            // The supplier fields take the sender's business number, unit and
                            // name, because in this reply the other party is the sender.
                            var documentListItem = new InboxDocumentListItem
                            {
                                DocumentId = item.ElectronicId?.ToString(),

                                SupplierId = item.SenderBusinessNumber,
                                SupplierAdditionalId = item.SenderBusinessUnit,
                                SupplierRegistrationName = item.SenderBusinessName,
                                SupplierDocumentId = item.DocumentNr,

                                ProviderStatusId = item.StatusId,
                                ProviderStatusName = item.StatusName,

                                Note = item.RejectReason,

                                DocumentDate = item.Created.TryParseToDateTime() ?? DateTime.MinValue,

                                DocumentIssueDate = item.IssueDate.TryParseToDateTime(),
                            };

                            // Same credit-note rule as the other parsers.
                            if(item.DocumentTypeId == "381")
                            {
                                documentListItem.DocumentType = DocumentTypeEnum.CreditNote;
                            }
                            else
                            {
                                documentListItem.DocumentType = DocumentTypeEnum.Invoice;
                            }                          

                            // As in the outbox parser, this only clears
                            // IsDocumentReasonCodeSpecified; Note already holds the reason.
                            if (item.RejectReason != null)
                            {
                                documentListItem.Note = item.RejectReason;
                                documentListItem.IsDocumentReasonCodeSpecified = false;
                            }

                            if (item.DocumentProcessStatusId != null)
                            {
                                switch (item.DocumentProcessStatusId)
                                {
                                    case ("0"):
                                        documentListItem.DocumentStatus = DocumentStatusEnum.Approved;
                                        documentListItem.IsDocumentStatusSpecified = true;
                                        break;
                                    case ("1"):
                                        documentListItem.DocumentStatus = DocumentStatusEnum.Rejected;
                                        documentListItem.IsDocumentStatusSpecified = true;
                                        break;
                                    case ("2"):
                                        documentListItem.DocumentStatus = DocumentStatusEnum.PaymentFulfilled;
                                        documentListItem.IsDocumentStatusSpecified = true;
                                        break;
                                    case ("3"):
                                        documentListItem.DocumentStatus = DocumentStatusEnum.PaymentPartiallyFulfilled;
                                        documentListItem.IsDocumentStatusSpecified = true;
                                        break;
                                    case ("4"):
                                        documentListItem.DocumentStatus = DocumentStatusEnum.ReceivingConfirmed;
                                        documentListItem.IsDocumentStatusSpecified = true;
                                        break;
                                    case ("99"):
                                        documentListItem.DocumentStatus = DocumentStatusEnum.Received;
                                        documentListItem.IsDocumentStatusSpecified = true;
                                        // Only this parser sets IsNewDocument, and only for code
                                        // "99". Every other code leaves it as constructed.
                                        documentListItem.IsNewDocument = true;
                                        break;
                                    default:
                                        documentListItem.DocumentStatus = DocumentStatusEnum.Undefined;
                                        documentListItem.IsDocumentStatusSpecified = false;
                                        break;
                                }
                            }

                            // Same StatusId fallback as the outbox parser. Unmatched values, "70"
                            // included, leave ElectronicDocumentStatus unchanged.
                            if (documentListItem.DocumentStatus == DocumentStatusEnum.Undefined)
                            {
                                if (documentListItem.ProviderStatusId != null)
                                {
                                    switch (documentListItem.ProviderStatusId)
                                    {
                                        case ("20"):
                                            documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Sent;
                                            break;
                                        case ("30"):
                                            documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Sent;
                                            break;
                                        case ("40"):
                                            documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Received;
                                            break;
                                        case ("45"):
                                            documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Rejected;
                                            break;
                                        case ("50"):
                                            documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Rejected;
                                            break;
                                    }
                                }
                                else
                                {
                                    documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Undefined;
                                }

                            }
                            else
                            {
                                // Every decoded DocumentStatus except Rejected maps to Received
                                // here, the payment statuses included.
                                switch (documentListItem.DocumentStatus)
                                {
                                    case (DocumentStatusEnum.Approved):
                                        documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Received;
                                        break;
                                    case (DocumentStatusEnum.Rejected):
                                        documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Rejected;
                                        break;
                                    case (DocumentStatusEnum.Received):
                                        documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Received;
                                        break;
                                    case (DocumentStatusEnum.ReceivingConfirmed):
                                        documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Received;
                                        break;
                                    case (DocumentStatusEnum.PaymentFulfilled):
                                        documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Received;
                                        break;
                                    case (DocumentStatusEnum.PaymentPartiallyFulfilled):
                                        documentListItem.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Received;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            response.Add(documentListItem);
                        }
                    }
                }
                else
                {
                    throw new FiscalizationException(errors);
                }
            }
            catch (FiscalizationException fex)
            {
                throw fex;
            }
            catch (Exception ex)
            {
                throw new FiscalizationException(new FiscalizationError("InvalidResponse",
                    $"Failed to deserialize response from Moj e-Račun. Ex: {ex}"));
            }

            return response;
        }


        /// <summary>
        /// Maps the plain inbox listing reply without reading any status code, date or note. Every
        /// item gets DocumentStatus Undefined, all three Is...Specified flags false, and Currency
        /// fixed to "EUR" whatever the reply contains. DocumentId is assigned directly, without the
        /// ?.ToString used by the process-status parsers.
        /// </summary>
        public List<InboxDocumentListItem> ProcessQueryInboxResponse(string jsonResult)
        {
            var response = new List<InboxDocumentListItem>();

            try
            {
                if (jsonResult.TryParseApiResponse(out List<MerQueryInboxResponse> apiResponse, out List<FiscalizationError> errors))
                {
                    if (apiResponse != null && apiResponse.Any())
                    {
                        foreach (var item in apiResponse)
                        {
                            var documentListItem = new InboxDocumentListItem
                            {
                                DocumentId = item.ElectronicId,

                                SupplierId = item.SenderBusinessNumber,
                                SupplierAdditionalId = item.SenderBusinessUnit,
                                SupplierRegistrationName = item.SenderBusinessName,
                                SupplierDocumentId = item.DocumentNr,

                                ProviderStatusId = item.StatusId,
                                ProviderStatusName = item.StatusName,

                                Currency = "EUR",

                                IsDocumentReasonCodeSpecified = false,
                                IsDocumentStatusSpecified = false,
                                IsPayableAmountSpecified = false,

                            };

                            if (item.DocumentTypeId == "381")
                            {
                                documentListItem.DocumentType = DocumentTypeEnum.CreditNote;
                            }
                            else
                            {
                                documentListItem.DocumentType = DocumentTypeEnum.Invoice;
                            }
                            // Forced to Undefined, because a listing item carries no decoded
                            // process status.
                            documentListItem.DocumentStatus = DocumentStatusEnum.Undefined;

                            response.Add(documentListItem);
                        }
                    }
                }
                else
                {
                    throw new FiscalizationException(errors);
                }
            }
            catch (FiscalizationException fex)
            {
                throw fex;
            }
            catch (Exception ex)
            {
                throw new FiscalizationException(new FiscalizationError("InvalidResponse",
                    $"Failed to deserialize response from Moj e-Račun. Ex: {ex}"));
            }

            return response;
        }

        /// <summary>
        /// Builds a payment notice. Unlike most single-document builders, the identifier is sent as
        /// given, with no Int32 check. Amount and method are copied unchanged, and only PaymentDate
        /// is reformatted to ISO 8601.
        /// </summary>
        public string BuildMarkAsPaidRequest(MarkInvoiceAsPaidRequest request)
        {
            var merRequest = new MerMarkPaidRequest
            {
                Username = _settings.Authentication.Username,
                Password = _settings.Authentication.Password,
                CompanyId = _settings.Organization.TaxNumber,
                CompanyBu = _settings.Organization.AdditionalTaxNumber,
                ElectronicID = request.DocumentIdentifier,
                PaymentAmount = request.PaidAmount,
                SoftwareId = _settings.SoftwareId,
                PaymentDate = request.PaymentDate.ToIso8601String(),
                PaymentMethod = request.PaymentMethod
            };

            return JsonConvert.SerializeObject(
                merRequest,
                Formatting.None);
        }

        /// <summary>
        /// Returns the parsed reply without inspecting its content; only a failed parse or an
        /// exception produces an error.
        /// </summary>
        public MerMarkAsPaidResponse ProcessMarkAsPaidResponse(string jsonResult)
        {
            try
            {
                if (jsonResult.TryParseApiResponse(out MerMarkAsPaidResponse apiResponse, out List<FiscalizationError> errors))
                {
                    return apiResponse;
                }

                throw new FiscalizationException(errors);
            }
            catch (FiscalizationException fex)
            {
                throw fex;
            }
            catch (Exception ex)
            {
                throw new FiscalizationException(new FiscalizationError("InvalidResponse",
                    $"Failed to deserialize response from Moj e-Račun. Ex: {ex}"));
            }
        }

        /// <summary>
        /// Builds a process-status change for an incoming document. The identifier must parse as an
        /// Int32, and the requested DocumentStatus is encoded with the inverse of the table the
        /// process-status parsers decode. Example: ReceivingConfirmed is sent as 4, and "4" decodes
        /// back to ReceivingConfirmed.
        /// </summary>
        public string BuildChangeIncomingDocumentStatusRequest(ChangeIncomingDocumentStatusRequest request)
        {
            // Starts at 0, so a DocumentStatus with no case below, such as Undefined, is sent as
            // 0, the same code as Approved.
            int statusId = 0;
            if (!int.TryParse(request.DocumentIdentifier, out int elId))
            {
                throw new FiscalizationException(new FiscalizationError("InvalidDocumentIdentifier", "Document identifier must be a valid integer representing ElectronicId."));
            }

            switch (request.UpdatedDocumentStatus)
            {
                case DocumentStatusEnum.Received:
                    statusId = 99;
                    break;
                case DocumentStatusEnum.ReceivingConfirmed:
                    statusId = 4;
                    break;
                case DocumentStatusEnum.Approved:
                    statusId = 0;
                    break;
                case DocumentStatusEnum.Rejected:
                    statusId = 1;
                    break;
                case DocumentStatusEnum.PaymentFulfilled:
                    statusId = 2;
                    break;
                case DocumentStatusEnum.PaymentPartiallyFulfilled:
                    statusId = 3;
                    break;
            }

            // ReasonCode is sent as RejectReason for every target status, not only Rejected.
            var merRequest = new MerUpdateDokumentProcessStatusRequest
            {
                Username = _settings.Authentication.Username,
                Password = _settings.Authentication.Password,
                SoftwareId = _settings.SoftwareId,
                CompanyId = _settings.Organization.TaxNumber,
                CompanyBu = _settings.Organization.AdditionalTaxNumber,
                ElectronicId = elId,
                StatusId = statusId,
                RejectReason = request.ReasonCode
            };

            return JsonConvert.SerializeObject(
                merRequest,
                Formatting.None);
        }

        /// <summary>
        /// Returns the parsed status-change reply unchanged.
        /// </summary>
        public MerUpdateDokumentProcessStatusResponse ProcessChangeIncomingDocumentStatus(string jsonResult)
        {
            try
            {
                if (jsonResult.TryParseApiResponse(out MerUpdateDokumentProcessStatusResponse apiResponse, out List<FiscalizationError> errors))
                {
                    return apiResponse;
                }

                throw new FiscalizationException(errors);
            }
            catch (FiscalizationException fex)
            {
                throw fex;
            }
            catch (Exception ex)
            {
                throw new FiscalizationException(new FiscalizationError("InvalidResponse",
                    $"Failed to deserialize response from Moj e-Račun. Ex: {ex}"));
            }
        }

        /// <summary>
        /// Builds a rejection request from the same input type as the status change, but it ignores
        /// UpdatedDocumentStatus. The identifier is passed as a string with no Int32 check.
        /// StatusChangeDate is sent in ISO 8601 as RejectionDate. ReasonCode and Note fill separate
        /// reason-type and description fields.
        /// </summary>
        public string BuildRejectDocumentRequest(ChangeIncomingDocumentStatusRequest request)
        {
            var merRequest = new MerRejectDocumentRequest
            {
                Username = _settings.Authentication.Username,
                Password = _settings.Authentication.Password,
                SoftwareId = _settings.SoftwareId,
                CompanyId = _settings.Organization.TaxNumber,
                CompanyBu = _settings.Organization.AdditionalTaxNumber,
                ElectronicID = request.DocumentIdentifier,
                RejectionDate = request.StatusChangeDate.ToIso8601String(),
                RejectionReasonType = request.ReasonCode,
                RejectionReasonDescription = request.Note
            };

            return JsonConvert.SerializeObject(
                merRequest,
                Formatting.None);
        }

        /// <summary>
        /// Returns the parsed rejection reply unchanged.
        /// </summary>
        public MerRejectDocumentResponse ProcessRejectDocumentResponse(string jsonResult)
        {
            try
            {
                if (jsonResult.TryParseApiResponse(out MerRejectDocumentResponse apiResponse, out List<FiscalizationError> errors))
                {
                    return apiResponse;
                }

                throw new FiscalizationException(errors);
            }
            catch (FiscalizationException fex)
            {
                throw fex;
            }
            catch (Exception ex)
            {
                throw new FiscalizationException(new FiscalizationError("InvalidResponse",
                    $"Failed to deserialize response from Moj e-Račun. Ex: {ex}"));
            }
        }


        /// <summary>
        /// The body carries just the credentials, the software id and the company numbers.
        /// </summary>
        public string BuildNotifyImportRequest(NotifyImportRequest request)
        {
            var merRequest = new MerNotifyImportRequest
            {
                Username = _settings.Authentication.Username,
                Password = _settings.Authentication.Password,
                SoftwareId = _settings.SoftwareId,
                CompanyId = _settings.Organization.TaxNumber,
                CompanyBu = _settings.Organization.AdditionalTaxNumber
            };

            return JsonConvert.SerializeObject(
                merRequest,
                Formatting.None);
        }

        /// <summary>
        /// Returns the parsed import-notification reply unchanged.
        /// </summary>
        public MerNotifyImportResponse ProcessNotifyImportResponse(string jsonResult)
        {
            try
            {
                if (jsonResult.TryParseApiResponse(out MerNotifyImportResponse apiResponse, out List<FiscalizationError> errors))
                {
                    return apiResponse;
                }

                throw new FiscalizationException(errors);
            }
            catch (FiscalizationException fex)
            {
                throw fex;
            }
            catch (Exception ex)
            {
                throw new FiscalizationException(new FiscalizationError("InvalidResponse",
                    $"Failed to deserialize response from Moj e-Račun. Ex: {ex}"));
            }
        }

        /// <summary>
        /// Builds an identifier check: the caller's VatNumber is sent as the identifier value, with
        /// the identifier type fixed to "0".
        /// </summary>
        public string BuildCheckIdentifierRequest(CheckAmsStatusRequest request)
        {
            var merRequest = new MerCheckIdentifierRequest
            {
                Username = _settings.Authentication.Username,
                Password = _settings.Authentication.Password,
                SoftwareId = _settings.SoftwareId,
                CompanyId = _settings.Organization.TaxNumber,
                CompanyBu = _settings.Organization.AdditionalTaxNumber,
                IdentifierType = "0", // OIB
                IdentifierValue = request.VatNumber
            };

            return JsonConvert.SerializeObject(
                merRequest,
                Formatting.None);
        }

        /// <summary>
        /// Returns the parsed identifier-check reply as is; the caller interprets its content.
        /// </summary>
        public MerCheckIdentifierResponse ProcessCheckIdentifierResponse(string jsonResult)
        {
            try
            {
                if (jsonResult.TryParseApiResponse(out MerCheckIdentifierResponse apiResponse, out List<FiscalizationError> errors))
                {                    
                    return apiResponse;
                }

                throw new FiscalizationException(errors);
            }
            catch (FiscalizationException fex)
            {
                throw fex;
            }
            catch (Exception ex)
            {
                throw new FiscalizationException(new FiscalizationError("InvalidResponse",
                    $"Failed to deserialize response from Moj e-Račun. Ex: {ex}"));
            }
        }

        /// <summary>
        /// Builds a fiscalization-status query for an incoming document. DocumentIdentifier is sent
        /// as ElectronicId without Int32 parsing. The reply type matches what
        /// FillGetIncomingDocumentStatusResponse takes.
        /// </summary>
        public string BuildGetIncomingDocumentStatusRequest(GetIncomingDocumentFiskStatusRequest request)
        {
            var merRequest = new MerFiscalizationQueryRequest
            {
                Username = _settings.Authentication.Username,
                Password = _settings.Authentication.Password,
                CompanyId = _settings.Organization.TaxNumber,
                CompanyBu = _settings.Organization.AdditionalTaxNumber,
                ElectronicId = request.DocumentIdentifier,
                SoftwareId = _settings.SoftwareId
            };

            return JsonConvert.SerializeObject(
                merRequest,
                Formatting.None);
        }

        /// <summary>
        /// Returns the parsed list unchanged. The Fill methods search it by ElectronicID and
        /// ChannelType and handle a null list themselves.
        /// </summary>
        public List<MerFiscalizationQueryResponseItem> ProcessGetIncomingDocumentStatusResponse(string jsonResult)
        {
            try
            {
                if (jsonResult.TryParseApiResponse(out List<MerFiscalizationQueryResponseItem> apiResponse, out List<FiscalizationError> errors))
                {
                    return apiResponse;
                }

                throw new FiscalizationException(errors);
            }
            catch (FiscalizationException fex)
            {
                throw fex;
            }
            catch (Exception ex)
            {
                throw new FiscalizationException(new FiscalizationError("InvalidResponse",
                    $"Failed to deserialize response from Moj e-Račun. Ex: {ex}"));
            }
        }

        /// <summary>
        /// Outgoing counterpart of the fiscalization-status query. It builds the same
        /// MerFiscalizationQueryRequest, so the two builders differ only in which request model
        /// supplies the identifier.
        /// </summary>
        public string BuildGetOutcomingDocumentStatusRequest(GetOutgoingDocumentFiskStatusRequest request)
        {
            var merRequest = new MerFiscalizationQueryRequest
            {
                Username = _settings.Authentication.Username,
                Password = _settings.Authentication.Password,
                CompanyId = _settings.Organization.TaxNumber,
                CompanyBu = _settings.Organization.AdditionalTaxNumber,
                SoftwareId = _settings.SoftwareId,
                ElectronicId = request.DocumentIdentifier
            };

            return JsonConvert.SerializeObject(
                merRequest,
                Formatting.None);
        }

        /// <summary>
        /// Same parsing as the incoming version; the reply shape is identical.
        /// </summary>
        public List<MerFiscalizationQueryResponseItem> ProcessGetOutcomingDocumentStatusResponse(string jsonResult)
        {
            try
            {
                if (jsonResult.TryParseApiResponse(out List<MerFiscalizationQueryResponseItem> apiResponse, out List<FiscalizationError> errors))
                {
                    return apiResponse;
                }

                throw new FiscalizationException(errors);
            }
            catch (FiscalizationException fex)
            {
                throw fex;
            }
            catch (Exception ex)
            {
                throw new FiscalizationException(new FiscalizationError("InvalidResponse",
                    $"Failed to deserialize response from Moj e-Račun. Ex: {ex}"));
            }
        }

        /// <summary>
        /// Fills three reports on the caller's response, changing it in place and also returning
        /// it. Fiscalization comes from fiscalization messages on the outgoing-channel entry.
        /// PaymentReport and DeliveryReport come from payment-notification and
        /// delivery-confirmation messages on the incoming-channel entry. For each report, any Ok
        /// message wins; otherwise the newest message decides, with Error giving Unsuccessful,
        /// Processing giving Waiting and anything else None. Errors and the report objects must
        /// already exist, since they are dereferenced without checks.
        /// </summary>
        public GetOutgoingDocumentFiskStatusResponse FillGetOutgoingDocumentStatusResponse(GetOutgoingDocumentFiskStatusResponse response, List<MerFiscalizationQueryResponseItem> merResponse, GetOutgoingDocumentFiskStatusRequest request)
        {
            // Set before the null check, so even the error response identifies the document.
            response.DocumentIdentifier = request.DocumentIdentifier;

            // A null list adds an error and returns at once, leaving all three reports as the
            // caller created them. An empty list is not an error: it just results in Fiscalization
            // None.
            if (merResponse == null)
            {
                var fiskError = new FiscalizationError("GetOutgoingDocumentStatusFailed", "Nije vraćen status u odgovoru.");
                response.Errors.Add(fiskError);
                return response;
            }

            // FirstOrDefault takes the first matching entry, so if the reply holds several entries
            // for one document and channel, only the earliest in reply order is read.
            var merOutgoingResponse = merResponse.FirstOrDefault(r => r.ElectronicID == request.DocumentIdentifier && r.ChannelType == (int)Messaging.Enums.ElectronicInvoiceChannelTypeEnum.Outgoing);

            if (merOutgoingResponse != null && merOutgoingResponse.Messages != null && merOutgoingResponse.Messages.Any())
            {
                var fiskMessages = merOutgoingResponse.Messages.Where(m => m.MessageType == (int)Messaging.Enums.ElectronicInvoiceMessageTypeEnum.Fiscalization);
                // An Ok message anywhere in the group wins over later failures. With an Error at
                // 09:00 and an Ok at 08:00, the status is Successful, and the date and error
                // fields come from the Ok message.
                var fiskSuccess = fiskMessages.FirstOrDefault(m => m.Status == (int)Messaging.Enums.ElectronicInvoiceMessageResponseStatusEnum.Ok);
                if (fiskSuccess != null)
                {
                    response.Fiscalization.Status = Enums.FiscalizationStatusEnum.Successful;
                    response.Fiscalization.FiscalizationDate = fiskSuccess.DateOfFiscalization;
                    response.Fiscalization.ErrorCode = fiskSuccess.ErrorCode;
                    response.Fiscalization.ErrorDescription = fiskSuccess.ErrorCodeDescription;
                }
                else if (fiskMessages != null && fiskMessages.Any())
                {
                    // With no Ok message, the newest message by DateOfFiscalization is reported.
                    // Example: an Error at 10:00 and a Processing at 11:00 give Waiting, with the
                    // 11:00 message's date and error fields. Ties keep reply order, because
                    // OrderByDescending is stable.
                    var fiskMsg = fiskMessages.OrderByDescending(m => m.DateOfFiscalization).First();
                    if (fiskMsg.Status == (int)Messaging.Enums.ElectronicInvoiceMessageResponseStatusEnum.Error)
                    {
                        response.Fiscalization.Status = Enums.FiscalizationStatusEnum.Unsuccessful;
                    }
                    else if (fiskMsg.Status == (int)Messaging.Enums.ElectronicInvoiceMessageResponseStatusEnum.Processing)
                    {
                        response.Fiscalization.Status = Enums.FiscalizationStatusEnum.Waiting;
                    }
                    else
                    {
                        // A newest status that is neither Error nor Processing reports None, but
                        // its date and error fields are still copied below.
                        response.Fiscalization.Status = Enums.FiscalizationStatusEnum.None;
                    }
                    response.Fiscalization.FiscalizationDate = fiskMsg.DateOfFiscalization;
                    response.Fiscalization.ErrorCode = fiskMsg.ErrorCode;
                    response.Fiscalization.ErrorDescription = fiskMsg.ErrorCodeDescription;
                }
            }
            else
            {
                // Reached when the outgoing entry is missing or has no messages. If the entry has
                // messages but none of fiscalization type, neither branch above runs and
                // Fiscalization.Status keeps its earlier value.
                response.Fiscalization.Status = Enums.FiscalizationStatusEnum.None;
            }

            // A missing incoming entry, or one with no messages, leaves PaymentReport and
            // DeliveryReport as the caller created them; no None is written for them.
            var merIncomingResponse = merResponse.FirstOrDefault(r => r.ElectronicID == request.DocumentIdentifier && r.ChannelType == (int)Messaging.Enums.ElectronicInvoiceChannelTypeEnum.Incoming);

            if (merIncomingResponse != null && merIncomingResponse.Messages != null && merIncomingResponse.Messages.Any())
            {
                // Payment notices follow the same rule: Ok first, otherwise the newest message
                // decides.
                var paymentNotifMessages = merIncomingResponse.Messages.Where(m => m.MessageType == (int)Messaging.Enums.ElectronicInvoiceMessageTypeEnum.PaymentNotification);
                var paymentNoticeSuccess = paymentNotifMessages.FirstOrDefault(m => m.Status == (int)Messaging.Enums.ElectronicInvoiceMessageResponseStatusEnum.Ok);

                if (paymentNoticeSuccess != null)
                {
                    response.PaymentReport.Status = Enums.FiscalizationStatusEnum.Successful;
                    response.PaymentReport.FiscalizationDate = paymentNoticeSuccess.DateOfFiscalization;
                    response.PaymentReport.ErrorCode = paymentNoticeSuccess.ErrorCode;
                    response.PaymentReport.ErrorDescription = paymentNoticeSuccess.ErrorCodeDescription;
                }
                else if (paymentNotifMessages != null && paymentNotifMessages.Any())
                {
                    var paymentNoticeMsg = paymentNotifMessages.OrderByDescending(m => m.DateOfFiscalization).First();
                    if (paymentNoticeMsg.Status == (int)Messaging.Enums.ElectronicInvoiceMessageResponseStatusEnum.Error)
                    {
                        response.PaymentReport.Status = Enums.FiscalizationStatusEnum.Unsuccessful;
                    }
                    else if (paymentNoticeMsg.Status == (int)Messaging.Enums.ElectronicInvoiceMessageResponseStatusEnum.Processing)
                    {
                        response.PaymentReport.Status = Enums.FiscalizationStatusEnum.Waiting;
                    }
                    else
                    {
                        response.PaymentReport.Status = Enums.FiscalizationStatusEnum.None;
                    }
                    response.PaymentReport.FiscalizationDate = paymentNoticeMsg.DateOfFiscalization;
                    response.PaymentReport.ErrorCode = paymentNoticeMsg.ErrorCode;
                    response.PaymentReport.ErrorDescription = paymentNoticeMsg.ErrorCodeDescription;
                }

                // Delivery confirmations are judged independently of payment notices, using the
                // same Ok-first-then-newest rule.
                var deliveryMessages = merIncomingResponse.Messages.Where(m => m.MessageType == (int)Messaging.Enums.ElectronicInvoiceMessageTypeEnum.DeliveryConfirmation);
                var deliverySuccess = deliveryMessages.FirstOrDefault(m => m.Status == (int)Messaging.Enums.ElectronicInvoiceMessageResponseStatusEnum.Ok);

                if (deliverySuccess != null)
                {
                    response.DeliveryReport.Status = Enums.FiscalizationStatusEnum.Successful;
                    response.DeliveryReport.FiscalizationDate = deliverySuccess.DateOfFiscalization;
                    response.DeliveryReport.ErrorCode = deliverySuccess.ErrorCode;
                    response.DeliveryReport.ErrorDescription = deliverySuccess.ErrorCodeDescription;
                }
                else if (deliveryMessages != null && deliveryMessages.Any())
                {
                    var deliveryMsg = deliveryMessages.OrderByDescending(m => m.DateOfFiscalization).First();
                    if (deliveryMsg.Status == (int)Messaging.Enums.ElectronicInvoiceMessageResponseStatusEnum.Error)
                    {
                        response.DeliveryReport.Status = Enums.FiscalizationStatusEnum.Unsuccessful;
                    }
                    else if (deliveryMsg.Status == (int)Messaging.Enums.ElectronicInvoiceMessageResponseStatusEnum.Processing)
                    {
                        response.DeliveryReport.Status = Enums.FiscalizationStatusEnum.Waiting;
                    }
                    else
                    {
                        response.DeliveryReport.Status = Enums.FiscalizationStatusEnum.None;
                    }
                    response.DeliveryReport.FiscalizationDate = deliveryMsg.DateOfFiscalization;
                    response.DeliveryReport.ErrorCode = deliveryMsg.ErrorCode;
                    response.DeliveryReport.ErrorDescription = deliveryMsg.ErrorCodeDescription;
                }
            }

            return response;
        }

        /// <summary>
        /// Fills an incoming document's response from the same query list, but with different
        /// message types and targets. Rejection-document messages on the outgoing-channel entry set
        /// Fiscalization.Status. Status messages on the incoming-channel entry set
        /// RejectionReport.Status. Both groups write their date and error fields into
        /// RejectionReport, so when both entries have messages, the incoming-channel values replace
        /// those written first.
        /// </summary>
        public GetIncomingDocumentFiskStatusResponse FillGetIncomingDocumentStatusResponse(GetIncomingDocumentFiskStatusResponse response, List<MerFiscalizationQueryResponseItem> merResponse, GetIncomingDocumentFiskStatusRequest request)
        {
            // Unlike the outgoing fill, the null branch also writes None to both statuses before
            // returning, so the caller sees an explicit None.
            if (merResponse == null)
            {
                var fiskError = new FiscalizationError("GetIncomingDocumentStatusFailed", "Nije vraćen status u odgovoru.");
                response.Errors.Add(fiskError);
                response.DocumentIdentifier = request.DocumentIdentifier;
                response.RejectionReport.Status = Enums.FiscalizationStatusEnum.None;
                response.Fiscalization.Status = Enums.FiscalizationStatusEnum.None;
                return response;
            }

            response.DocumentIdentifier = request.DocumentIdentifier;

            // Same first-match lookup by ElectronicID and ChannelType as in the outgoing fill.
            var merOutgoingResponse = merResponse.FirstOrDefault(r => r.ElectronicID == request.DocumentIdentifier && r.ChannelType == (int)Messaging.Enums.ElectronicInvoiceChannelTypeEnum.Outgoing);

            if (merOutgoingResponse != null && merOutgoingResponse.Messages != null && merOutgoingResponse.Messages.Any())
            {
                // Only RejectionDocument messages count here, judged by the same Ok-first,
                // otherwise-newest rule.
                var fiskMessages = merOutgoingResponse.Messages.Where(m => m.MessageType == (int)Messaging.Enums.ElectronicInvoiceMessageTypeEnum.RejectionDocument);
                var fiskSuccess = fiskMessages.FirstOrDefault(m => m.Status == (int)Messaging.Enums.ElectronicInvoiceMessageResponseStatusEnum.Ok);
                if (fiskSuccess != null)
                {
                    response.Fiscalization.Status = Enums.FiscalizationStatusEnum.Successful;
                    // The status goes to Fiscalization, but the detail fields go to
                    // RejectionReport, where the incoming-channel block below may overwrite them.
                    response.RejectionReport.FiscalizationDate = fiskSuccess.DateOfFiscalization;
                    response.RejectionReport.ErrorCode = fiskSuccess.ErrorCode;
                    response.RejectionReport.ErrorDescription = fiskSuccess.ErrorCodeDescription;
                }
                else if (fiskMessages != null && fiskMessages.Any())
                {
                    var fiskMsg = fiskMessages.OrderByDescending(m => m.DateOfFiscalization).First();
                    if (fiskMsg.Status == (int)Messaging.Enums.ElectronicInvoiceMessageResponseStatusEnum.Error)
                    {
                        response.Fiscalization.Status = Enums.FiscalizationStatusEnum.Unsuccessful;
                    }
                    else if (fiskMsg.Status == (int)Messaging.Enums.ElectronicInvoiceMessageResponseStatusEnum.Processing)
                    {
                        response.Fiscalization.Status = Enums.FiscalizationStatusEnum.Waiting;
                    }
                    else
                    {
                        response.Fiscalization.Status = Enums.FiscalizationStatusEnum.None;
                    }
                    response.RejectionReport.FiscalizationDate = fiskMsg.DateOfFiscalization;
                    response.RejectionReport.ErrorCode = fiskMsg.ErrorCode;
                    response.RejectionReport.ErrorDescription = fiskMsg.ErrorCodeDescription;
                }
            }
            else
            {
                // Also reached for an empty list. An outgoing entry whose messages include no
                // rejection-document type leaves Fiscalization.Status unchanged.
                response.Fiscalization.Status = Enums.FiscalizationStatusEnum.None;
            }

            var merIncomingResponse = merResponse.FirstOrDefault(r => r.ElectronicID == request.DocumentIdentifier && r.ChannelType == (int)Messaging.Enums.ElectronicInvoiceChannelTypeEnum.Incoming);

            if (merIncomingResponse != null && merIncomingResponse.Messages != null && merIncomingResponse.Messages.Any())
            {
                // Status-type messages on the incoming entry decide RejectionReport.Status.
                var statusMessages = merIncomingResponse.Messages.Where(m => m.MessageType == (int)Messaging.Enums.ElectronicInvoiceMessageTypeEnum.Status);
                var statusSuccess = statusMessages.FirstOrDefault(m => m.Status == (int)Messaging.Enums.ElectronicInvoiceMessageResponseStatusEnum.Ok);

                if (statusSuccess != null)
                {
                    response.RejectionReport.Status = Enums.FiscalizationStatusEnum.Successful;
                    response.RejectionReport.FiscalizationDate = statusSuccess.DateOfFiscalization;
                    response.RejectionReport.ErrorCode = statusSuccess.ErrorCode;
                    response.RejectionReport.ErrorDescription = statusSuccess.ErrorCodeDescription;
                }
                else if (statusMessages != null && statusMessages.Any())
                {
                    var statusMsg = statusMessages.OrderByDescending(m => m.DateOfFiscalization).First();
                    if (statusMsg.Status == (int)Messaging.Enums.ElectronicInvoiceMessageResponseStatusEnum.Error)
                    {
                        response.RejectionReport.Status = Enums.FiscalizationStatusEnum.Unsuccessful;
                    }
                    else if (statusMsg.Status == (int)Messaging.Enums.ElectronicInvoiceMessageResponseStatusEnum.Processing)
                    {
                        response.RejectionReport.Status = Enums.FiscalizationStatusEnum.Waiting;
                    }
                    else
                    {
                        // Here a newest message that is neither Error nor Processing counts as
                        // Unsuccessful, not None as in the other report branches.
                        response.RejectionReport.Status = Enums.FiscalizationStatusEnum.Unsuccessful;
                    }
                    response.RejectionReport.FiscalizationDate = statusMsg.DateOfFiscalization;
                    response.RejectionReport.ErrorCode = statusMsg.ErrorCode;
                    response.RejectionReport.ErrorDescription = statusMsg.ErrorCodeDescription;
                }
            }
            else
            {
                // A missing incoming entry, or one with no messages, gives RejectionReport None.
                // The outgoing fill writes nothing for its incoming-channel reports in the same
                // case.
                response.RejectionReport.Status = Enums.FiscalizationStatusEnum.None;
            }

            return response;
        }
    }
}
