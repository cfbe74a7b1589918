/*
 * Converts between the application's fiscalization request and response models and the JSON bodies
 * of the provider's API. Each Build method turns a request model into a camel-cased JSON string,
 * and each Process method reads reply text back: into list items, a boolean, a PDF byte array, a
 * raw document string, or fields of a response object the caller passes in. Provider status codes
 * arrive as the strings "1" to "9". Each code is mapped three ways: to a document status, to an
 * electronic document status and to a display name. The only shared state is the injected settings
 * and a static serializer configuration, so Build and Process calls can run in any order and do
 * not depend on each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Exceptions;
using Lorvodor.Ecr.FiscalizationHR20.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje
{
    public class EPoslovanjeMessageHandler
    {
        /// <summary>
        /// Read only by BuildSendOutgoingDocumentRequest, which copies its SoftwareId into every
        /// send request.
        /// </summary>
        private readonly FiscalizationProviderSettings _settings;
        /// <summary>
        /// Used only when serializing outgoing bodies, so that a property such as IssuedFrom is
        /// written as issuedFrom. Replies are deserialized with Newtonsoft's default settings,
        /// whose property matching ignores case.
        /// </summary>
        private static readonly JsonSerializerSettings _camelCaseSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };
        /// <summary>
        /// Prefix stripped by RemoveHrVatPrefix. The comparison is case-sensitive, so "hr" is not
        /// removed.
        /// </summary>
        private const string HR_VAT_PREFIX = "HR";

        private enum PondiProcessStatus
        {
            Validation = 1,
            Sending = 2,
            Sent = 3,
            Delivered = 4,
            Approved = 5,
            Rejected = 6,
            PaymentFulfilled = 7,
            PaymentPartiallyFulfilled = 8,
            DeliveryUnsuccessful = 9
        }

        /// <summary>
        /// The settings object is stored by reference and is not checked for null here; a null only
        /// fails later, when BuildSendOutgoingDocumentRequest reads SoftwareId.
        /// </summary>
        public EPoslovanjeMessageHandler(FiscalizationProviderSettings settings)
        {
            _settings = settings;
        }

        public string BuildQueryOutboxRequest(QueryOutboxRequest request)
        {
            // The page size is fixed at 1000 whatever the date range, so one call returns at most
            // what the provider sends for that single request.
            var req = new PondiQueryOutboxRequest
            {
                IssuedFrom = request.DateFrom.ToIso8601String(),
                IssuedTo = request.DateTo.ToIso8601String(),
                Limit = 1000
            };

            // Produces a body like {"issuedFrom":...,"issuedTo":...,"limit":1000}, with the dates
            // formatted by the ToIso8601String helper.
            return JsonConvert.SerializeObject(req, _camelCaseSettings);
        }

        /// <summary>
        /// Same shape and fixed limit as the outbox query, but built from a separate request type
        /// and body class.
        /// </summary>
        public string BuildQueryInboxRequest(QueryInboxRequest request)
        {
            var req = new PondiQueryInboxRequest
            {
                IssuedFrom = request.DateFrom.ToIso8601String(),
                IssuedTo = request.DateTo.ToIso8601String(),
                Limit = 1000
            };

            return JsonConvert.SerializeObject(req, _camelCaseSettings);
        }

        public string BuildSendOutgoingDocumentRequest(SendOutgoingDocumentRequest request)
        {
            // The document is serialized to XML first, and that XML string is embedded as a plain
            // string property of the JSON body, not as nested JSON.
            var doc = request.Document.SerializeToXmlString();

            // Email delivery is switched off in every send request, and the software identifier
            // comes from the injected settings, not from the request.
            var req = new PondiSendDocumentRequest
            {
                Document = doc,
                SendAsEmail = false,
                SoftwareId = _settings.SoftwareId
            };

            return JsonConvert.SerializeObject(req, _camelCaseSettings);
        }

        public string BuildChangeIncomingStatusDocumentRequest(ChangeIncomingDocumentStatusRequest request)
        {
            // The enum's underlying number is sent as is. Renumbering the members of
            // UpdatedDocumentStatus changes what goes over the wire.
            int status = (int)request.UpdatedDocumentStatus;

            // PartialPaymentAmount and Note are passed through unchanged, even when the status is
            // not a partial payment.
            var req = new PondiChangeStatusRequest()
            {
                ChangedOn = request.StatusChangeDate.ToIso8601String(),
                Note = request.Note,
                PartialPaymentAmount = request.PartialAmount,
                Status = status
            };

            return JsonConvert.SerializeObject(req, _camelCaseSettings);
        }

        /// <summary>
        /// Deserializes a JSON array of inbox entries and maps each entry onto an
        /// InboxDocumentListItem. A null or empty array yields an empty list, not null.
        /// </summary>
        public List<InboxDocumentListItem> ProcessQueryInboxResponse(string jsonResponse)
        {
            try
            {
                var items = new List<InboxDocumentListItem>();

                // Any failure here or in the mapping below is caught and rethrown as a plain
                // Exception that keeps only the original message text.
                var deserializedItems = JsonConvert.DeserializeObject<List<PondiQueryInboxResponse>>(jsonResponse);

                if (deserializedItems != null && deserializedItems.Any())
                {
                    foreach (var item in deserializedItems)
                    {
                        // DocumentType becomes Invoice only for the exact string "Invoice";
                        // anything else, including null or "invoice", becomes CreditNote. The
                        // provider status string feeds three mappings, so "4" gives
                        // ProviderStatusId "4", the name "Isporučen", ReceivingConfirmed and
                        // Received.
                        var inboxItem = new InboxDocumentListItem
                        {
                            Currency = item.Currency,
                            DocumentId = item.Id,
                            DocumentIssueDate = item.IssuedOn.TryParseToLocalDateTime(),
                            SupplierRegistrationName = item.SupplierPartyName,
                            SupplierDocumentId = item.DocumentId,
                            SupplierId = item.SupplierPartyVATId,
                            SupplierGln = item.SupplierPartyGLN,
                            SupplierAdditionalId = item.SupplierPartyBusinessUnit,
                            IsPayableAmountSpecified = true,
                            PayableAmount = item.Amount,
                            DocumentType = item.DocumentType == "Invoice" ? DocumentTypeEnum.Invoice : DocumentTypeEnum.CreditNote,
                            BuyerGln = item.CustomerPartyGLN,
                            ProviderStatusId = item.Status,
                            ProviderStatusName = MapProviderStatusName(item.Status),
                            DocumentStatus = MapToDocumentStatusEnum(item),
                            ElectronicDocumentStatus = MapToElectronicDocumentStatusEnum(item),
                            IsDocumentStatusSpecified = true,
                            DateInserted = item.InsertedOn.TryParseToLocalDateTime()
                        };

                        inboxItem.IsPayableAmountSpecified = true;
                        // The note is taken from the last entry of the status history as it
                        // appears in the reply, with no sorting by date.
                        inboxItem.Note = GetNoteFromStatusHistory(item);

                        items.Add(inboxItem);
                    }
                }

                // Items keep the order of the reply array.
                return items;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error deserializing query inbox response. Message: {ex.Message}");
            }
        }

        /// <summary>
        /// Mirrors ProcessQueryInboxResponse for outgoing documents, but fills the buyer's name,
        /// VAT id and business unit instead of the supplier's name and business unit.
        /// </summary>
        public List<OutboxDocumentListItem> ProcessQueryOutboxResponse(string jsonResponse)
        {
            try
            {
                var items = new List<OutboxDocumentListItem>();

                var deserializedItems = JsonConvert.DeserializeObject<List<PondiQueryOutboxResponse>>(jsonResponse);

                if (deserializedItems != null && deserializedItems.Any())
                {
                    foreach (var item in deserializedItems)
                    {
                        // Uses the same type and status mapping as the inbox path; for example,
                        // status "6" gives Rejected in both status fields and the name "Odbijen".
                        var outboxItem = new OutboxDocumentListItem
                        {
                            Currency = item.Currency,
                            DocumentId = item.Id,
                            DocumentIssueDate = item.IssuedOn.TryParseToLocalDateTime(),
                            BuyerRegistrationName = item.CustomerPartyName,
                            SupplierDocumentId = item.DocumentId,
                            SupplierId = item.SupplierPartyVATId,
                            SupplierGln = item.SupplierPartyGLN,
                            BuyerId = item.CustomerPartyVATId,
                            BuyerAdditionalId = item.CustomerPartyBusinessUnit,
                            IsPayableAmountSpecified = true,
                            PayableAmount = item.Amount,
                            DocumentType = item.DocumentType == "Invoice" ? DocumentTypeEnum.Invoice : DocumentTypeEnum.CreditNote,
                            BuyerGln = item.CustomerPartyGLN,
                            ProviderStatusId = item.Status,
                            ProviderStatusName = MapProviderStatusName(item.Status),
                            DocumentStatus = MapToDocumentStatusEnum(item),
                            ElectronicDocumentStatus = MapToElectronicDocumentStatusEnum(item),
                            IsDocumentStatusSpecified = true,
                            DateInserted = item.InsertedOn.TryParseToLocalDateTime()
                        };

                        outboxItem.IsPayableAmountSpecified = true;
                        outboxItem.Note = GetNoteFromStatusHistory(item);

                        items.Add(outboxItem);
                    }
                }

                return items;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error deserializing query inbox response. Message: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the Note of the last status history entry, or null when the history is missing
        /// or empty. The last entry's Note can itself be null.
        /// </summary>
        private string GetNoteFromStatusHistory(PondiQueryInboxResponse item)
        {
            if (item.StatusHistory != null && item.StatusHistory.Any())
            {
                return item.StatusHistory.Last().Note;
            }

            return null;
        }

        /// <summary>
        /// Same rule as the inbox overload, for outbox entries.
        /// </summary>
        private string GetNoteFromStatusHistory(PondiQueryOutboxResponse item)
        {
            if (item.StatusHistory != null && item.StatusHistory.Any())
            {
                return item.StatusHistory.Last().Note;
            }

            return null;
        }

        /// <summary>
        /// Collapses the nine provider codes into coarser electronic states: "1" to "3" become
        /// Sent, "4" and "5" become Received, "7" and "8" become Paid. Any other string, including
        /// null, maps to Undefined.
        /// </summary>
        private ElectronicDocumentStatusEnum MapToElectronicDocumentStatusEnum(PondiQueryInboxResponse item)
        {
            switch (item.Status)
            {
                case "1":
                    return ElectronicDocumentStatusEnum.Sent; // "Validation"
                case "2":
                    return ElectronicDocumentStatusEnum.Sent; // "Sending"
                case "3":
                    return ElectronicDocumentStatusEnum.Sent; // "Sent"
                case "4":
                    return ElectronicDocumentStatusEnum.Received; //"Delivered"
                case "5":
                    return ElectronicDocumentStatusEnum.Received; //"Approved"
                case "6":
                    return ElectronicDocumentStatusEnum.Rejected; //"Rejected"
                case "7":
                    return ElectronicDocumentStatusEnum.Paid; //"PaymentFulfilled"
                case "8":
                    return ElectronicDocumentStatusEnum.Paid; // "PaymentPartiallyFulfilled"
                case "9":
                    return ElectronicDocumentStatusEnum.Undeliverable; //"DeliveryUnsuccessful"
                default:
                    return ElectronicDocumentStatusEnum.Undefined;
            }
        }

        /// <summary>
        /// Unlike the electronic mapping, this one keeps approval and partial payment distinct, and
        /// maps both "6" and "9" to Rejected. An unknown code gives Undefined.
        /// </summary>
        private DocumentStatusEnum MapToDocumentStatusEnum(PondiQueryInboxResponse item)
        {
            switch (item.Status)
            {
                case "1":
                    return DocumentStatusEnum.Received; // "Validation"
                case "2":
                    return DocumentStatusEnum.Received; // "Sending"
                case "3":
                    return DocumentStatusEnum.Received; // "Sent"
                case "4":
                    return DocumentStatusEnum.ReceivingConfirmed; //"Delivered"
                case "5":
                    return DocumentStatusEnum.Approved; //"Approved"
                case "6":
                    return DocumentStatusEnum.Rejected; //"Rejected"
                case "7":
                    return DocumentStatusEnum.PaymentFulfilled; //"PaymentFulfilled"
                case "8":
                    return DocumentStatusEnum.PaymentPartiallyFulfilled; // "PaymentPartiallyFulfilled"
                case "9":
                    return DocumentStatusEnum.Rejected; //"DeliveryUnsuccessful"
                default:
                    return DocumentStatusEnum.Undefined;
            }
        }

        /// <summary>
        /// Outbox copy of the electronic status mapping, with identical results for identical
        /// codes.
        /// </summary>
        private ElectronicDocumentStatusEnum MapToElectronicDocumentStatusEnum(PondiQueryOutboxResponse item)
        {
            switch (item.Status)
            {
                case "1":
                    return ElectronicDocumentStatusEnum.Sent; // "Validation"
                case "2":
                    return ElectronicDocumentStatusEnum.Sent; // "Sending"
                case "3":
                    return ElectronicDocumentStatusEnum.Sent; // "Sent"
                case "4":
                    return ElectronicDocumentStatusEnum.Received; //"Delivered"
                case "5":
                    return ElectronicDocumentStatusEnum.Received; //"Approved"
                case "6":
                    return ElectronicDocumentStatusEnum.Rejected; //"Rejected"
                case "7":
                    return ElectronicDocumentStatusEnum.Paid; //"PaymentFulfilled"
                case "8":
                    return ElectronicDocumentStatusEnum.Paid; // "PaymentPartiallyFulfilled"
                case "9":
                    return ElectronicDocumentStatusEnum.Undeliverable; //"DeliveryUnsuccessful"
                default:
                    return ElectronicDocumentStatusEnum.Undefined;
            }
        }

        /// <summary>
        /// Outbox copy of the document status mapping; for example, "8" gives
        /// PaymentPartiallyFulfilled, while the electronic mapping gives Paid for the same code.
        /// </summary>
        private DocumentStatusEnum MapToDocumentStatusEnum(PondiQueryOutboxResponse item)
        {
            switch (item.Status)
            {
                case "1":
                    return DocumentStatusEnum.Received; // "Validation"
                case "2":
                    return DocumentStatusEnum.Received; // "Sending"
                case "3":
                    return DocumentStatusEnum.Received; // "Sent"
                case "4":
                    return DocumentStatusEnum.ReceivingConfirmed; //"Delivered"
                case "5":
                    return DocumentStatusEnum.Approved; //"Approved"
                case "6":
                    return DocumentStatusEnum.Rejected; //"Rejected"
                case "7":
                    return DocumentStatusEnum.PaymentFulfilled; //"PaymentFulfilled"
                case "8":
                    return DocumentStatusEnum.PaymentPartiallyFulfilled; // "PaymentPartiallyFulfilled"
                case "9":
                    return DocumentStatusEnum.Rejected; //"DeliveryUnsuccessful"
                default:
                    return DocumentStatusEnum.Undefined;
            }
        }

        /// <summary>
        /// Returns the Croatian display label for a provider code, or null for any unknown code, so
        /// ProviderStatusName can be null while ProviderStatusId holds the raw string.
        /// </summary>
        private string MapProviderStatusName(string status)
        {
            // ePoslovanje statusi:

            switch (status)
            {
                case "1":
                    return "Na čekanju"; //"Validation"
                case "2":
                    return "Na slanju"; //"Sending"
                case "3":
                    return "Poslan"; //"Sent"
                case "4":
                    return "Isporučen"; //"Delivered"
                case "5":
                    return "Odobren"; //"Approved"
                case "6":
                    return "Odbijen"; //"Rejected"
                case "7":
                    return "Plaćen u potpunosti"; //"PaymentFulfilled"
                case "8":
                    return "Parcijalno plaćen"; //"PaymentPartiallyFulfilled"
                case "9":
                    return "Neuspješna isporuka"; //"DeliveryUnsuccessful"
                default:
                    return null;
            }
        }

        /// <summary>
        /// Deserializes the provider's send reply into its own type and returns it without mapping
        /// or validation; an empty body can yield null.
        /// </summary>
        public PondiSendDocumentResponse ProcessSendOutgoingDocumentResponse(string jsonResponse)
        {
            try
            {
                return JsonConvert.DeserializeObject<PondiSendDocumentResponse>(jsonResponse);
            }
            catch (Exception ex)
            {
                // Keeps only the original message, so callers see a plain Exception whatever the
                // underlying JSON error was.
                throw new Exception($"Error deserializing send outgoing document response. Message: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds the body that marks an invoice as paid. The payment method is mapped before
        /// serialization, so an unsupported method throws and no body is produced.
        /// </summary>
        public string BuildMarkInvoiceAsPaidRequest(MarkInvoiceAsPaidRequest request)
        {
            var req = new PondiMarkAsPaidRequest
            {
                PaidAmount = request.PaidAmount,
                PaymentDate = request.PaymentDate.ToIso8601String(),
                PaymentType = MapMarkAsPaidType(request)
            };

            return JsonConvert.SerializeObject(req, _camelCaseSettings);
        }

        /// <summary>
        /// Maps the single-letter payment method to the provider's numeric code: "T" gives 1, "O"
        /// gives 2, "Z" gives 3. The comparison is case-sensitive.
        /// </summary>
        private int MapMarkAsPaidType(MarkInvoiceAsPaidRequest request)
        {
            switch (request.PaymentMethod)
            {
                case "T":
                    return 1;
                case "O":
                    return 2;
                case "Z":
                    return 3;
            }

            // Reached for any other letter, a lowercase letter or null. This throw is not inside a
            // try, so it reaches the caller of BuildMarkInvoiceAsPaidRequest directly.
            throw new Exception($"Unsupported payment method for mark as paid request. Payment method: {request.PaymentMethod}");
        }

        /// <summary>
        /// The reply text is ignored; nothing is parsed or checked, so success has to be judged
        /// from the HTTP result before this is called.
        /// </summary>
        public void ProcessMarkAsPaidResponse(string jsonResponse)
        {
            // ePoslovanje na uspješnom složenom requestu vraća se 204 no content dakle nema nikakvog responsea
        }

        /// <summary>
        /// Builds a rejection body from the same request type used for status changes. The status
        /// change date becomes the rejection date, and the note becomes the rejection reason.
        /// </summary>
        public string BuildRejectDocumentRequest(ChangeIncomingDocumentStatusRequest request)
        {
            var req = new PondiRejectInboundInvoiceRequest
            {
                RejectionDate = request.StatusChangeDate.ToIso8601String(),
                RejectionReason = request.Note,
                RejectionType = MapToRejectionType(request)
            };

            return JsonConvert.SerializeObject(req, _camelCaseSettings);
        }

        /// <summary>
        /// Maps the reason code to the provider's rejection type: "N" gives 1, "U" gives 2, "O"
        /// gives 3. The match is case-sensitive.
        /// </summary>
        private int MapToRejectionType(ChangeIncomingDocumentStatusRequest request)
        {
            switch (request.ReasonCode)
            {
                case "N":
                    return 1;
                case "U":
                    return 2;
                case "O":
                    return 3;
            }

            // Thrown for any other or null reason code before serialization, and not wrapped,
            // because no try surrounds the call.
            throw new Exception($"Unsupported reason code for rejection. Reason code: {request.ReasonCode}");
        }

        /// <summary>
        /// Fills the caller's response object in place, so response.Fiscalization and
        /// response.RejectionReport must already exist. Only report kinds that appear in the reply
        /// are touched; the others keep whatever values they already had.
        /// </summary>
        public void ProcessGetIncomingDocumentFiskStatusResponse(string jsonResponse,
            GetIncomingDocumentFiskStatusResponse response)
        {
            try
            {
                var document = JsonConvert.DeserializeObject<PondiQueryGetDocumentStatusResponse>(jsonResponse);

                // This exception is raised inside the try, so the caller receives it wrapped by
                // the catch below, with this text inside the outer message.
                if (document == null)
                {
                    throw new Exception("Servis nije vration odgovor.");
                }

                response.DocumentIdentifier = document.Id;

                var eReportingRequests = document.EReportingRequests;
                // With no e-reporting records at all, both reports are set to None and the method
                // returns before any filtering.
                if (eReportingRequests == null || !eReportingRequests.Any())
                {
                    response.Fiscalization.Status = FiscalizationStatusEnum.None;
                    response.RejectionReport.Status = FiscalizationStatusEnum.None;
                    return;
                }

                // Only records of the incoming fiscalization type count here. If the list has
                // records but none of this type, Fiscalization keeps its previous status rather
                // than None.
                var fiscalizationRequests = eReportingRequests.Where(x => x.Type == EPoslovanjeFiskMessageType.IncomingInvoiceFiscalization);
                if (fiscalizationRequests != null && fiscalizationRequests.Any())
                {
                    // Any successful record wins, even if a failure completed later. The success
                    // is picked in reply order, while the failure below is picked after ordering
                    // by CompletedOn.
                    var fiscalizationRequestSuccess = fiscalizationRequests.LastOrDefault(x => x.Success == true);
                    // Records whose Success is null match neither query. For example, two records
                    // with Success null and one with Success false give Unsuccessful, with that
                    // record's error code and description.
                    var fiscalizationRequestError = fiscalizationRequests.OrderBy(x => x.CompletedOn).LastOrDefault(x => x.Success == false);

                    if (fiscalizationRequestSuccess != null)
                    {
                        response.Fiscalization.Status = FiscalizationStatusEnum.Successful;
                        response.Fiscalization.FiscalizationDate = fiscalizationRequestSuccess.CompletedOn.TryParseToDateTime();
                    }
                    else if (fiscalizationRequestError != null)
                    {
                        response.Fiscalization.Status = FiscalizationStatusEnum.Unsuccessful;
                        response.Fiscalization.FiscalizationDate = fiscalizationRequestError.CompletedOn.TryParseToDateTime();
                        response.Fiscalization.ErrorCode = fiscalizationRequestError.ErrorCode;
                        response.Fiscalization.ErrorDescription = fiscalizationRequestError.ErrorDescription;
                    }
                    else
                    {
                        // Reached when records of this type exist but none has Success set to true
                        // or false, which is read as still pending.
                        response.Fiscalization.Status = FiscalizationStatusEnum.Waiting;
                    }
                }

                // Same selection rule as fiscalization, applied to rejection reporting records and
                // written to RejectionReport.
                var rejectionRequests = eReportingRequests.Where(x => x.Type == EPoslovanjeFiskMessageType.IncomingInvoiceRejectionReporting);
                if (rejectionRequests != null && rejectionRequests.Any())
                {
                    var rejectionRequestSuccess = rejectionRequests.LastOrDefault(x => x.Success == true);
                    var rejectionRequestError = rejectionRequests.OrderBy(x => x.CompletedOn).LastOrDefault(x => x.Success == false);

                    if (rejectionRequestSuccess != null)
                    {
                        response.RejectionReport.Status = FiscalizationStatusEnum.Successful;
                        response.RejectionReport.FiscalizationDate = rejectionRequestSuccess.CompletedOn.TryParseToDateTime();
                    }
                    else if (rejectionRequestError != null)
                    {
                        response.RejectionReport.Status = FiscalizationStatusEnum.Unsuccessful;
                        response.RejectionReport.FiscalizationDate = rejectionRequestError.CompletedOn.TryParseToDateTime();
                        response.RejectionReport.ErrorCode = rejectionRequestError.ErrorCode;
                        response.RejectionReport.ErrorDescription = rejectionRequestError.ErrorDescription;
                    }
                    else
                    {
                        response.RejectionReport.Status = FiscalizationStatusEnum.Waiting;
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps every failure, including the null-reply exception and any error from the
                // date parsing helper, keeping only the message text.
                throw new Exception($"Error deserializing get incoming document fisk status response. Message: {ex.Message}");
            }
        }

        /// <summary>
        /// Outgoing counterpart of the incoming status method. It fills Fiscalization,
        /// PaymentReport and DeliveryReport, which must already be non-null on the passed response.
        /// </summary>
        public void ProcessGetOutgoingDocumentFiskStatusResponse(string jsonResponse,
            GetOutgoingDocumentFiskStatusResponse response)
        {
            try
            {
                var document = JsonConvert.DeserializeObject<PondiQueryGetDocumentStatusResponse>(jsonResponse);

                if (document == null)
                {
                    throw new Exception("Servis nije vration odgovor.");
                }

                response.DocumentIdentifier = document.Id;

                var eReportingRequests = document.EReportingRequests;
                // An empty or missing record list sets all three reports to None; otherwise a
                // report is set only when records of its own type exist.
                if (eReportingRequests == null || !eReportingRequests.Any())
                {
                    response.Fiscalization.Status = FiscalizationStatusEnum.None;
                    response.PaymentReport.Status = FiscalizationStatusEnum.None;
                    response.DeliveryReport.Status = FiscalizationStatusEnum.None;
                    return;
                }

                // For each of the three types the precedence is the same: any success gives
                // Successful, otherwise the latest failure by CompletedOn gives Unsuccessful with
                // its error, otherwise Waiting.
                var fiscalizationRequests = eReportingRequests.Where(x => x.Type == EPoslovanjeFiskMessageType.OutgoingInvoiceFiscalization);
                if (fiscalizationRequests != null && fiscalizationRequests.Any())
                {
                    var fiscalizationRequestSuccess = fiscalizationRequests.LastOrDefault(x => x.Success == true);
                    var fiscalizationRequestError = fiscalizationRequests.OrderBy(x => x.CompletedOn).LastOrDefault(x => x.Success == false);

                    if (fiscalizationRequestSuccess != null)
                    {
                        response.Fiscalization.Status = FiscalizationStatusEnum.Successful;
                        response.Fiscalization.FiscalizationDate = fiscalizationRequestSuccess.CompletedOn.TryParseToDateTime();
                    }
                    else if (fiscalizationRequestError != null)
                    {
                        response.Fiscalization.Status = FiscalizationStatusEnum.Unsuccessful;
                        response.Fiscalization.FiscalizationDate = fiscalizationRequestError.CompletedOn.TryParseToDateTime();
                        response.Fiscalization.ErrorCode = fiscalizationRequestError.ErrorCode;
                        response.Fiscalization.ErrorDescription = fiscalizationRequestError.ErrorDescription;
                    }
                    else
                    {
                        response.Fiscalization.Status = FiscalizationStatusEnum.Waiting;
                    }
                }

                // Payment reporting is judged on its own records. A successful fiscalization does
                // not affect PaymentReport when no payment records exist.
                var paymentReportRequests = eReportingRequests.Where(x => x.Type == EPoslovanjeFiskMessageType.OutgoingInvoicePaymentReporting);
                if (paymentReportRequests != null && paymentReportRequests.Any())
                {
                    var paymentReportSuccess = paymentReportRequests.LastOrDefault(x => x.Success == true);
                    var paymentReportError = paymentReportRequests.OrderBy(x => x.CompletedOn).LastOrDefault(x => x.Success == false);

                    if (paymentReportSuccess != null)
                    {
                        response.PaymentReport.Status = FiscalizationStatusEnum.Successful;
                        response.PaymentReport.FiscalizationDate = paymentReportSuccess.CompletedOn.TryParseToDateTime();
                    }
                    else if (paymentReportError != null)
                    {
                        response.PaymentReport.Status = FiscalizationStatusEnum.Unsuccessful;
                        response.PaymentReport.FiscalizationDate = paymentReportError.CompletedOn.TryParseToDateTime();
                        response.PaymentReport.ErrorCode = paymentReportError.ErrorCode;
                        response.PaymentReport.ErrorDescription = paymentReportError.ErrorDescription;
                    }
                    else
                    {
                        response.PaymentReport.Status = FiscalizationStatusEnum.Waiting;
                    }
                }

                // Delivery reporting uses the same precedence; for example, one failed and one
                // successful delivery record yield Successful with the date of the successful one.
                var deliveryReportRequests = eReportingRequests.Where(x => x.Type == EPoslovanjeFiskMessageType.OutgoingInvoiceDeliveryReporting);
                if (deliveryReportRequests != null && deliveryReportRequests.Any())
                {
                    var deliveryReportSuccess = deliveryReportRequests.LastOrDefault(x => x.Success == true);
                    var deliveryReportError = deliveryReportRequests.OrderBy(x => x.CompletedOn).LastOrDefault(x => x.Success == false);

                    if (deliveryReportSuccess != null)
                    {
                        response.DeliveryReport.Status = FiscalizationStatusEnum.Successful;
                        response.DeliveryReport.FiscalizationDate = deliveryReportSuccess.CompletedOn.TryParseToDateTime();
                    }
                    else if (deliveryReportError != null)
                    {
                        response.DeliveryReport.Status = FiscalizationStatusEnum.Unsuccessful;
                        response.DeliveryReport.FiscalizationDate = deliveryReportError.CompletedOn.TryParseToDateTime();
                        response.DeliveryReport.ErrorCode = deliveryReportError.ErrorCode;
                        response.DeliveryReport.ErrorDescription = deliveryReportError.ErrorDescription;
                    }
                    else
                    {
                        response.DeliveryReport.Status = FiscalizationStatusEnum.Waiting;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error deserializing get outgoing document fisk status response. Message: {ex.Message}");
            }
        }

        public string BuildCheckAmsStatusRequest(CheckAmsStatusRequest request)
        {
            // The identifier is a fixed constant. The schema field carries the VAT number with any
            // leading "HR" removed, so "HR12345678901" is sent as "12345678901".
            var req = new PondiCheckAmsRequest
            {
                Identifier = "9934",
                Schema = RemoveHrVatPrefix(request.VatNumber)
            };

            return JsonConvert.SerializeObject(req, _camelCaseSettings);
        }

        /// <summary>
        /// Returns true only when the reply names a non-empty endpoint. An endpoint that is missing
        /// or an empty string gives false rather than an error.
        /// </summary>
        public bool ProcessCheckAmsStatusResponse(string jsonResponse)
        {
            try
            {
                var response = JsonConvert.DeserializeObject<PondiCheckAmsResponse>(jsonResponse);

                if (response == null)
                {
                    // A null reply throws inside the try and so reaches the caller wrapped by the
                    // catch below.
                    throw new Exception("Servis nije vratio odgovor.");
                }

                return !string.IsNullOrEmpty(response.MpsEndpoint);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error deserializing check AMS status response. Message: {ex.Message}");
            }
        }

        /// <summary>
        /// Strips one leading "HR" when present: "HRHR1" becomes "HR1". Null, empty or whitespace
        /// input is returned unchanged, as are numbers with a lowercase or no prefix.
        /// </summary>
        public string RemoveHrVatPrefix(string vatNumber)
        {
            if (string.IsNullOrWhiteSpace(vatNumber))
            {
                return vatNumber;
            }

            if (vatNumber.StartsWith(HR_VAT_PREFIX))
            {
                return vatNumber.Substring(HR_VAT_PREFIX.Length);
            }

            return vatNumber;
        }

        /// <summary>
        /// Writes the decoded PDF bytes and their MIME type into the caller's response object,
        /// which must be non-null.
        /// </summary>
        public void ProcessGetDocumentVisualizationResponse(string jsonResponse, GetDocumentVisualizationResponse response)
        {
            try
            {
                var visualizationResponse = JsonConvert.DeserializeObject<PondiGetDocumentVisualizationResponse>(jsonResponse);

                // A missing reply or missing Pdf field raises a FiscalizationException with an
                // EmptyResponse code. The catch below only handles JsonSerializationException, so
                // this error reaches the caller unwrapped.
                if (visualizationResponse == null || visualizationResponse.Pdf == null)
                {
                    throw new FiscalizationException(new FiscalizationError("EmptyResponse", "Nije pronađena vizualizacija na servisu"));
                }

                // Invalid Base64 throws a FormatException here, which also passes through the
                // catch unchanged. An empty string decodes to an empty array and is accepted.
                response.Visualization = Convert.FromBase64String(visualizationResponse.Pdf);
                response.VisualizationMimeType = "application/pdf";
            }
            catch (JsonSerializationException ex)
            {
                // Only JSON serialization errors are rewrapped; other JSON reader failures and
                // every other exception type propagate as they are.
                throw new Exception($"Error deserializing status response. Message: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the document string from the reply exactly as received, with no decoding.
        /// </summary>
        public string ProcessGetDocumentResponse(string documentResponse)
        {
            try
            {
                var response = JsonConvert.DeserializeObject<PondiGetDocumentResponse>(documentResponse);

                // Unlike the visualization path, an empty string is rejected here as well as null,
                // raising a FiscalizationException that the narrow catch lets through unwrapped.
                if (response == null || string.IsNullOrEmpty(response.Document))
                {
                    throw new FiscalizationException(new FiscalizationError("EmptyResponse", "Nije pronađen dokument na servisu"));
                }

                return response.Document;
            }
            catch (JsonSerializationException ex)
            {
                // This message embeds the whole exception text, including its stack trace, not
                // just ex.Message as the other handlers do.
                throw new Exception($"Error deserializing get document response. Message: {ex}");
            }
        }
    }
}
