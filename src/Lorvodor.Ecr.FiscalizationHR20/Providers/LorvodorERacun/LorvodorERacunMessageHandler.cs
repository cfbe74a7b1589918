/*
 * Converts the application's fiscalization request and response models to and from the JSON bodies
 * used by an e-invoice provider's API, and performs no I/O itself. Most operations come in pairs.
 * A Build method turns a request model into a camelCase JSON string, and a Process method
 * deserializes reply text into a provider response type or into list items. Tax numbers come from
 * the shared settings or the request and are normalized both ways: lookups, queries and admin
 * calls add the HR prefix, while rejection and payment reports and listed items strip it. Outbox
 * statuses go through one mapping table to an application status pair, and two Fill methods copy
 * fiscalization and report outcomes from a status reply into response objects supplied by the
 * caller.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Exceptions;
using Lorvodor.Ecr.FiscalizationHR20.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Models;

namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun
{
    /// <summary>
    /// Holds only the settings reference set at construction and a static serializer configuration,
    /// and no method writes to either.
    /// </summary>
    public class LorvodorERacunMessageHandler
    {
        /// <summary>
        /// Supplies the organization's tax number to every builder that asks about the company's
        /// own documents. It is read on each call, so a later change to Organization.TaxNumber on
        /// the same settings object is picked up.
        /// </summary>
        private readonly FiscalizationProviderSettings _settings;
        /// <summary>
        /// Compared case-sensitively, so "hr123" is neither stripped nor treated as already
        /// prefixed.
        /// </summary>
        private const string HR_VAT_PREFIX = "HR";

        /// <summary>
        /// One shared instance writes keys in camelCase, so CompanyVatNumber becomes
        /// "companyVatNumber". No null handling is configured, so null properties are written as
        /// JSON null. Process methods deserialize with default settings, which match property names
        /// case-insensitively.
        /// </summary>
        private static readonly JsonSerializerSettings _camelCaseSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        public LorvodorERacunMessageHandler(FiscalizationProviderSettings settings)
        {
            // Not checked for null: a null settings object or Organization surfaces as a
            // NullReferenceException in the first builder that reads the tax number.
            _settings = settings;
        }

        /// <summary>
        /// Adds HR prefix to VAT number if not already present
        /// </summary>
        private string EnsureHrVatPrefix(string vatNumber)
        {
            // Null, empty or whitespace input is returned unchanged, so a missing tax number goes
            // into the request as it is.
            if (string.IsNullOrWhiteSpace(vatNumber)) return vatNumber;
            if (vatNumber.StartsWith(HR_VAT_PREFIX)) return vatNumber;
            // Only an all-digit value gets the prefix. "12345678901" becomes "HR12345678901",
            // while "DE123" or a value containing spaces or dashes passes through untouched.
            if (vatNumber.All(char.IsDigit)) return HR_VAT_PREFIX + vatNumber;
            return vatNumber;
        }

        /// <summary>
        /// Removes HR prefix from VAT number if present
        /// </summary>
        public string RemoveHrVatPrefix(string vatNumber)
        {
            if (string.IsNullOrWhiteSpace(vatNumber)) return vatNumber;
            // Strips a single leading HR: "HR123" gives "123" and "HRHR1" gives "HR1". Values with
            // any other prefix are kept.
            if (vatNumber.StartsWith(HR_VAT_PREFIX))
                return vatNumber.Substring(HR_VAT_PREFIX.Length);
            return vatNumber;
        }

        public MelmeriaSendDocumentResponse ProcessSendOutgoingDocumentResponse(string responseString)
        {
            // No wrapping here, so malformed JSON reaches the caller as the serializer's own
            // exception.
            return JsonConvert.DeserializeObject<MelmeriaSendDocumentResponse>(responseString);
        }

        public string BuildGetIncomingDocumentRequest(GetIncomingDocumentRequest request)
        {
            // The incoming and outgoing document builders produce identical JSON for the same
            // identifier: the prefixed company tax number plus the document identifier.
            var companyVatNumber = EnsureHrVatPrefix(_settings.Organization.TaxNumber);
            var requestObj = new MelmeriaGetDocumentRequest
            {
                CompanyVatNumber = companyVatNumber,
                DocumentId = request.DocumentIdentifier
            };
            return JsonConvert.SerializeObject(requestObj, _camelCaseSettings);
        }

        public string BuildGetOutgoingDocumentRequest(GetOutgoingDocumentRequest request)
        {
            var companyVatNumber = EnsureHrVatPrefix(_settings.Organization.TaxNumber);
            var requestObj = new MelmeriaGetDocumentRequest
            {
                CompanyVatNumber = companyVatNumber,
                DocumentId = request.DocumentIdentifier
            };
            return JsonConvert.SerializeObject(requestObj, _camelCaseSettings);
        }

        public string BuildQueryOutboxRequest(QueryOutboxRequest request)
        {
            var companyVatNumber = EnsureHrVatPrefix(_settings.Organization.TaxNumber);
            // Either date bound may be null. It is then sent as JSON null rather than left out,
            // because the shared settings keep nulls.
            var requestObj = new MelmeriaGetOutboxStatusRequest
            {
                CompanyVatNumber = companyVatNumber,
                DateFrom = request.DateFrom?.ToIso8601String(),
                DateTo = request.DateTo?.ToIso8601String()
            };
            return JsonConvert.SerializeObject(requestObj, _camelCaseSettings);
        }

        public string BuildQueryInboxRequest(QueryInboxRequest request)
        {
            var companyVatNumber = EnsureHrVatPrefix(_settings.Organization.TaxNumber);
            // Same body shape as the outbox query; only the request model type differs.
            var requestObj = new MelmeriaGetInboxStatusRequest
            {
                CompanyVatNumber = companyVatNumber,
                DateFrom = request.DateFrom?.ToIso8601String(),
                DateTo = request.DateTo?.ToIso8601String()
            };
            return JsonConvert.SerializeObject(requestObj, _camelCaseSettings);
        }

        /// <summary>
        /// Maps one page of the inbox listing to list items. totalPages returns the page count
        /// reported in the reply.
        /// </summary>
        public List<InboxDocumentListItem> ProcessQueryInboxResponse(string responseString, out int totalPages)
        {
            // Any failure in this block, including a JSON error or a problem with one item, is
            // rethrown as a plain Exception. Its message embeds the full inner exception text, and
            // the original is not attached as InnerException.
            try
            {
                var response = JsonConvert.DeserializeObject<MelmeriaGetInboxStatusResponse>(responseString);
                // A body that deserializes to null gives totalPages 0 and an empty list instead of
                // an error.
                totalPages = response?.TotalPages ?? 0;
                var result = new List<InboxDocumentListItem>();

                // Missing or empty Items also yields an empty list.
                if (response?.Items != null && response.Items.Any())
                {
                    foreach (var item in response.Items)
                    {
                        // The supplier tax number is stored without the HR prefix. The amount is
                        // parsed with the invariant culture, so "1234.56" reads the same on any
                        // machine culture. ProviderStatusId stays null and the raw internal status
                        // goes into ProviderStatusName.
                        var inboxItem = new InboxDocumentListItem()
                        {
                            Currency = item.Currency,
                            DocumentId = item.DocumentId, // Document ID is key to get raw document with updated status.

                            ProviderStatusId = null,
                            ProviderStatusName = item.InternalStatus,
                            SupplierDocumentId = item.DocumentNumber,
                            SupplierRegistrationName = item.DocumentSenderName,
                            SupplierId = RemoveHrVatPrefix(item.SupplierVatNumber),
                            SupplierAdditionalId = item.SupplierBusinessUnit,

                            SupplierGln = item.SupplierGln,
                            BuyerGln = item.CustomerGln,
                            PayableAmount = ParseDecimalInvariant(item.Amount),
                            DocumentIssueDate = item.IssuedDateTime.TryParseToLocalDateTime(),
                        };

                        // Only NEW, OK and FAILED set the two status enums, and NEW also flags the
                        // item as new. Any other status string leaves both status properties as
                        // the item's construction left them.
                        if (item.InternalStatus == "NEW")
                        {
                            inboxItem.ElectronicDocumentStatus = ElectronicDocumentStatusEnum.Sent;
                            inboxItem.DocumentStatus = DocumentStatusEnum.Received;
                            inboxItem.IsNewDocument = true;
                        }else if (item.InternalStatus == "OK")
                        {
                            inboxItem.ElectronicDocumentStatus = ElectronicDocumentStatusEnum.Received;
                            inboxItem.DocumentStatus = DocumentStatusEnum.ReceivingConfirmed;
                        }else if (item.InternalStatus == "FAILED")
                        {
                            inboxItem.ElectronicDocumentStatus = ElectronicDocumentStatusEnum.Rejected;
                            inboxItem.DocumentStatus = DocumentStatusEnum.Rejected;
                        }
                        // Set for every item, whichever branch ran above.
                        inboxItem.IsDocumentStatusSpecified = true;
                        result.Add(inboxItem);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to deserialize response from Lorvodor e-Račun. Ex: " + ex.ToString());
            }
        }

        public List<OutboxDocumentListItem> ProcessQueryOutboxResponse(string responseString, out int totalPages)
        {
            // Same wrapping as the inbox processor: every failure becomes a plain Exception with
            // the inner text in its message.
            try
            {
                var response = JsonConvert.DeserializeObject<MelmeriaGetOutboxStatusResponse>(responseString);
                totalPages = response?.TotalPages ?? 0;
                var result = new List<OutboxDocumentListItem>();

                if (response?.Items != null && response.Items.Any())
                {
                    foreach (var item in response.Items)
                    {
                        // ProviderStatusName joins both statuses when an external one exists, so
                        // internal OK with external FISCALIZATION:OK gives "OK
                        // (FISCALIZATION:OK)". ProviderStatusId keeps the internal status alone.
                        // DocumentType is always Undefined because no type is read from the item.
                        var outboxItem = new OutboxDocumentListItem
                        {
                            Currency = item.Currency,
                            DocumentId = item.DocumentId, // Document ID is key to get raw document with updated status.
                            ProviderStatusId = item.InternalStatus,
                            ProviderStatusName = item.ExternalStatus != null ? $"{item.InternalStatus} ({item.ExternalStatus})" : item.InternalStatus,
                            DocumentType = DocumentTypeEnum.Undefined,
                            SupplierDocumentId = item.DocumentNumber,
                            BuyerRegistrationName = item.DocumentReceiverName,
                            BuyerId = RemoveHrVatPrefix(item.CustomerVatNumber),
                            BuyerGln = item.CustomerGln,
                            SupplierId = RemoveHrVatPrefix(item.SupplierVatNumber),
                            SupplierGln = item.SupplierGln,
                            DocumentIssueDate = item.IssuedDateTime.TryParseToLocalDateTime(),
                            PayableAmount = ParseDecimalInvariant(item.Amount),
                        };
                        outboxItem.IsDocumentStatusSpecified = true;
                        // Item1 carries the electronic document status and Item2 the document
                        // status.
                        var statusTuple = MapOutboxDocumentStatus(item.InternalStatus, item.ExternalStatus);
                        outboxItem.ElectronicDocumentStatus = statusTuple.Item1;
                        outboxItem.DocumentStatus = statusTuple.Item2;
                        result.Add(outboxItem);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to deserialize response from Lorvodor e-Račun. Ex: " + ex.ToString());
            }
        }

        #region Status Mapping Helpers

        /// <summary>
        /// Decides the outbox status pair in two stages. With an internal status and no external
        /// one, only the internal status counts: NEW and OK give Sent/Received, UNDELIVERABLE and
        /// FAILED give SendFailed/Rejected, and anything else gives Sent/Rejected. Otherwise the
        /// external status is matched, and the internal one is consulted only when the external one
        /// is UNKNOWN.
        /// </summary>
        private Tuple<ElectronicDocumentStatusEnum, DocumentStatusEnum> MapOutboxDocumentStatus(string internalStatus, string externalStatus)
        {
            // Every branch below overwrites both values, so these initial values never reach the
            // result.
            var electronicDocumentStatus = ElectronicDocumentStatusEnum.Sent;
            var documentStatus = DocumentStatusEnum.Received;
            // INTERNAL STATUS
            if (internalStatus != null && externalStatus == null)
            {
                if (internalStatus == "NEW") // document is not sent yet
                {
                    electronicDocumentStatus = ElectronicDocumentStatusEnum.Sent;
                    documentStatus = DocumentStatusEnum.Received;
                }
                else if (internalStatus == "OK") // document is sent
                {
                    electronicDocumentStatus = ElectronicDocumentStatusEnum.Sent;
                    documentStatus = DocumentStatusEnum.Received;
                }
                else if (internalStatus == "UNDELIVERABLE") // document is undeliverable
                {
                    electronicDocumentStatus = ElectronicDocumentStatusEnum.SendFailed;
                    documentStatus = DocumentStatusEnum.Rejected;
                }
                else if (internalStatus == "FAILED") // document is failed
                {
                    electronicDocumentStatus = ElectronicDocumentStatusEnum.SendFailed;
                    documentStatus = DocumentStatusEnum.Rejected;
                }
                else
                {
                    // An unrecognized internal status with no external status still reports Sent,
                    // but marks the document Rejected.
                    electronicDocumentStatus = ElectronicDocumentStatusEnum.Sent;
                    documentStatus = DocumentStatusEnum.Rejected;
                }
            }
            //EXTERNAL STATUS
            else if (externalStatus == "FISCALIZATION:OK") //fiskalizacijski zapis uspješan
            {
                // Trace: internal OK with external FISCALIZATION:OK skips the first stage because
                // the external value is set, and lands here as Received/Received.
                electronicDocumentStatus = ElectronicDocumentStatusEnum.Received;
                documentStatus = DocumentStatusEnum.Received;
            }
            else if (externalStatus == "FISCALIZATION:ERROR") //fiskalizacijski zapis odbijen.
            {
                electronicDocumentStatus = ElectronicDocumentStatusEnum.Rejected;
                documentStatus = DocumentStatusEnum.Rejected;
            }
            else if (externalStatus == "FISCALIZATION_PAYMENT_REPORT:OK") // fiskaliziran izvještaj o plaćanju
            {
                // The accepted payment report is the only case that yields Paid and
                // PaymentFulfilled.
                electronicDocumentStatus = ElectronicDocumentStatusEnum.Paid;
                documentStatus = DocumentStatusEnum.PaymentFulfilled;
            }
            else if (externalStatus == "FISCALIZATION_PAYMENT_REPORT:ERROR") // fiskaliziran izvještaj o plaćanju odbijen
            {
                electronicDocumentStatus = ElectronicDocumentStatusEnum.Rejected;
                documentStatus = DocumentStatusEnum.Rejected;
            }
            else if (externalStatus == "FISCALIZATION_NOT_DELIVERED_REPORT:OK") // fiskaliziran izvještaj o nedostavljivosti
            {
                // An accepted non-delivery report gives Undeliverable, while the document status
                // stays Received.
                electronicDocumentStatus = ElectronicDocumentStatusEnum.Undeliverable;
                documentStatus = DocumentStatusEnum.Received;
            }
            else if (externalStatus == "FISCALIZATION_NOT_DELIVERED_REPORT:ERROR") // fiskaliziran izvještaj o nedostavljivosti odbijen
            {
                electronicDocumentStatus = ElectronicDocumentStatusEnum.Rejected;
                documentStatus = DocumentStatusEnum.Rejected;
            }
            else if (externalStatus == "FISCALIZATION_REJECTION_REPORT:OK") // fiskaliziran izvještaj o odbijanju
            {
                electronicDocumentStatus = ElectronicDocumentStatusEnum.Rejected;
                documentStatus = DocumentStatusEnum.Rejected;
            }
            else if (externalStatus == "FISCALIZATION_REJECTION_REPORT:ERROR") // fiskaliziran izvještaj o odbijanju odbijen
            {
                // A rejected rejection report maps back to Received/Received.
                electronicDocumentStatus = ElectronicDocumentStatusEnum.Received;
                documentStatus = DocumentStatusEnum.Received;
            }
            else if (externalStatus == "UNKNOWN" && internalStatus == "OK")
            {
                // An UNKNOWN external status defers to the internal one. OK, NEW, FAILED and
                // UNDELIVERABLE give the same pairs as the first stage, and UNKNOWN on both sides
                // gives SendFailed/Rejected.
                electronicDocumentStatus = ElectronicDocumentStatusEnum.Sent;
                documentStatus = DocumentStatusEnum.Received;
            }
            else if (externalStatus == "UNKNOWN" && internalStatus == "NEW")
            {
                electronicDocumentStatus = ElectronicDocumentStatusEnum.Sent;
                documentStatus = DocumentStatusEnum.Received;
            }
            else if (externalStatus == "UNKNOWN" && internalStatus == "FAILED")
            {
                electronicDocumentStatus = ElectronicDocumentStatusEnum.SendFailed;
                documentStatus = DocumentStatusEnum.Rejected;
            }
            else if (externalStatus == "UNKNOWN" && internalStatus == "UNDELIVERABLE")
            {
                electronicDocumentStatus = ElectronicDocumentStatusEnum.SendFailed;
                documentStatus = DocumentStatusEnum.Rejected;
            }
            else if (externalStatus == "UNKNOWN" && internalStatus == "UNKNOWN")
            {
                electronicDocumentStatus = ElectronicDocumentStatusEnum.SendFailed;
                documentStatus = DocumentStatusEnum.Rejected;
            }
            else
            {
                // Reached by any unlisted external status, by UNKNOWN paired with another or a
                // null internal status, and by both statuses null, since the first stage needs a
                // non-null internal status. All of these give Sent/Received.
                electronicDocumentStatus = ElectronicDocumentStatusEnum.Sent;
                documentStatus = DocumentStatusEnum.Received;
            }
            return Tuple.Create(electronicDocumentStatus, documentStatus);
        }


        #endregion

        /// <summary>
        /// Unlike the lookup builders, both tax numbers are sent without the HR prefix. The
        /// supplier is the sender and the own organization is the receiver.
        /// </summary>
        public string BuildRejectDocumentRequest(ChangeIncomingDocumentStatusRequest request)
        {
            var organizationTaxNumber = RemoveHrVatPrefix(_settings.Organization.TaxNumber);
            var supplierTaxNumber = RemoveHrVatPrefix(request.SupplierTaxNumber);
            var rejectionDate = request.StatusChangeDate;
            // A status change date left at DateTime.MinValue is replaced by the local current time
            // before it is formatted.
            if (rejectionDate == DateTime.MinValue) rejectionDate = DateTime.Now;
            var requestObj = new MelmeriaRejectDocumentRequest
            {
                DocumentId = request.DocumentIdentifier,
                RejectionReason = request.Note, //should not be empty
                RejectionReasonCode = request.ReasonCode, //should not be empty
                DocumentNumber = request.DocumentNumber,
                SenderVatNumber = supplierTaxNumber,
                ReceiverVatNumber = organizationTaxNumber,
                IssueDate = request.DocumentIssueDate.ToIso8601String(),
                RejectionDate = rejectionDate.ToIso8601String()
            };
            return JsonConvert.SerializeObject(requestObj, _camelCaseSettings);
        }

        /// <summary>
        /// The own organization is the sender and the buyer is the receiver, both without the
        /// prefix. The paid amount is formatted with the invariant culture, so 1234.5m is sent as
        /// "1234.5" whatever the machine culture.
        /// </summary>
        public string BuildMarkPaidRequest(MarkInvoiceAsPaidRequest request)
        {
            var senderTaxNumber = RemoveHrVatPrefix(_settings.Organization.TaxNumber);
            var buyerVatNumber = RemoveHrVatPrefix(request.BuyerTaxNumber);
            var requestObj = new MelmeriaMarkPaidRequest
            {
                DocumentId = request.DocumentIdentifier,
                DocumentNumber = request.DocumentNumber,
                SenderVatNumber = senderTaxNumber,
                ReceiverVatNumber = buyerVatNumber,
                IssueDate = request.DocumentIssueDate.ToIso8601String(),
                PaidDate = request.DocumentIssueDate.ToIso8601String(), //should not be empty. uses the same date as DocumentIssueDate
                PaymentMethod = request.PaymentMethod,
                PaidAmount = request.PaidAmount.ToString(CultureInfo.InvariantCulture)
            };
            return JsonConvert.SerializeObject(requestObj, _camelCaseSettings);
        }

        public MelmeriaMarkPaidResponse ProcessMarkPaidResponse(string jsonResponse)
        {
            // Any deserialization failure becomes a plain Exception carrying the inner text, as in
            // the list processors.
            try
            {
                return JsonConvert.DeserializeObject<MelmeriaMarkPaidResponse>(jsonResponse);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to deserialize response from Lorvodor e-Račun. Ex: " + ex.ToString());
            }
        }

        public MelmeriaRejectDocumentResponse ProcessRejectDocumentResponse(string jsonResponse)
        {
            try
            {
                // Same wrapping as the payment reply above.
                return JsonConvert.DeserializeObject<MelmeriaRejectDocumentResponse>(jsonResponse);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to deserialize response from Lorvodor e-Račun. Ex: " + ex.ToString());
            }
        }

        #region Registration/Admin Methods

        public string BuildRegisterOrganizationRequest(RegisterOrganizationRequest request)
        {
            // Only the VAT number is normalized; the name, address, register and routing fields
            // are copied as given.
            var companyVatNumber = EnsureHrVatPrefix(request.CompanyVatNumber);
            var requestObj = new MelmeriaRegisterOrganizationRequest
            {
                CompanyVatNumber = companyVatNumber,
                CompanyName = request.CompanyName,
                CompanyAddressCity = request.AddressCity,
                CompanyAddressPostalCode = request.AddressPostalCode,
                CompanyAddressStreet = request.AddressStreet,
                CompanyAddressCountry = request.AddressCountry,
                CompanyAddressState = request.AddressState,
                MpsRegister = request.MpsRegister,
                RoutingAddress = request.RoutingAddress
            };
            return JsonConvert.SerializeObject(requestObj, _camelCaseSettings);
        }

        public MelmeriaRegisterOrganizationResponse ProcessRegisterOrganizationResponse(string responseString)
        {
            return JsonConvert.DeserializeObject<MelmeriaRegisterOrganizationResponse>(responseString);
        }

        public string BuildGetApiUsageInfoRequest(GetApiUsageInfoRequest request)
        {
            var companyVatNumber = EnsureHrVatPrefix(request.CompanyVatNumber);
            // Year and Month are unwrapped with .Value, so the request must carry both.
            var requestObj = new MelmeriaApiUsageRequest
            {
                VatNumber = companyVatNumber,
                Year = request.Year.Value,
                Month = request.Month.Value
            };
            return JsonConvert.SerializeObject(requestObj, _camelCaseSettings);
        }

        public MelmeriaApiUsageResponse ProcessGetApiUsageInfoResponse(string responseString)
        {
            return JsonConvert.DeserializeObject<MelmeriaApiUsageResponse>(responseString);
        }

        public string BuildFindOrganizationByVatNumberRequest(FindOrganizationByVatNumberRequest request)
        {
            // Ensure HR prefix
            var vatNumber = EnsureHrVatPrefix(request.VatNumber);
            var requestObj = new MelmeriaFindOrganizationByVatNumberRequest
            {
                VatNumber = vatNumber
            };
            return JsonConvert.SerializeObject(requestObj, _camelCaseSettings);
        }

        public MelmeriaFindOrganizationByVatNumberResponse ProcessFindOrganizationByVatNumberResponse(string responseString)
        {
            return JsonConvert.DeserializeObject<MelmeriaFindOrganizationByVatNumberResponse>(responseString);
        }

        public string BuildCreateOrganizationUserRequest(CreateOrganizationUserRequest request)
        {
            var companyVatNumber = EnsureHrVatPrefix(request.VatNumber);
            // The prefix is applied before validation. The checks run in the order OrganizationId,
            // Password, Username, and the first empty one throws with its field name, so one call
            // reports only one missing field. Email and the name fields are not checked.
            if (string.IsNullOrEmpty(request.OrganizationId)) throw new FiscalizationException(new FiscalizationError("OrganizationId", "OrganizationId je obavezan"));
            if (string.IsNullOrEmpty(request.Password)) throw new FiscalizationException(new FiscalizationError("Password", "Lozinka je obavezna"));
            if (string.IsNullOrEmpty(request.Username)) throw new FiscalizationException(new FiscalizationError("Username", "Korisničko ime je obavezno"));
            var requestObj = new MelmeriaCreateOrganizationUserRequest
            {
                VatNumber = companyVatNumber,
                Email = request.Email,
                FirstName = request.FirstName,
                LastName = request.LastName,
                OrganizationId = request.OrganizationId,
                Password = request.Password,
                Username = request.Username
            };
            return JsonConvert.SerializeObject(requestObj, _camelCaseSettings);
        }

        public MelmeriaCreateOrganizationUserResponse ProcessCreateOrganizationUserResponse(string responseString)
        {
            return JsonConvert.DeserializeObject<MelmeriaCreateOrganizationUserResponse>(responseString);
        }

        public string BuildGenerateOrganizationApiKeyRequest(GenerateOrganizationApiKeyRequest request)
        {
            var companyVatNumber = EnsureHrVatPrefix(request.VatNumber);
            // The check reads the raw request value, so null or empty fails here; the prefixing on
            // the line above returns such values unchanged.
            if (string.IsNullOrEmpty(request.VatNumber)) throw new FiscalizationException(new FiscalizationError("VatNumber", "VatNumber je obavezan"));
            var requestObj = new MelmeriaGenerateOrganizationApiKeyRequest
            {
                VatNumber = companyVatNumber,
            };
            return JsonConvert.SerializeObject(requestObj, _camelCaseSettings);
        }

        public MelmeriaGenerateOrganizationApiKeyResponse ProcessGenerateOrganizationApiKeyResponse(string responseString)
        {
            return JsonConvert.DeserializeObject<MelmeriaGenerateOrganizationApiKeyResponse>(responseString);
        }
        #endregion

        #region GetDocumentElectronicId Methods
        public string BuildGetDocumentElectronicIdRequest(GetDocumentElectronicIdRequest request)
        {
            var companyVatNumber = EnsureHrVatPrefix(_settings.Organization.TaxNumber);
            // The request's DocumentId is sent as the document number, so the lookup is by
            // document number under the company's prefixed tax number.
            var requestObj = new MelmeriaGetDocumentByNumberRequest
            {
                CompanyVatNumber = companyVatNumber,
                DocumentNumber = request.DocumentId
            };
            return JsonConvert.SerializeObject(requestObj, _camelCaseSettings);
        }

        public MelmeriaGetDocumentByNumberResponse ProcessGetDocumentElectronicIdResponse(string responseString)
        {
            return JsonConvert.DeserializeObject<MelmeriaGetDocumentByNumberResponse>(responseString);
        }
        #endregion

        #region CheckAmsStatus Methods
        public string BuildCheckAmsStatusRequest(CheckAmsStatusRequest request)
        {
            // Uses the VAT number from the request rather than the configured organization's.
            var vatNumber = EnsureHrVatPrefix(request.VatNumber);
            var requestObj = new MelmeriaCheckAmsRequest
            {
                VatNumber = vatNumber
            };
            return JsonConvert.SerializeObject(requestObj, _camelCaseSettings);
        }

        public MelmeriaCheckAmsResponse ProcessCheckAmsStatusResponse(string responseString)
        {
            return JsonConvert.DeserializeObject<MelmeriaCheckAmsResponse>(responseString);
        }
        #endregion

        #region GetPdf Methods
        public string BuildGetPdfRequest(GetDocumentVisualizationRequest request)
        {
            // Same body shape as the document lookups: the prefixed company tax number and the
            // document identifier.
            var companyVatNumber = EnsureHrVatPrefix(_settings.Organization.TaxNumber);
            var requestObj = new MelmeriaGetPdfRequest
            {
                CompanyVatNumber = companyVatNumber,
                DocumentId = request.DocumentIdentifier
            };
            return JsonConvert.SerializeObject(requestObj, _camelCaseSettings);
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Null, empty or non-numeric amounts give 0 instead of an error. NumberStyles.Any also
        /// accepts signs, currency symbols, group separators and exponents, so "1,234.50" reads as
        /// 1234.50.
        /// </summary>
        private decimal ParseDecimalInvariant(string value)
        {
            if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
                return result;
            return 0m;
        }

        private FiscalizationStatusEnum GetFiscalizationStatus(bool successful)
        {
            return successful ? FiscalizationStatusEnum.Successful : FiscalizationStatusEnum.Unsuccessful;
        }

        /// <summary>
        /// Overwrites all four fields of target, and a null timestamp clears FiscalizationDate.
        /// DateTimeOffset.DateTime drops the offset and keeps the clock time as given.
        /// </summary>
        private void PopulateFiscalizationStatus(FiscalizationStatus target, bool successful, DateTimeOffset? timestamp, string errorCode, string errorMessage)
        {
            target.Status = GetFiscalizationStatus(successful);
            target.FiscalizationDate = timestamp?.DateTime;
            target.ErrorCode = errorCode;
            target.ErrorDescription = errorMessage;
        }
        #endregion

        #region GetDocumentStatus Builders

        /// <summary>
        /// Writes into the objects already on response, so Fiscalization, PaymentReport and
        /// DeliveryReport must be non-null whenever their details are present. A null section
        /// leaves its target as it was. Report details with any other FiscalizationType leave both
        /// report objects untouched.
        /// </summary>
        public GetOutgoingDocumentFiskStatusResponse FillGetOutgoingDocumentStatusResponse(GetOutgoingDocumentFiskStatusResponse response, MelmeriaDocumentGetStatusResponse providerResponse, GetOutgoingDocumentFiskStatusRequest request)
        {
            if (providerResponse.FiscalizationDetails != null)
            {
                var fd = providerResponse.FiscalizationDetails;
                PopulateFiscalizationStatus(response.Fiscalization, fd.Successful, fd.Timestamp, fd.ErrorCode, fd.ErrorMessage);
            }
            if (providerResponse.ReportingDetails != null)
            {
                var rd = providerResponse.ReportingDetails;
                if (rd.FiscalizationType == "FISCALIZATION_PAYMENT_REPORT")
                    PopulateFiscalizationStatus(response.PaymentReport, rd.Successful, rd.Timestamp, rd.ErrorCode, rd.ErrorMessage);
                else if (rd.FiscalizationType == "FISCALIZATION_NOT_DELIVERED_REPORT")
                    PopulateFiscalizationStatus(response.DeliveryReport, rd.Successful, rd.Timestamp, rd.ErrorCode, rd.ErrorMessage);
            }
            // The identifier is taken from the provider reply, not from the request.
            response.DocumentIdentifier = providerResponse.DocumentId;
            return response;
        }

        /// <summary>
        /// Unlike the outgoing variant, this builds fresh status objects and assigns them to
        /// response, replacing whatever was there. A missing section leaves its object
        /// default-constructed. Reporting details count as the rejection report whatever their type
        /// field says.
        /// </summary>
        public GetIncomingDocumentFiskStatusResponse FillGetIncomingDocumentStatusResponse(GetIncomingDocumentFiskStatusResponse response, MelmeriaDocumentGetStatusResponse providerResponse, GetIncomingDocumentFiskStatusRequest request)
        {
            var fiscalization = new FiscalizationStatus();
            if (providerResponse.FiscalizationDetails != null)
            {
                var fd = providerResponse.FiscalizationDetails;
                // Same outcome as PopulateFiscalizationStatus, written inline.
                if (fd.Successful)
                    fiscalization.Status = FiscalizationStatusEnum.Successful;
                else if (!fd.Successful)
                    fiscalization.Status = FiscalizationStatusEnum.Unsuccessful;
                fiscalization.FiscalizationDate = fd.Timestamp?.DateTime;
                fiscalization.ErrorCode = fd.ErrorCode;
                fiscalization.ErrorDescription = fd.ErrorMessage;
            }
            var rejectionReport = new FiscalizationStatus();
            if (providerResponse.ReportingDetails != null)
            {
                var rd = providerResponse.ReportingDetails;
                if (rd.Successful)
                    rejectionReport.Status = FiscalizationStatusEnum.Successful;
                else if (!rd.Successful)
                    rejectionReport.Status = FiscalizationStatusEnum.Unsuccessful;
                rejectionReport.FiscalizationDate = rd.Timestamp?.DateTime;
                rejectionReport.ErrorCode = rd.ErrorCode;
                rejectionReport.ErrorDescription = rd.ErrorMessage;
            }
            response.DocumentIdentifier = providerResponse.DocumentId;
            response.Fiscalization = fiscalization;
            response.RejectionReport = rejectionReport;
            return response;
        }

        public string BuildGetOutgoingDocumentFiskStatusRequest(GetOutgoingDocumentFiskStatusRequest request)
        {
            // Identical body to the incoming status builder below; both reply texts go through
            // ProcessGetDocumentFiskStatusResponse.
            var requestObj = new MelmeriaDocumentGetStatusRequest
            {
                CompanyVatNumber = EnsureHrVatPrefix(_settings.Organization.TaxNumber),
                DocumentId = request.DocumentIdentifier
            };
            return JsonConvert.SerializeObject(requestObj, _camelCaseSettings);
        }

        public MelmeriaDocumentGetStatusResponse ProcessGetDocumentFiskStatusResponse(string responseText)
        {
            // Shared by the incoming and outgoing status queries; its result is the
            // providerResponse argument of the matching Fill method.
            return JsonConvert.DeserializeObject<MelmeriaDocumentGetStatusResponse>(responseText);
        }

        public string BuildGetIncomingDocumentFiskStatusRequest(GetIncomingDocumentFiskStatusRequest request)
        {
            var requestObj = new MelmeriaDocumentGetStatusRequest
            {
                CompanyVatNumber = EnsureHrVatPrefix(_settings.Organization.TaxNumber),
                DocumentId = request.DocumentIdentifier
            };
            return JsonConvert.SerializeObject(requestObj, _camelCaseSettings);
        }
        #endregion
    }
}
