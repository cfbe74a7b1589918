/*
 * Builds the request objects for the provider's B2B e-invoice web services and turns their SOAP
 * responses into the library's own document, status and error models. Build methods fill a header
 * with a fresh message ID, a party ID and a message type, plus a data block: incoming-side
 * requests carry a buyer header, outgoing-side requests a supplier header. The SOAP-response
 * Process methods deserialize the body and throw FiscalizationException when it is missing or its
 * acknowledgement is not ACCEPTED, then map or reject the payload. Two private Map overloads
 * translate document statuses in both directions, and CreateErrorFromErrorType formats provider
 * errors. The only shared state is the settings object, read for the organization tax number and
 * the signing certificate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Newtonsoft.Json;
using Exceptions = Lorvodor.Ecr.FiscalizationHR20.Exceptions;
using Contracts = Lorvodor.Ecr.FiscalizationHR20.Contracts;
using Enums = Lorvodor.Ecr.FiscalizationHR20.Enums;
using Helpers = Lorvodor.Ecr.FiscalizationHR20.Helpers;
using FinaModels = Lorvodor.Ecr.FiscalizationHR20.Providers.Fina.Models;
using Messaging = Lorvodor.Ecr.FiscalizationHR20.Messaging;
using CoreModels = Lorvodor.Ecr.FiscalizationHR20.Models;

namespace Lorvodor.Ecr.FiscalizationHR20.Providers.Fina
{
    /// <summary>
    /// Stateless apart from the settings: every Build call creates a new message with its own GUID,
    /// and every Process call works only on the response string and arguments it is given, so one
    /// instance can serve repeated calls.
    /// </summary>
    public class FinaMessageHandler
    {
        /// <summary>
        /// Read on demand rather than copied, so a later change to the organization tax number or
        /// certificate inside this settings object shows up in the next request built.
        /// </summary>
        private readonly FiscalizationProviderSettings _settings;

        /// <summary>
        /// Keeps the settings reference as given; later methods dereference Organization and
        /// Authentication on it, so those must be set before any Build call that uses them.
        /// </summary>
        public FinaMessageHandler(FiscalizationProviderSettings settings)
        {
            this._settings = settings;
        }

        /// <summary>
        /// Creates the connectivity test message, a supplier header plus the constant payload
        /// "Echo"; its reply is checked by ProcessEchoResponse.
        /// </summary>
        public Contracts.Fina.SendB2BWebService.EchoMsg BuildEchoRequest()
        {
            // Party ID is "{TaxNumberPrefix}:{TaxNumber}" when a tax number is configured,
            // otherwise null. With prefix "P" and number "123" the header gets "P:123"; an empty
            // prefix still yields ":123".
            var supplierTaxId = !string.IsNullOrEmpty(this._settings.Organization.TaxNumber)
                ? $"{this._settings.Organization.TaxNumberPrefix}:{this._settings.Organization.TaxNumber}"
                : null;

            // Guid.ToString("N") gives 32 hex digits without hyphens, so each message ID is new
            // and never reused between calls.
            var request = new Contracts.Fina.SendB2BWebService.EchoMsg
            {
                HeaderSupplier = new Contracts.Fina.SendB2BWebService.HeaderSupplierType
                {
                    MessageID = Guid.NewGuid().ToString("N"),
                    SupplierID = supplierTaxId,
                    MessageType = FinaMessageTypes.Echo
                },

                Data = new Contracts.Fina.SendB2BWebService.EchoMsgData
                {
                    EchoData = new Contracts.Fina.SendB2BWebService.EchoMsgDataEchoData
                    {
                        Echo = "Echo"
                    }
                }

            };

            return request;
        }

        /// <summary>
        /// Builds the incoming invoice list query in one of two shapes: a general filter of date
        /// range and status when no document identifier is given, or a numeric ID range when one
        /// is. The resulting message is answered by ProcessGetInboundInvoiceListResponse, which
        /// also takes the same identifier for client-side filtering.
        /// </summary>
        public Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListMsg BuildGetIncomingInvoiceListRequest(DateTime? from, DateTime? to, Enums.DocumentStatusEnum documentStatus, string documentIdentifier)
        {
            // Same buyer ID rule as the other builders: prefix and tax number joined by a colon,
            // or null when no tax number is set.
            var buyerTaxId = !string.IsNullOrEmpty(this._settings.Organization.TaxNumber)
                ? $"{this._settings.Organization.TaxNumberPrefix}:{this._settings.Organization.TaxNumber}"
                : null;

            // Filters are collected as plain objects because the filter element accepts a mix of
            // typed items; the array order follows the order they are added below.
            var filters = new List<object>();
            // A date range is added only when both bounds are present; a single bound, from or to
            // alone, is dropped and no date filtering is requested.
            if (from.HasValue && to.HasValue)
            {
                var dateRange = new Contracts.Fina.B2BWebService.DateRangeType() { From = from.Value, To = to.Value };
                filters.Add(dateRange);
            }

            // An identifier adds a range item whose upper bound is the identifier itself; this
            // item only lands in the filter list, which the identifier branch below replaces with
            // its own range.
            if (!string.IsNullOrEmpty(documentIdentifier))
            {
                var documentIdRange = new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListMsgDataB2BIncomingInvoiceListInvoiceIDRange() { To = documentIdentifier };
                filters.Add(documentIdRange);
            }

            // Undefined means no status filter. Any other value goes through Map, which throws
            // ArgumentException for a status it has no code for.
            if (documentStatus != Enums.DocumentStatusEnum.Undefined)
            {
                var statusCode = Map(documentStatus);
                var documentStatusCode = new Contracts.Fina.B2BWebService.InvoiceStatusType
                {
                    StatusCode = statusCode
                };
                filters.Add(documentStatusCode);
            }


            // The request shape depends only on whether a document identifier was passed; the
            // filters collected above go into the first shape.
            Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListMsg request = null;
            // No identifier: the list element's Item is a FilterType holding every filter
            // collected above, possibly an empty array when no date pair or status was given.
            if (string.IsNullOrEmpty(documentIdentifier))
            {
                request = new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListMsg
                {
                    HeaderBuyer = new Contracts.Fina.B2BWebService.HeaderBuyerType
                    {
                        MessageID = Guid.NewGuid().ToString("N"),
                        BuyerID = buyerTaxId,
                        MessageType = FinaMessageTypes.GetB2BIncomingInvoiceList
                    },

                    Data = new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListMsgData
                    {
                        B2BIncomingInvoiceList = new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListMsgDataB2BIncomingInvoiceList()
                        {
                            Item = new Contracts.Fina.B2BWebService.FilterType()
                            {
                                Items = filters.ToArray()
                            }
                        }
                    }
                };
            }
            else
            {

                // The identifier must be a whole number in int range: int.Parse throws
                // FormatException for text such as "A-12" and OverflowException for values beyond
                // int limits, before any request is built.
                int value = int.Parse(documentIdentifier);

  
                // The range runs from one below the identifier up to the identifier. For "1045"
                // the request asks From "1044" To "1045"; date and status filters play no part in
                // this shape.
                int valueLess = value - 1;

                
                // Here Item is the ID range itself rather than a FilterType, so the date and
                // status filters gathered earlier are not sent with this request.
                request = new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListMsg
                {
                    HeaderBuyer = new Contracts.Fina.B2BWebService.HeaderBuyerType
                    {
                        MessageID = Guid.NewGuid().ToString("N"),
                        BuyerID = buyerTaxId,
                        MessageType = FinaMessageTypes.GetB2BIncomingInvoiceList
                    },

                    Data = new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListMsgData
                    {
                        B2BIncomingInvoiceList = new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListMsgDataB2BIncomingInvoiceList()
                        {
                            Item = new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListMsgDataB2BIncomingInvoiceListInvoiceIDRange()
                            {
                                From = valueLess.ToString(),
                                To = value.ToString()
                            },
                        }
                    }
                };
            }
     
            return request;
        }
        //B2BIncomingInvoiceList metoda pregleda elektroničkih dokumenata po ostalim kriterijima (tekstualni kriteriji)
        public Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListMsg BuildGetIncomingInvoiceListRequest(string invoiceNumber)
        {
            // Text search variant of the incoming list query: the only filter is a text search on
            // the given value, with no date, status or ID range. A null or empty invoice number is
            // passed through unchanged as the search value.
            var buyerTaxId = !string.IsNullOrEmpty(this._settings.Organization.TaxNumber)
                ? $"{this._settings.Organization.TaxNumberPrefix}:{this._settings.Organization.TaxNumber}"
                : null;

            var filters = new List<object>();

            // Only SearchValue is set here, so the search field is left at whatever the contract
            // type defaults to, unlike the outgoing text search which names the field explicitly.
            var generalSearch = new Contracts.Fina.B2BWebService.TextSearchType()
            {
                SearchValue = invoiceNumber
            };
            filters.Add(generalSearch);


            // The header is built the same way as the other incoming-side requests: fresh message
            // ID, buyer ID from settings and the incoming list message type.
            var request = new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListMsg
            {
                HeaderBuyer = new Contracts.Fina.B2BWebService.HeaderBuyerType
                {
                    MessageID = Guid.NewGuid().ToString("N"),
                    BuyerID = buyerTaxId,
                    MessageType = FinaMessageTypes.GetB2BIncomingInvoiceList
                },
                

                Data = new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListMsgData
                {
                    B2BIncomingInvoiceList = new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListMsgDataB2BIncomingInvoiceList()
                    {
                        Item = new Contracts.Fina.B2BWebService.FilterType()
                        {
                            Items = filters.ToArray()
                        }
                    }
                }
            };

            return request;
        }


        /// <summary>
        /// Outgoing counterpart of the incoming list query, identified by a supplier header. Unlike
        /// the incoming version it adds no ID range to the filter list; an identifier switches
        /// straight to the numeric range shape. Its reply is handled by
        /// ProcessGetOutgoingInvoiceListResponse.
        /// </summary>
        public Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceListMsg BuildGetOutgoingInvoiceListRequest(DateTime? from, DateTime? to,
                   Enums.DocumentStatusEnum documentStatus, string documentIdentifier)
        {
            // Supplier ID from settings: "{TaxNumberPrefix}:{TaxNumber}", or null when the tax
            // number is empty.
            var supplierTaxId = !string.IsNullOrEmpty(this._settings.Organization.TaxNumber)
                ? $"{this._settings.Organization.TaxNumberPrefix}:{this._settings.Organization.TaxNumber}"
                : null;
            var filters = new List<object>();

            // Both bounds must be present for the date range filter; otherwise no date condition
            // is sent.
            if (from.HasValue && to.HasValue)
            {
                var dateRange = new Contracts.Fina.B2BWebService.DateRangeType() { From = from.Value, To = to.Value };
                filters.Add(dateRange);
            }
            // A status other than Undefined becomes a status code filter through Map, which throws
            // for values it does not cover.
            if (documentStatus != Enums.DocumentStatusEnum.Undefined)
            {
                var statusCode = Map(documentStatus);
                var documentStatusCode = new Contracts.Fina.B2BWebService.InvoiceStatusType
                {
                    StatusCode = statusCode,
                    
                };
                filters.Add(documentStatusCode);
            }

            Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceListMsg request = null;
            // Without an identifier the filters collected above are sent inside a FilterType; the
            // array is empty when neither a full date pair nor a status was supplied.
            if (string.IsNullOrEmpty(documentIdentifier))
            {
                request = new Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceListMsg
                {
                    HeaderSupplier = new Contracts.Fina.B2BWebService.HeaderSupplierType
                    {
                        MessageID = Guid.NewGuid().ToString("N"),
                        SupplierID = supplierTaxId,
                        MessageType = FinaMessageTypes.GetB2BOutgoingInvoiceList
                    },

                    Data = new Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceListMsgData
                    {
                        B2BOutgoingInvoiceList = new Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceListMsgDataB2BOutgoingInvoiceList()
                        {
                            Item = new Contracts.Fina.B2BWebService.FilterType()
                            {
                                Items = filters.ToArray()
                            }
                        }
                    }
                };
            }
            else
            {
                // Same numeric rule as the incoming query: the identifier must parse as an int,
                // and the range becomes (value − 1, value], e.g. "7" gives From "6" To "7".
                int value = int.Parse(documentIdentifier);
                int valueLess = value - 1;
                request = new Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceListMsg
                {
                    HeaderSupplier = new Contracts.Fina.B2BWebService.HeaderSupplierType
                    {
                        MessageID = Guid.NewGuid().ToString("N"),
                        SupplierID = supplierTaxId,
                        MessageType = FinaMessageTypes.GetB2BOutgoingInvoiceList
                    },

                    Data = new Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceListMsgData
                    {
                        B2BOutgoingInvoiceList = new Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceListMsgDataB2BOutgoingInvoiceList()
                        {
                            Item = new Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceListMsgDataB2BOutgoingInvoiceListInvoiceIDRange() 
                            { 
                                From = valueLess.ToString(), 
                                To = value.ToString() 
                            },
                        }
                    }
                };
            }

            return request;
        }


        //B2BOutgoingInvoiceList metoda pregleda elektroničkih dokumenata po ostalim kriterijima (tekstualni kriteriji)
        public Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceListMsg BuildGetOutgoingInvoiceListRequest(string invoiceNumber)
        {
            // Text search over outgoing invoices; the one filter searches the field named "ALL"
            // for the given value and carries no date or status conditions.
            var supplierTaxId = !string.IsNullOrEmpty(this._settings.Organization.TaxNumber)
                ? $"{this._settings.Organization.TaxNumberPrefix}:{this._settings.Organization.TaxNumber}"
                : null;

            var filters = new List<object>();

            // SearchField is set explicitly here, while the incoming text search leaves it unset.
            var generalSearch = new Contracts.Fina.B2BWebService.TextSearchType()
            {
                SearchField = "ALL",
                SearchValue = invoiceNumber
            };
            filters.Add(generalSearch);

            
            // The supplier header uses the organization's tax number, not any per-document
            // supplier ID, so the search runs under the configured organization.
            var request = new Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceListMsg
            {
                HeaderSupplier = new Contracts.Fina.B2BWebService.HeaderSupplierType
                {
                    MessageID = Guid.NewGuid().ToString("N"),
                    SupplierID = supplierTaxId,
                    MessageType = FinaMessageTypes.GetB2BOutgoingInvoiceList

                    
                },

                Data = new Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceListMsgData
                {
                    B2BOutgoingInvoiceList = new Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceListMsgDataB2BOutgoingInvoiceList()
                    {
                        Item = new Contracts.Fina.B2BWebService.FilterType()
                        {
                            Items = filters.ToArray()
                        }
                    }
                }
            };

            return request;
        }

        /// <summary>
        /// Requests one incoming invoice by the provider's invoice ID under the configured buyer
        /// ID; the reply goes to ProcessGetIncomingDocumentResponse. The identifier is copied as
        /// given with no format check.
        /// </summary>
        public Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceMsg BuildIncomingDocumentRequest(string documentIdentifier)
        {
            var buyerTaxId = !string.IsNullOrEmpty(this._settings.Organization.TaxNumber)
                ? $"{this._settings.Organization.TaxNumberPrefix}:{this._settings.Organization.TaxNumber}"
                : null;

            var request = new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceMsg
            {
                HeaderBuyer = new Contracts.Fina.B2BWebService.HeaderBuyerType
                {
                    MessageID = Guid.NewGuid().ToString("N"),
                    BuyerID = buyerTaxId,
                    MessageType = FinaMessageTypes.GetB2BIncomingInvoice
                },

                Data = new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceMsgData
                {
                    B2BIncomingInvoice = new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceMsgDataB2BIncomingInvoice()
                    {
                        InvoiceID = documentIdentifier
                    }
                }
            };

            return request;
        }

        /// <summary>
        /// Builds the buyer-side status change for an incoming invoice from the caller's
        /// identifier, target status, note and optional reason code. Its acknowledgement is checked
        /// by ProcessChangeB2BIncomingInvoiceStatus.
        /// </summary>
        public Contracts.Fina.B2BWebService.ChangeB2BIncomingInvoiceStatusMsg BuildChangeIncomingDocumentStatusRequest(Messaging.ChangeIncomingDocumentStatusRequest request)
        {
            var buyerTaxId = !string.IsNullOrEmpty(this._settings.Organization.TaxNumber)
                ? $"{this._settings.Organization.TaxNumberPrefix}:{this._settings.Organization.TaxNumber}"
                : null;

            // The request fields are read once up front; only ReasonCode affects the message
            // shape, the others are copied as they are.
            var documentIdentifier = request.DocumentIdentifier;
            var updatedDocumentStatus = request.UpdatedDocumentStatus;
            var note = request.Note;
            var reasonCode = request.ReasonCode;

            // Map(updatedDocumentStatus) runs while the object is built, so an Undefined or
            // unmapped status throws ArgumentException and no request is returned.
            var innerRequest = new Contracts.Fina.B2BWebService.ChangeB2BIncomingInvoiceStatusMsg()
            {
                HeaderBuyer = new Contracts.Fina.B2BWebService.HeaderBuyerType
                {
                    MessageID = Guid.NewGuid().ToString("N"),
                    BuyerID = buyerTaxId,
                    MessageType = FinaMessageTypes.ChangeB2BIncomingInvoiceStatus
                },

                Data = new Contracts.Fina.B2BWebService.ChangeB2BIncomingInvoiceStatusMsgData()
                {
                    B2BIncomingInvoiceStatus = new Contracts.Fina.B2BWebService.ChangeB2BIncomingInvoiceStatusMsgDataB2BIncomingInvoiceStatus()
                    {
                        InvoiceID = documentIdentifier,
                        InvoiceStatus = new Contracts.Fina.B2BWebService.InvoiceStatusType()
                        {
                            StatusCode = Map(updatedDocumentStatus),
                            Note = note
                        }
                    }
                }
            };

            // A reason code is attached only when the caller supplied one; with a null or empty
            // code the status element carries no reason at all.
            if (!string.IsNullOrEmpty(reasonCode))
            {
                Contracts.Fina.B2BWebService.InvoiceStatusTypeCodeReason? codeReason = null;
                // Single-letter codes map as "U" to VAT_REASON, "N" to NOT_VAT_REASON and "O" to
                // OTHER_REASON. Any other non-empty text, such as "X" or lower-case "u", also
                // becomes OTHER_REASON, because the match is case-sensitive.
                switch(reasonCode)
                {
                    case "U":
                        codeReason = Contracts.Fina.B2BWebService.InvoiceStatusTypeCodeReason.VAT_REASON;
                        break;
                    case "N":
                        codeReason = Contracts.Fina.B2BWebService.InvoiceStatusTypeCodeReason.NOT_VAT_REASON;
                        break;
                    case "O":
                        codeReason = Contracts.Fina.B2BWebService.InvoiceStatusTypeCodeReason.OTHER_REASON;
                        break;
                    default:
                        codeReason = Contracts.Fina.B2BWebService.InvoiceStatusTypeCodeReason.OTHER_REASON;
                        break;
                }

                // The XML serializer writes the value-type CodeReason element only when
                // CodeReasonSpecified is true, so both must be set together. Every switch branch
                // assigns a value, so this runs whenever a reason code was given.
                if (codeReason.HasValue)
                {
                    innerRequest.Data.B2BIncomingInvoiceStatus.InvoiceStatus.CodeReasonSpecified = true;
                    innerRequest.Data.B2BIncomingInvoiceStatus.InvoiceStatus.CodeReason = codeReason.Value;
                }
            }

            return innerRequest;
        }

        /// <summary>
        /// Requests one outgoing invoice by the provider's invoice ID under the configured supplier
        /// ID; ProcessGetB2BOutgoingInvoice reads the reply.
        /// </summary>
        public Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceMsg BuildGetOutgoingDocumentRequest(string documentIdentifier)
        {
            var supplierTaxId = !string.IsNullOrEmpty(this._settings.Organization.TaxNumber)
                ? $"{this._settings.Organization.TaxNumberPrefix}:{this._settings.Organization.TaxNumber}"
                : null;

            var request = new Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceMsg
            {
                HeaderSupplier = new Contracts.Fina.B2BWebService.HeaderSupplierType
                {
                    MessageID = Guid.NewGuid().ToString("N"),
                    SupplierID = supplierTaxId,
                    MessageType = FinaMessageTypes.GetB2BOutgoingInvoice
                },

                Data = new Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceMsgData
                {
                    B2BOutgoingInvoice = new Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceMsgDataB2BOutgoingInvoice()
                    {
                        InvoiceID = documentIdentifier
                    }
                }
            };

            return request;
        }

        /// <summary>
        /// Wraps an already signed UBL document into the send message. Supplier and buyer IDs come
        /// from the request, not from settings, and are normalized to a prefixed form. The document
        /// type picks the envelope kind, and the signed XML travels as bytes;
        /// ProcessSendB2BOutgoingInvoiceResponse reads the reply.
        /// </summary>
        public Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceMsg BuildSendOutgoingInvoice(Messaging.SendOutgoingDocumentRequest request, string signedXml)
        {
            // The request's Document is used only for its DocumentType; the content that is sent
            // is the signedXml argument.
            var document = request.Document;
            var supplierTaxId = request.SupplierId;
            var supplierDocumentId = request.SupplierInvoiceId;
            var buyerId = request.BuyerId;
            var buyerAdditionalId = request.BuyerAdditionalId;

            // Both party IDs are required. A missing supplier or buyer ID throws before any
            // normalization, with codes MissingSupplierId and MissingBuyerId respectively.
            if (string.IsNullOrEmpty(supplierTaxId))
            {
                throw new Exceptions.FiscalizationException(
                    new Messaging.FiscalizationError("MissingSupplierId", "SupplierId je obavezan"));
            }

            if (string.IsNullOrEmpty(buyerId))
            {
                throw new Exceptions.FiscalizationException(
                    new Messaging.FiscalizationError("MissingBuyerId", "BuyerId je obavezan"));
            }

            // Normalize SupplierId to "9934:xxx" format
            var supplierNumbersOnly = new string(supplierTaxId.Where(char.IsDigit).ToArray());
            // A supplier ID with no digits at all, such as "HR-", is rejected, because the
            // prefixed form below is built from the digits alone.
            if (string.IsNullOrEmpty(supplierNumbersOnly))
            {
                throw new Exceptions.FiscalizationException(
                    new Messaging.FiscalizationError("InvalidSupplierId", "SupplierId mora sadržavati brojeve"));
            }
            // An ID that already contains a colon is kept exactly as given. Otherwise only its
            // digits are kept behind the prefix: "HR12345678901" becomes "9934:12345678901", and
            // "123 456" becomes "9934:123456".
            var normalizedSupplierId = supplierTaxId.Contains(":") ? supplierTaxId : $"9934:{supplierNumbersOnly}";

            // Normalize BuyerId to "9934:xxx" format
            var buyerNumbersOnly = new string(buyerId.Where(char.IsDigit).ToArray());
            // Buyer IDs follow the same rule but are not rejected: one without digits is sent
            // unchanged, one with a colon is kept, and "HR987" becomes "9934:987".
            var normalizedBuyerId = string.IsNullOrEmpty(buyerNumbersOnly) ? buyerId :
                buyerId.Contains(":") ? buyerId : $"9934:{buyerNumbersOnly}";

            string normalizedBuyerAdditionalId = null;
            if (!string.IsNullOrEmpty(buyerAdditionalId))
            {
                // The additional buyer ID stays null when absent. When present it keeps its value
                // if it has a colon, else gains the "HR99:" prefix with no digit stripping, so
                // "AB-1" becomes "HR99:AB-1".
                normalizedBuyerAdditionalId = buyerAdditionalId.Contains(":") ? buyerAdditionalId : $"HR99:{buyerAdditionalId}";
            }

            // The envelope kind must match the UBL root of the signed XML; only Invoice and
            // CreditNote are accepted, and any other type throws before the message is built.
            var itemChoiceType = default(Contracts.Fina.SendB2BWebService.ItemChoiceType);
            if (document.DocumentType == Enums.DocumentTypeEnum.Invoice)
            {
                itemChoiceType = Contracts.Fina.SendB2BWebService.ItemChoiceType.InvoiceEnvelope;
            }
            else if (document.DocumentType == Enums.DocumentTypeEnum.CreditNote)
            {
                itemChoiceType = Contracts.Fina.SendB2BWebService.ItemChoiceType.CreditNoteEnvelope;
            }
            else
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("Unknown document type", $"Tip dokumenta za slanje nije podržan: {document.DocumentType.ToString()}"));
            }

            // The signed XML must be sent as UTF-8 encoded bytes, not as base64 string
            var xmlBytes = System.Text.Encoding.UTF8.GetBytes(signedXml);

            // A fresh 32-hex-digit ID is generated per send, so resending the same document
            // produces a new message ID.
            var messageId = Guid.NewGuid().ToString("N");
            var messageType = FinaMessageTypes.SendB2BOutgoingInvoice;

            // The SpecificationIdentifier and XMLStandard values are fixed for every send; the
            // caller controls only the party IDs, supplier invoice ID, envelope kind and payload
            // bytes.
            var outerRequest = new Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceMsg
            {
                HeaderSupplier = new Contracts.Fina.SendB2BWebService.HeaderSupplierType
                {
                    MessageID = messageId,
                    SupplierID = normalizedSupplierId,
                    MessageType = messageType
                },
                Data = new Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceMsgData()
                {
                    B2BOutgoingInvoiceEnvelope = new Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceMsgDataB2BOutgoingInvoiceEnvelope()
                    {
                        BuyerID = normalizedBuyerId,
                        AdditionalBuyerID = normalizedBuyerAdditionalId,
                        ItemElementName = itemChoiceType,
                        Item = xmlBytes, // Pass raw bytes, not base64 string
                        SpecificationIdentifier = Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceMsgDataB2BOutgoingInvoiceEnvelopeSpecificationIdentifier.urnceneuen169312017complianturnmfingovhrcius202510conformanturnmfingovhrext202510,
                        SupplierInvoiceID = supplierDocumentId,
                        XMLStandard = Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceMsgDataB2BOutgoingInvoiceEnvelopeXMLStandard.UBL
                    }
                }
            };

            return outerRequest;
        }

        /// <summary>
        /// Parses the incoming invoice list reply into inbox items. It throws for a missing body, a
        /// non-ACCEPTED acknowledgement or an error item. Otherwise it optionally narrows the list
        /// to one invoice ID and maps each entry's status to both the detailed and the simplified
        /// status.
        /// </summary>
        public List<CoreModels.Documents.InboxDocumentListItem> ProcessGetInboundInvoiceListResponse(string getIncomingInvoiceListResponse, string documentIdentifier)
        {
            // DeserializeSoapBody returns null for a body it cannot read, which is turned into the
            // QueryInboxResponseEmpty error just below.
            var incomingInvoices = Helpers.Xml.XmlHelper.DeserializeSoapBody<Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListAckMsg>(getIncomingInvoiceListResponse);

            var inboxInvoices = new List<CoreModels.Documents.InboxDocumentListItem>();

            if (incomingInvoices == null)
            {
                throw new Exceptions.FiscalizationException(
                    new Messaging.FiscalizationError("QueryInboxResponseEmpty", "QueryInbox odgovor je prazan"));
            }

            // The acknowledgement is checked before the payload, so a rejected request reports its
            // AckStatusCode and AckStatusText even if an error item is also present.
            if (incomingInvoices.MessageAck.AckStatus != Contracts.Fina.B2BWebService.AckStatusType.ACCEPTED)
            {
                throw new Exceptions.FiscalizationException(
                    new Messaging.FiscalizationError(
                        "QueryInboxNotAccepted",
                        $"QueryInbox zahtjev nije prihvaćen. Oznaka: {incomingInvoices.MessageAck.AckStatusCode}, Opis greške: {incomingInvoices.MessageAck.AckStatusText}"
                    )
                );
            }

            // Item holds either an error or the invoice list. An error is formatted by
            // CreateErrorFromErrorType with the QueryInboxError code; any other kind of item skips
            // both branches and yields an empty list.
            if (incomingInvoices.Item is Contracts.Fina.B2BWebService.ErrorType)
            {
                var error = incomingInvoices.Item as Contracts.Fina.B2BWebService.ErrorType;
                throw new Exceptions.FiscalizationException(
                    CreateErrorFromErrorType(error, "QueryInboxError", "QueryInbox - Pogreška kod obrade zahtjeva na provideru.")
                );
            }
            else if (incomingInvoices.Item is Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListAckMsgB2BIncomingInvoiceList)
            {
                var invoiceList = incomingInvoices.Item as Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceListAckMsgB2BIncomingInvoiceList;

                if (invoiceList == null)
                    return new List<CoreModels.Documents.InboxDocumentListItem>();

                // A list element with no invoices returns an empty list rather than throwing.
                var invoices = invoiceList.B2BIncomingInvoice;
                if (invoices == null)
                    return new List<CoreModels.Documents.InboxDocumentListItem>();

                // The identifier filter is an exact, case-sensitive match on InvoiceID done after
                // the reply arrives. With identifier "1045" only entries whose InvoiceID is "1045"
                // remain, possibly none.
                if (invoices.Any() && !string.IsNullOrEmpty(documentIdentifier))
                {
                    invoices = invoices.Where(d => d.InvoiceID == documentIdentifier).ToArray();
                }

                foreach (var invoice in invoices)
                {
                    // InvoiceIssueDate fills both DocumentDate and DocumentIssueDate.
                    // ProviderStatusId is the status code's numeric enum value as text and
                    // ProviderStatusName its member name, e.g. "RECEIVED"; both stay null without
                    // a status.
                    var inboxDocument = new CoreModels.Documents.InboxDocumentListItem()
                    {
                        SupplierId = invoice.SupplierID,
                        SupplierDocumentId = invoice.SupplierInvoiceID,
                        DocumentId = invoice.InvoiceID,
                        DocumentDate = invoice.InvoiceIssueDate,
                        DocumentIssueDate = invoice.InvoiceIssueDate,
                        Currency = invoice.DocumentCurrencyCode,
                        PayableAmount = invoice.InvoicePayableAmount,
                        SupplierRegistrationName = invoice.SupplierRegistrationName,
                        ProviderStatusId = invoice.InvoiceStatus != null ? ((int)invoice.InvoiceStatus.StatusCode).ToString() : null,
                        ProviderStatusName = invoice.InvoiceStatus != null ? invoice.InvoiceStatus.StatusCode.ToString() : null
                    };

                    // Status-derived fields are filled only when the provider sent a status;
                    // IsDocumentStatusSpecified marks that case so callers can tell a real status
                    // from the model default.
                    if (invoice.InvoiceStatus != null)
                    {
                        inboxDocument.DocumentStatus = Map(invoice.InvoiceStatus.StatusCode);

                        if (invoice.InvoiceStatus.CodeReasonSpecified)
                        {
                            // The reason code is taken as the enum member name, e.g. "VAT_REASON",
                            // not the single-letter code used when sending a status change.
                            inboxDocument.DocumentReasonCode = invoice.InvoiceStatus.CodeReason.ToString();
                        }

                        inboxDocument.Note = invoice.InvoiceStatus.Note;
                        inboxDocument.IsDocumentStatusSpecified = true;
                    }


                    // Received, ReceivingConfirmed and Approved collapse to Received; Rejected
                    // stays Rejected; the three payment statuses become Paid. Only Received also
                    // flags the item as new, so a confirmed or approved invoice is no longer
                    // treated as new.
                    switch (inboxDocument.DocumentStatus)
                    {
                        case Enums.DocumentStatusEnum.Received:
                            inboxDocument.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Received;
                            inboxDocument.IsNewDocument = true;
                            break;
                        case Enums.DocumentStatusEnum.ReceivingConfirmed:
                            inboxDocument.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Received;
                            break;
                        case Enums.DocumentStatusEnum.Approved:
                            inboxDocument.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Received;
                            break;
                        case Enums.DocumentStatusEnum.Rejected:
                            inboxDocument.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Rejected;
                            break;
                        case Enums.DocumentStatusEnum.PaymentFulfilled:
                            inboxDocument.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Paid;
                            break;
                        case Enums.DocumentStatusEnum.PaymentPartiallyFulfilled:
                            inboxDocument.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Paid;
                            break;
                        case Enums.DocumentStatusEnum.PaymentReceived:
                            inboxDocument.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Paid;
                            break;
                    }
                    // Set for every listed invoice, with or without a status, since the payable
                    // amount is always copied from the entry.
                    inboxDocument.IsPayableAmountSpecified = true;

                    inboxInvoices.Add(inboxDocument);
                }
            }

            return inboxInvoices;
        }

        /// <summary>
        /// Parses the reply for one incoming invoice and returns the document model, provider ID,
        /// mapped status and the original XML text. Envelope kinds other than invoice or credit
        /// note, and payloads that don't convert to XML text, throw FiscalizationException.
        /// </summary>
        public FinaModels.IncomingDocumentResult ProcessGetIncomingDocumentResponse(string documentIdentifier, string getIncomingInvoiceResponse)
        {
            var incomingInvoice = Helpers.Xml.XmlHelper.DeserializeSoapBody<Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceAckMsg>(getIncomingInvoiceResponse);

            if (incomingInvoice == null)
            {
                throw new Exceptions.FiscalizationException(
                    new Messaging.FiscalizationError("EmptyResponse", "Odgovor od providera nije moguće obraditi"));
            }

            // A non-ACCEPTED acknowledgement throws NotAccepted with the provider's code and text
            // before the payload is looked at.
            if (incomingInvoice.MessageAck.AckStatus != Contracts.Fina.B2BWebService.AckStatusType.ACCEPTED)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("NotAccepted", $"Zahtjev nije prihvaćen. Oznaka: {incomingInvoice.MessageAck.AckStatusCode}, Opis greške: {incomingInvoice.MessageAck.AckStatusText}"));
            }

            if (incomingInvoice.Item is Contracts.Fina.B2BWebService.ErrorType)
            {
                var error = incomingInvoice.Item as Contracts.Fina.B2BWebService.ErrorType;
                throw new Exceptions.FiscalizationException(CreateErrorFromErrorType(error, "GetIncomingDocumentErrorResponse", "GetIncomingDocument - Pogreška kod obrade zahtjeva na provideru."));
            }
            else if (incomingInvoice.Item is Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceAckMsgB2BIncomingInvoice)
            {
                var invoice = incomingInvoice.Item as Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceAckMsgB2BIncomingInvoice;
                if (invoice == null)
                {
                    throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("InvoiceNotFound", $"Dokument Id: {documentIdentifier} nije pronađen."));
                }

                // Invoice and credit note follow the same steps and differ only in error codes;
                // the ElectronicDocument constructor receives the XML text in both cases.
                if (invoice.IncomingInvoiceEnvelope.ItemElementName == Contracts.Fina.B2BWebService.ItemChoiceType.InvoiceEnvelope)
                {
                    // The envelope payload is converted back to its XML text and kept verbatim as
                    // OriginalXmlDocument alongside the parsed model; a null result throws
                    // InvalidInvoice.
                    var invoiceDocument = Helpers.ExtensionMethods.ToOriginalXmlDocumentString(invoice.IncomingInvoiceEnvelope.Item);
                    if (invoiceDocument == null)
                    {
                        throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("InvalidInvoice", "Neispravan UBL račun u odgovoru od providera"));
                    }

                    // The document model is built from the XML string with the flag set to true,
                    // whereas the outgoing-document path builds it from a deserialized UBL object
                    // instead.
                    var ublInvoice = new CoreModels.Documents.ElectronicDocument(invoiceDocument, true);

                    var documentResult = new FinaModels.IncomingDocumentResult()
                    {
                        Document = ublInvoice,
                        DocumentIdentifier = invoice.InvoiceID,
                        DocumentStatus = Map(invoice.InvoiceStatus.StatusCode),
                        OriginalXmlDocument = invoiceDocument
                    };

                    return documentResult;
                }
                else if (invoice.IncomingInvoiceEnvelope.ItemElementName == Contracts.Fina.B2BWebService.ItemChoiceType.CreditNoteEnvelope)
                {
                    var creditnoteDocument = Helpers.ExtensionMethods.ToOriginalXmlDocumentString(invoice.IncomingInvoiceEnvelope.Item);
                    if (creditnoteDocument == null)
                    {
                        throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("InvalidCreditNote", "Neispravna UBL dokument u odgovoru od providera"));
                    }

                    var ublCreditnote = new CoreModels.Documents.ElectronicDocument(creditnoteDocument, true);
                    return new FinaModels.IncomingDocumentResult()
                    {
                        Document = ublCreditnote,
                        DocumentIdentifier = invoice.InvoiceID,
                        DocumentStatus = Map(invoice.InvoiceStatus.StatusCode),
                        OriginalXmlDocument = creditnoteDocument
                    };
                }
                else
                {
                    throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("UnknownDocumentType", "Nepoznat tip dokumenta u odgovoru od providera"));
                }
            }

            // Reached when Item is neither an error nor an invoice, for instance when it is null,
            // and reports the requested identifier as not found.
            throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("InvoiceNoteFound", $"Dokument Id: {documentIdentifier} nije pronađen."));
        }

        /// <summary>
        /// Parses the outgoing invoice list reply into outbox items, mirroring the inbox parser but
        /// reading buyer fields and marking reason codes as specified. An empty or missing list
        /// gives an empty result; a rejected acknowledgement or error item throws.
        /// </summary>
        public List<CoreModels.Documents.OutboxDocumentListItem> ProcessGetOutgoingInvoiceListResponse(string response, string documentIdentifier)
        {
            // The list is created before parsing so every early exit can return the same empty
            // instance.
            List<CoreModels.Documents.OutboxDocumentListItem> outboxInvoices = new List<CoreModels.Documents.OutboxDocumentListItem>();

            var getOutboundDocumentsResponse = Helpers.Xml.XmlHelper.DeserializeSoapBody<Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceListAckMsg>(response);

            if (getOutboundDocumentsResponse == null)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("EmptyResponse", "Odgovor od providera nije moguće obraditi"));
            }

            if (getOutboundDocumentsResponse.MessageAck.AckStatus != Contracts.Fina.B2BWebService.AckStatusType.ACCEPTED)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("NotAccepted", $"Zahtjev nije prihvaćen. Oznaka: {getOutboundDocumentsResponse.MessageAck.AckStatusCode}, Opis greške: {getOutboundDocumentsResponse.MessageAck.AckStatusText}"));
            }

            // An error item throws with the GetOutgoingInvoiceErrorResponse code and the
            // provider's code and text combined by CreateErrorFromErrorType.
            if (getOutboundDocumentsResponse.Item is Contracts.Fina.B2BWebService.ErrorType)
            {
                var error = getOutboundDocumentsResponse.Item as Contracts.Fina.B2BWebService.ErrorType;
                if (error != null)
                {
                    throw new Exceptions.FiscalizationException(CreateErrorFromErrorType(error, "GetOutgoingInvoiceErrorResponse", "GetOutgoingInvoice - Pogreška kod obrade zahtjeva na provideru."));
                }
                else
                {
                    throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("InvalidErrorResponse", "Odgovor od providera nije moguće obraditi"));
                }
            }
            else if (getOutboundDocumentsResponse.Item is Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceListAckMsgB2BOutgoingInvoiceList)
            {
                var invoiceList = getOutboundDocumentsResponse.Item as Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceListAckMsgB2BOutgoingInvoiceList;

                // A list element without invoices yields an empty result, not an error.
                if (invoiceList == null)
                    return outboxInvoices;

                if (invoiceList.B2BOutgoingInvoice == null)
                    return outboxInvoices;

                var invoices = invoiceList.B2BOutgoingInvoice;
                // When an identifier is given the reply is narrowed client-side to entries whose
                // InvoiceID equals it exactly.
                if (invoices.Any() && !string.IsNullOrEmpty(documentIdentifier))
                {
                    invoices = invoices.Where(d => d.InvoiceID == documentIdentifier).ToArray();
                }

                foreach (var invoice in invoices)
                {
                    // BuyerId and BuyerAdditionalId are copied raw from the provider, so they
                    // carry whatever prefix the provider returns rather than being re-normalized.
                    var outboxDocument = new CoreModels.Documents.OutboxDocumentListItem()
                    {
                        BuyerId = invoice.BuyerID,
                        BuyerAdditionalId = invoice.AdditionalBuyerID,
                        SupplierDocumentId = invoice.SupplierInvoiceID,
                        DocumentId = invoice.InvoiceID,
                        DocumentDate = invoice.InvoiceIssueDate,
                        DocumentIssueDate = invoice.InvoiceIssueDate,
                        Currency = invoice.DocumentCurrencyCode,
                        PayableAmount = invoice.InvoicePayableAmount,
                        BuyerRegistrationName = invoice.BuyerRegistrationName,
                        ProviderStatusId = invoice.InvoiceStatus != null ? ((int)invoice.InvoiceStatus.StatusCode).ToString() : null,
                        ProviderStatusName = invoice.InvoiceStatus != null ? invoice.InvoiceStatus.StatusCode.ToString() : null
                    };

                    if (invoice.InvoiceStatus != null)
                    {
                        outboxDocument.DocumentStatus = Map(invoice.InvoiceStatus.StatusCode);

                        // Unlike the inbox parser, IsDocumentReasonCodeSpecified is set here
                        // together with the reason name, e.g. "NOT_VAT_REASON".
                        if (invoice.InvoiceStatus.CodeReasonSpecified)
                        {
                            outboxDocument.DocumentReasonCode = invoice.InvoiceStatus.CodeReason.ToString();
                            outboxDocument.IsDocumentReasonCodeSpecified = true;
                        }

                        outboxDocument.Note = invoice.InvoiceStatus.Note;
                        outboxDocument.IsDocumentStatusSpecified = true;

                        // The simplified status is set only inside the status check here, so an
                        // invoice without a status keeps the model default. The mapping matches
                        // the inbox one: receipt-type statuses become Received, Rejected stays,
                        // payment statuses become Paid.
                        switch (outboxDocument.DocumentStatus)
                        {
                            case Enums.DocumentStatusEnum.Received:
                                outboxDocument.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Received;
                                break;
                            case Enums.DocumentStatusEnum.ReceivingConfirmed:
                                outboxDocument.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Received;
                                break;
                            case Enums.DocumentStatusEnum.Approved:
                                outboxDocument.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Received;
                                break;
                            case Enums.DocumentStatusEnum.Rejected:
                                outboxDocument.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Rejected;
                                break;
                            case Enums.DocumentStatusEnum.PaymentFulfilled:
                                outboxDocument.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Paid;
                                break;
                            case Enums.DocumentStatusEnum.PaymentPartiallyFulfilled:
                                outboxDocument.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Paid;
                                break;
                            case Enums.DocumentStatusEnum.PaymentReceived:
                                outboxDocument.ElectronicDocumentStatus = Enums.ElectronicDocumentStatusEnum.Paid;
                                break;
                        }
                    }


                    outboxDocument.IsPayableAmountSpecified = true;

                    outboxInvoices.Add(outboxDocument);
                }

                return outboxInvoices;
            }

            return outboxInvoices;
        }

        /// <summary>
        /// Validates the acknowledgement of a buyer-side status change; it returns nothing on
        /// success and throws FiscalizationException otherwise.
        /// </summary>
        public void ProcessChangeB2BIncomingInvoiceStatus(string changeIncomingInvoiceStatusResponse)
        {
            var changeIncomingInvoiceStatus = Helpers.Xml.XmlHelper.DeserializeSoapBody<Contracts.Fina.B2BWebService.ChangeB2BIncomingInvoiceStatusAckMsg>(changeIncomingInvoiceStatusResponse);


            if (changeIncomingInvoiceStatus == null)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("EmptyResponse", "Odgovor od providera nije moguće obraditi"));
            }

            // The Error element is checked before the acknowledgement, so a provider error is
            // reported through CreateErrorFromErrorType with its own code and text even when the
            // acknowledgement is also negative.
            if (changeIncomingInvoiceStatus.Error != null)
            {
                var error = changeIncomingInvoiceStatus.Error;
                if (error == null)
                {
                    throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("EmptyResponse", "Odgovor od providera nije moguće obraditi"));
                }
                
                throw new Exceptions.FiscalizationException(CreateErrorFromErrorType(error, "ChangeB2BIncomingInvoiceErrorResponse", "ChangeB2BIncomingInvoice - Pogreška kod obrade zahtjeva na provideru."));
                
            }

            // With no error element, success still requires ACCEPTED; any other status throws
            // NotAccepted with the acknowledgement code and text.
            if (changeIncomingInvoiceStatus.MessageAck.AckStatus != Contracts.Fina.B2BWebService.AckStatusType.ACCEPTED)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("NotAccepted", $"Zahtjev nije prihvaćen. Oznaka: {changeIncomingInvoiceStatus.MessageAck.AckStatusCode}, Opis greške: {changeIncomingInvoiceStatus.MessageAck.AckStatusText}"));
            }
        }

        /// <summary>
        /// Parses the reply for one outgoing invoice. The payload bytes are deserialized into a
        /// typed UBL invoice or credit note, and the same bytes are also kept as original XML text.
        /// </summary>
        public FinaModels.OutgoingDocumentResult ProcessGetB2BOutgoingInvoice(string documentIdentifier, string getOutgoingDocumentResponse)
        {
            var outgoingDocument = Helpers.Xml.XmlHelper.DeserializeSoapBody<Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceAckMsg>(getOutgoingDocumentResponse);

            if (outgoingDocument == null)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("EmptyResponse", "Odgovor od providera nije moguće obraditi"));
            }

            if (outgoingDocument.MessageAck.AckStatus != Contracts.Fina.B2BWebService.AckStatusType.ACCEPTED)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("NotAccepted", $"Zahtjev nije prihvaćen. Oznaka: {outgoingDocument.MessageAck.AckStatusCode}, Opis greške: {outgoingDocument.MessageAck.AckStatusText}"));
            }

            if (outgoingDocument.Item is Contracts.Fina.B2BWebService.ErrorType)
            {
                var error = outgoingDocument.Item as Contracts.Fina.B2BWebService.ErrorType;
                if (error != null)
                {
                    throw new Exceptions.FiscalizationException(CreateErrorFromErrorType(error, "GetB2BOutgoingInvoiceErrorResponse", "GetB2BOutgoingInvoice - Pogreška kod obrade zahtjeva na provideru."));
                }
                else
                {
                    throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("InvalidErrorResponse", "Odgovor od providera nije moguće obraditi"));
                }
            }
            else if (outgoingDocument.Item is Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceAckMsgB2BOutgoingInvoice)
            {
                var invoice = outgoingDocument.Item as Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceAckMsgB2BOutgoingInvoice;
                if (invoice == null)
                {
                    throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("InvoiceNoteFound", $"Dokument Id: {documentIdentifier} nije pronađen."));
                }

                var documentResult = new FinaModels.OutgoingDocumentResult();


                // The outgoing envelope uses the ItemChoiceType1 enum, while the incoming envelope
                // uses ItemChoiceType; the two are not interchangeable.
                if (invoice.OutgoingInvoiceEnvelope.ItemElementName == Contracts.Fina.B2BWebService.ItemChoiceType1.InvoiceEnvelope)
                {
                    // Byte payload is deserialized straight into the UBL InvoiceType; a null
                    // result means the bytes didn't form a readable invoice and throws
                    // InvalidInvoice.
                    var ublInvoice = Helpers.Xml.XmlHelper.DeserializeFromXmlBytes<Contracts.Ubl.InvoiceType>(invoice.OutgoingInvoiceEnvelope.Item);
                    if (ublInvoice == null)
                    {
                        throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("InvalidInvoice", "Neispravan UBL račun u odgovoru od providera"));
                    }

                    // The original XML is taken from the same bytes independently of the typed
                    // object, so the result holds both the parsed model and the text as received.
                    var originalXml = Helpers.ExtensionMethods.ToOriginalXmlDocumentString(
                        invoice.OutgoingInvoiceEnvelope.Item);

                    var ublDocument = new CoreModels.Documents.ElectronicDocument(ublInvoice);
                    documentResult.Document = ublDocument;
                    documentResult.DocumentIdentifier = invoice.InvoiceID;
                    documentResult.DocumentStatus = Map(invoice.InvoiceStatus.StatusCode);
                    documentResult.OriginalXmlDocument = originalXml;

                    return documentResult;
                }
                else if (invoice.OutgoingInvoiceEnvelope.ItemElementName == Contracts.Fina.B2BWebService.ItemChoiceType1.CreditNoteEnvelope)
                {
                    // Credit notes take the same path with CreditNoteType; a payload that doesn't
                    // deserialize throws InvalidCreditNote.
                    var ublCreditnote = Helpers.Xml.XmlHelper.DeserializeFromXmlBytes<Contracts.Ubl.CreditNoteType>(invoice.OutgoingInvoiceEnvelope.Item);
                    if (ublCreditnote == null)
                    {
                        throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("InvalidCreditNote", "Neispravan UBL u odgovoru od providera"));
                    }

                    var originalXml = Helpers.ExtensionMethods.ToOriginalXmlDocumentString(
                        invoice.OutgoingInvoiceEnvelope.Item);

                    var ublDocument = new CoreModels.Documents.ElectronicDocument(ublCreditnote);
                    documentResult.Document = ublDocument;
                    documentResult.DocumentIdentifier = invoice.InvoiceID;
                    documentResult.DocumentStatus = Map(invoice.InvoiceStatus.StatusCode);
                    documentResult.OriginalXmlDocument = originalXml;

                    return documentResult;
                }
                else
                {
                    throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("UnknownDocumentType", "Nepoznat tip dokumenta u odgovoru od providera"));
                }
            }

            // Falls through here when Item is neither an error nor an outgoing invoice, such as a
            // null item.
            throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("InvoiceNoteFound", $"Dokument Id: {documentIdentifier} nije pronađen."));
        }

        /// <summary>
        /// Validates the echo reply only; success means an ACCEPTED acknowledgement and nothing is
        /// returned. A null body or any other status throws, with EchoResponseEmpty or
        /// EchoNotAccepted.
        /// </summary>
        public void ProcessEchoResponse(string echoResponse)
        {
            var echoAck = Helpers.Xml.XmlHelper.DeserializeSoapBody<Contracts.Fina.SendB2BWebService.EchoAckMsg>(echoResponse);
            if (echoAck == null)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("EchoResponseEmpty", "Echo odgovor je prazan"));
            }
            if (echoAck.MessageAck.AckStatus != Contracts.Fina.SendB2BWebService.AckStatusType.ACCEPTED)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("EchoNotAccepted", $"Echo zahtjev nije prihvaćen. Greška: {echoAck.MessageAck.AckStatusText}"));
            }
        }


        /// <summary>
        /// Returns the provider's invoice ID after a send. It throws on a missing body, a
        /// non-ACCEPTED acknowledgement or an incorrect-invoice result, and returns null when the
        /// processing item is neither outcome.
        /// </summary>
        public string ProcessSendB2BOutgoingInvoiceResponse(string sendOutgoingInvoiceResponse)
        {
            var sendOutgoingInvoice = Helpers.Xml.XmlHelper.DeserializeSoapBody<Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceAckMsg>(sendOutgoingInvoiceResponse);
            if (sendOutgoingInvoice == null)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("SendOutgoingInvoiceResponseEmpty", "SendOutgoingInvoice odgovor je prazan"));
            }
            if (sendOutgoingInvoice.MessageAck.AckStatus != Contracts.Fina.SendB2BWebService.AckStatusType.ACCEPTED)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("SendOutgoingInvoiceNotAccepted", $"SendOutgoingInvoice zahtjev nije prihvaćen. Oznaka: {sendOutgoingInvoice.MessageAck.AckStatusCode}, Opis greške: {sendOutgoingInvoice.MessageAck.AckStatusText}"));
            }

            // The processing element holds either a correct-invoice or an incorrect-invoice
            // result; the acknowledgement alone does not say whether the document was accepted.
            var processingType = sendOutgoingInvoice.B2BOutgoingInvoiceEnvelope.B2BOutgoingInvoiceProcessing.Item;

            if (processingType is Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceAckMsgB2BOutgoingInvoiceEnvelopeB2BOutgoingInvoiceProcessingCorrectB2BOutgoingInvoice)
            {
                return (processingType as Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceAckMsgB2BOutgoingInvoiceEnvelopeB2BOutgoingInvoiceProcessingCorrectB2BOutgoingInvoice).InvoiceID;
            }
            else if (processingType is Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceAckMsgB2BOutgoingInvoiceEnvelopeB2BOutgoingInvoiceProcessingIncorrectB2BOutgoingInvoice)
            {
                var errorType = processingType as Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceAckMsgB2BOutgoingInvoiceEnvelopeB2BOutgoingInvoiceProcessingIncorrectB2BOutgoingInvoice;
                // An incorrect invoice throws with the code "SendOutgoingInvoice" and a message
                // built from the provider's ErrorCode and ErrorMessage, e.g. "Code: E1, Error:
                // ...".
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("SendOutgoingInvoice", $"Code: {errorType.ErrorCode}, Error: {errorType.ErrorMessage}"));
            }


            // Callers get null, not an exception, when the reply carries neither outcome, so a
            // null return has to be treated as "no invoice ID received".
            return null;
        }

        /// <summary>
        /// Builds the supplier-side status change that reports a payment on an outgoing invoice.
        /// The status code is always PAYMENT_RECEIVED, and the date, amount and means code come
        /// from the request. ProcessChangeOutgoingInvoiceStatusResponse checks the reply.
        /// </summary>
        public Contracts.Fina.B2BWebService.ChangeB2BOutgoingInvoiceStatusMsg BuildChangeOutgoingInvoiceStatusRequest(Messaging.MarkInvoiceAsPaidRequest request)
        {
            var supplierTaxId = !string.IsNullOrEmpty(this._settings.Organization.TaxNumber)
                ? $"{this._settings.Organization.TaxNumberPrefix}:{this._settings.Organization.TaxNumber}"
                : null;

            var documentIdentifier = request.DocumentIdentifier;

            // The invoice is referenced through the FinaInvoice item carrying the provider's
            // InvoiceID, so the identifier must be the provider's ID.
            var innerRequest = new Contracts.Fina.B2BWebService.ChangeB2BOutgoingInvoiceStatusMsg()
            {
                HeaderSupplier = new Contracts.Fina.B2BWebService.HeaderSupplierType
                {
                    MessageID = Guid.NewGuid().ToString("N"),
                    SupplierID = supplierTaxId,
                    MessageType = FinaMessageTypes.ChangeB2BOutgoingInvoiceStatus
                },

                Data = new Contracts.Fina.B2BWebService.ChangeB2BOutgoingInvoiceStatusMsgData()
                {
                    B2BOutgoingInvoiceStatus = new Contracts.Fina.B2BWebService.ChangeB2BOutgoingInvoiceStatusMsgDataB2BOutgoingInvoiceStatus()
                    {
                        Item = new Contracts.Fina.B2BWebService.ChangeB2BOutgoingInvoiceStatusMsgDataB2BOutgoingInvoiceStatusFinaInvoice()
                        {
                            InvoiceID = documentIdentifier
                        },
                        OutgoingInvoiceStatus = new Contracts.Fina.B2BWebService.OutgoingInvoiceStatusType()
                        {
                            PayedDate = request.PaymentDate,
                            PayedAmount = request.PaidAmount,
                            PaymentMeansCode = request.PaymentMethod,
                            StatusCode = Contracts.Fina.B2BWebService.OutgoingInvoiceStatusTypeStatusCode.PAYMENT_RECEIVED
                        }
                    }
                }
            };

            return innerRequest;
        }

        /// <summary>
        /// Validates the reply to a payment status change; nothing is returned on success.
        /// </summary>
        public void ProcessChangeOutgoingInvoiceStatusResponse(string changeOutgoingInvoiceStatusResponse)
        {
            var changeOutgoingInvoiceStatus = Helpers.Xml.XmlHelper.DeserializeSoapBody<Contracts.Fina.B2BWebService.ChangeB2BOutgoingInvoiceStatusAckMsg>(changeOutgoingInvoiceStatusResponse);
            if (changeOutgoingInvoiceStatus == null)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("EmptyResponse", "Odgovor od providera nije moguće obraditi"));
            }

            // A non-ACCEPTED acknowledgement throws with the acknowledgement's code and text.
            if (changeOutgoingInvoiceStatus.MessageAck.AckStatus != Contracts.Fina.B2BWebService.AckStatusType.ACCEPTED)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("ChangeOutgoingInvoiceStatusNotAccepted", $"ChangeOutgoingInvoiceStatus zahtjev nije prihvaćen. Oznaka: {changeOutgoingInvoiceStatus.MessageAck.AckStatusCode}, Opis greške: {changeOutgoingInvoiceStatus.MessageAck.AckStatusText}"));
            }

            // An ACCEPTED acknowledgement can still carry an Error element; that case also throws,
            // using the error's ErrorCode and ErrorMessage under the same error code.
            if (changeOutgoingInvoiceStatus.MessageAck.AckStatus == Contracts.Fina.B2BWebService.AckStatusType.ACCEPTED && changeOutgoingInvoiceStatus.Error != null)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("ChangeOutgoingInvoiceStatusNotAccepted", $"ChangeOutgoingInvoiceStatus zahtjev nije prihvaćen. Oznaka: {changeOutgoingInvoiceStatus.Error.ErrorCode}, Opis greške: {changeOutgoingInvoiceStatus.Error.ErrorMessage}"));
            }
        }

        /// <summary>
        /// Serializes a JSON request for a signing service: the certificate as Base64 PFX, its
        /// password, the XML to sign and the tag name. ProcessSigningResponse reads the reply,
        /// whose SignedXml string has the form the send and reporting builders take as signedXml.
        /// </summary>
        public string BuildSigningRequest(string tagName, string documentXml)
        {
            // The certificate is exported as PFX protected by the configured password, then
            // Base64-encoded so it fits in a JSON string field.
            var certificateBytes = this._settings.Authentication.Certificate.Export(X509ContentType.Pfx,
                this._settings.Authentication.CertificatePassword);

            var request = JsonConvert.SerializeObject(new FinaModels.SignDocumentRequest()
            {
                CertificateBase64 = Convert.ToBase64String(certificateBytes),
                CertificatePassword = this._settings.Authentication.CertificatePassword,
                TagName = tagName,
                Xml = documentXml
            });

            return request;
        }

        /// <summary>
        /// Parses the signing service's JSON reply. A null object or an empty SignedXml throws
        /// SigningFailed, so a returned response always has signed XML text.
        /// </summary>
        public FinaModels.SignDocumentResponse ProcessSigningResponse(string signingResponse)
        {
            var response = JsonConvert.DeserializeObject<FinaModels.SignDocumentResponse>(signingResponse);
            if (response == null || string.IsNullOrEmpty(response.SignedXml))
            {
                throw new Exceptions.FiscalizationException(
                    new Messaging.FiscalizationError("SigningFailed", "Potpisivanje dokumenta nije uspjelo")
                );
            }
            return response;
        }

        /// <summary>
        /// Builds the reporting message for a document that was not delivered. Its validation, ID
        /// normalization, envelope choice and byte encoding are the same steps as
        /// BuildSendOutgoingInvoice, but with the reporting message type and contract types.
        /// </summary>
        public Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceReportingMsg BuildReportUndeliveredDocumentRequest(Messaging.ReportUndeliveredDocumentRequest request, string signedXml)
        {
            var document = request.Document;
            var supplierTaxId = request.SupplierId;
            var supplierDocumentId = request.SupplierInvoiceId;
            var buyerId = request.BuyerId;
            var buyerAdditionalId = request.BuyerAdditionalId;

            // Supplier and buyer IDs are both required here as well; either one missing throws
            // before any other work.
            if (string.IsNullOrEmpty(supplierTaxId))
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("MissingSupplierId", "SupplierId je obavezan"));
            }

            if (string.IsNullOrEmpty(buyerId))
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("MissingBuyerId", "BuyerId je obavezan"));
            }

            // Normalize SupplierId to "9934:xxx" format
            var supplierNumbersOnly = new string(supplierTaxId.Where(char.IsDigit).ToArray());
            // A supplier ID with no digits cannot be normalized and throws InvalidSupplierId.
            if (string.IsNullOrEmpty(supplierNumbersOnly))
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("InvalidSupplierId", "SupplierId mora sadržavati brojeve"));
            }
            // Same rule as for sending: a colon keeps the ID as given, otherwise the digits are
            // placed behind the "9934:" prefix, e.g. "HR123" becomes "9934:123".
            var normalizedSupplierId = supplierTaxId.Contains(":") ? supplierTaxId : $"9934:{supplierNumbersOnly}";

            // Normalize BuyerId to "9934:xxx" format
            var buyerNumbersOnly = new string(buyerId.Where(char.IsDigit).ToArray());
            // Buyer IDs without digits pass through unchanged; those with a colon are kept; others
            // become "9934:" plus their digits.
            var normalizedBuyerId = string.IsNullOrEmpty(buyerNumbersOnly) ? buyerId :
                buyerId.Contains(":") ? buyerId : $"9934:{buyerNumbersOnly}";

            string normalizedBuyerAdditionalId = null;
            if (!string.IsNullOrEmpty(buyerAdditionalId))
            {
                normalizedBuyerAdditionalId = buyerAdditionalId.Contains(":") ? buyerAdditionalId : $"HR99:{buyerAdditionalId}";
            }

            // The reporting envelope in the send service uses its own ItemChoiceType1, separate
            // from the ItemChoiceType used by the send message above.
            var itemChoiceType = default(Contracts.Fina.SendB2BWebService.ItemChoiceType1);
            if (document.DocumentType == Enums.DocumentTypeEnum.Invoice)
            {
                itemChoiceType = Contracts.Fina.SendB2BWebService.ItemChoiceType1.InvoiceEnvelope;
            }
            else if (document.DocumentType == Enums.DocumentTypeEnum.CreditNote)
            {
                itemChoiceType = Contracts.Fina.SendB2BWebService.ItemChoiceType1.CreditNoteEnvelope;
            }
            else
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("Unknown document type", $"Tip dokumenta za slanje nije podržan: {document.DocumentType.ToString()}"));
            }

            // The signed XML must be sent as UTF-8 encoded bytes, not as base64 string
            var xmlBytes = System.Text.Encoding.UTF8.GetBytes(signedXml);

            // The reporting message gets a fresh message ID and the
            // SendB2BOutgoingInvoiceReporting type; the other envelope fields match the ones a
            // normal send would carry.
            var outerRequest = new Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceReportingMsg
            {
                HeaderSupplier = new Contracts.Fina.SendB2BWebService.HeaderSupplierType
                {
                    MessageID = Guid.NewGuid().ToString("N"),
                    SupplierID = normalizedSupplierId,
                    MessageType = FinaMessageTypes.SendB2BOutgoingInvoiceReporting
                },
                Data = new Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceReportingMsgData()
                {
                    B2BOutgoingInvoiceEnvelope = new Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceReportingMsgDataB2BOutgoingInvoiceEnvelope()
                    {
                        BuyerID = normalizedBuyerId,
                        AdditionalBuyerID = normalizedBuyerAdditionalId,
                        ItemElementName = itemChoiceType,
                        Item = xmlBytes, // Pass raw bytes, not base64 string
                        SpecificationIdentifier = Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceReportingMsgDataB2BOutgoingInvoiceEnvelopeSpecificationIdentifier.urnceneuen169312017complianturnmfingovhrcius202510conformanturnmfingovhrext202510,
                        SupplierInvoiceID = supplierDocumentId,
                        XMLStandard = Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceReportingMsgDataB2BOutgoingInvoiceEnvelopeXMLStandard.UBL
                    }
                }
            };

            return outerRequest;
        }

        /// <summary>
        /// Validates the reporting reply, throwing on a missing body or a non-ACCEPTED
        /// acknowledgement; no payload is read and nothing is returned.
        /// </summary>
        public void ProcessReportUndeliveredDocumentRequest(string sendB2BOutgoingInvoiceReportingResponse)
        {
            var sendOutgoingInvoiceReporting = Helpers.Xml.XmlHelper.DeserializeSoapBody<Contracts.Fina.SendB2BWebService.SendB2BOutgoingInvoiceReportingAckMsg>(sendB2BOutgoingInvoiceReportingResponse);
            if (sendOutgoingInvoiceReporting == null)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("EmptyResponse", "Odgovor od providera nije moguće obraditi"));
            }

            if (sendOutgoingInvoiceReporting.MessageAck.AckStatus != Contracts.Fina.SendB2BWebService.AckStatusType.ACCEPTED)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("SendB2BOutgoingInvoiceReportingNotAccepted", $"SendB2BOutgoingInvoiceReporting zahtjev nije prihvaćen. Oznaka: {sendOutgoingInvoiceReporting.MessageAck.AckStatusCode}, Opis greške: {sendOutgoingInvoiceReporting.MessageAck.AckStatusText}"));
            }
        }

        /// <summary>
        /// Requests the fiscalization and payment-report status of one outgoing invoice; the built
        /// message must also be passed to ProcessGetOutgoingDocumentFiscalizationStatus.
        /// </summary>
        public Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceFiskStatusMsg BuildGetOutgoingDocumentFiscalizationStatusRequest(string documentIdentifier)
        {
            var supplierTaxId = !string.IsNullOrEmpty(this._settings.Organization.TaxNumber)
                ? $"{this._settings.Organization.TaxNumberPrefix}:{this._settings.Organization.TaxNumber}"
                : null;

            return new Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceFiskStatusMsg
            {
                HeaderSupplier = new Contracts.Fina.B2BWebService.HeaderSupplierType
                {
                    MessageID = Guid.NewGuid().ToString("N"),
                    SupplierID = supplierTaxId,
                    MessageType = FinaMessageTypes.GetB2BOutgoingInvoiceFiskStatus
                },

                Data = new Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceFiskStatusMsgData
                {
                    B2BOutgoingInvoiceFiskStatus = new Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceFiskStatusMsgDataB2BOutgoingInvoiceFiskStatus()
                    {
                        InvoiceID = documentIdentifier
                    }
                }
            };
        }

        /// <summary>
        /// Fills the caller's response object in place and returns that same instance. Provider
        /// errors are recorded in response.Errors instead of thrown, so the caller must supply a
        /// response whose Errors, Fiscalization and PaymentReport members are already created.
        /// </summary>
        public Messaging.GetOutgoingDocumentFiskStatusResponse ProcessGetOutgoingDocumentFiscalizationStatus(Messaging.GetOutgoingDocumentFiskStatusResponse response, string finaResponse, Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceFiskStatusMsg request)
        {
            var outgoingInvoiceFiskStatus = Helpers.Xml.XmlHelper.DeserializeSoapBody<Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceFiskStatusAckMsg>(finaResponse);
            if (outgoingInvoiceFiskStatus == null)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("EmptyResponse", "Odgovor od providera nije moguće obraditi"));
            }

            // Only a missing body or a non-ACCEPTED acknowledgement throws; an error item below
            // does not.
            if (outgoingInvoiceFiskStatus.MessageAck.AckStatus != Contracts.Fina.B2BWebService.AckStatusType.ACCEPTED)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("NotAccepted", $"Zahtjev nije prihvaćen. Oznaka: {outgoingInvoiceFiskStatus.MessageAck.AckStatusCode}, Opis greške: {outgoingInvoiceFiskStatus.MessageAck.AckStatusText}"));
            }

            var item = outgoingInvoiceFiskStatus.Item;

            // An error item adds an entry to Errors, takes the document ID from the original
            // request because the reply carries none, and sets both statuses to None.
            if (item is Contracts.Fina.B2BWebService.ErrorType)
            {
                var error = item as Contracts.Fina.B2BWebService.ErrorType;

                if (error != null)
                {
                    response.Errors.Add(new Messaging.FiscalizationError("ErrorResponse", $"Provider je vratio pogrešku. Oznaka: {error.ErrorCode}, Opis greške: {error.ErrorMessage}"));
                    response.DocumentIdentifier = request.Data.B2BOutgoingInvoiceFiskStatus.InvoiceID;
                    response.Fiscalization.Status = Enums.FiscalizationStatusEnum.None;
                    response.PaymentReport.Status = Enums.FiscalizationStatusEnum.None;
                }
                else
                {
                    throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("InvalidErrorResponse", "Odgovor od providera nije moguće obraditi"));
                }
            }
            else
            {
                // Any item that is not an error, including a null one, must be the status element;
                // otherwise InvalidResponse is thrown.
                var invoice = item as Contracts.Fina.B2BWebService.GetB2BOutgoingInvoiceFiskStatusAckMsgB2BOutgoingInvoiceFiskStatus;
                if (invoice == null)
                {
                    throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("InvalidResponse", "Odgovor od providera nije moguće obraditi"));
                }

                response.DocumentIdentifier = invoice.InvoiceID;

                var fiscalStatus = invoice.FiskStatus;
                var reportPaymentStatus = invoice.ReportPaymentStatus;

                // A present status element maps its boolean to Successful or Unsuccessful and
                // copies its timestamp; a missing one gives None and leaves the date untouched.
                // E.g. FiskStatus true with a ReportPaymentStatus absent yields Successful and
                // None.
                response.Fiscalization.Status = fiscalStatus != null ? (fiscalStatus.Status ? Enums.FiscalizationStatusEnum.Successful : Enums.FiscalizationStatusEnum.Unsuccessful) : Enums.FiscalizationStatusEnum.None;
                if (fiscalStatus != null)
                {
                    response.Fiscalization.FiscalizationDate = fiscalStatus.StatusTimestamp;
                }

                response.PaymentReport.Status = reportPaymentStatus != null ? (reportPaymentStatus.Status ? Enums.FiscalizationStatusEnum.Successful : Enums.FiscalizationStatusEnum.Unsuccessful) : Enums.FiscalizationStatusEnum.None;
                if (reportPaymentStatus != null)
                {
                    response.PaymentReport.FiscalizationDate = reportPaymentStatus.StatusTimestamp;
                }
            }

            return response;
        }

        /// <summary>
        /// Requests the fiscalization and rejection-report status of one incoming invoice under the
        /// buyer ID; the same request object is later handed to
        /// ProcessGetIncomingDocumentFiscalizationStatus.
        /// </summary>
        public Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceFiskStatusMsg BuildGetIncomingDocumentFiscalizationStatusRequest(string documentIdentifier)
        {
            var buyerTaxId = !string.IsNullOrEmpty(this._settings.Organization.TaxNumber)
                ? $"{this._settings.Organization.TaxNumberPrefix}:{this._settings.Organization.TaxNumber}"
                : null;

            return new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceFiskStatusMsg
            {
                HeaderBuyer = new Contracts.Fina.B2BWebService.HeaderBuyerType
                {
                    MessageID = Guid.NewGuid().ToString("N"),
                    BuyerID = buyerTaxId,
                    MessageType = FinaMessageTypes.GetB2BIncomingInvoiceFiskStatus
                },

                Data = new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceFiskStatusMsgData
                {
                    B2BIncomingInvoiceFiskStatus = new Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceFiskStatusMsgDataB2BIncomingInvoiceFiskStatus()
                    {
                        InvoiceID = documentIdentifier
                    }
                }
            };
        }

        /// <summary>
        /// Incoming counterpart of the outgoing status parser: it fills the given response in place
        /// and returns it, tracking a rejection report instead of a payment report. The Errors,
        /// Fiscalization and RejectionReport members must exist beforehand.
        /// </summary>
        public Messaging.GetIncomingDocumentFiskStatusResponse ProcessGetIncomingDocumentFiscalizationStatus(Messaging.GetIncomingDocumentFiskStatusResponse response, string finaResponse, Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceFiskStatusMsg request)
        {
            var incomingInvoiceFiskStatus = Helpers.Xml.XmlHelper.DeserializeSoapBody<Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceFiskStatusAckMsg>(finaResponse);
            if (incomingInvoiceFiskStatus == null)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("EmptyResponse", "Odgovor od providera nije moguće obraditi"));
            }

            if (incomingInvoiceFiskStatus.MessageAck.AckStatus != Contracts.Fina.B2BWebService.AckStatusType.ACCEPTED)
            {
                throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("NotAccepted", $"Zahtjev nije prihvaćen. Oznaka: {incomingInvoiceFiskStatus.MessageAck.AckStatusCode}, Opis greške: {incomingInvoiceFiskStatus.MessageAck.AckStatusText}"));
            }

            var item = incomingInvoiceFiskStatus.Item;

            // A provider error is recorded, not thrown: the ID comes from the request and both the
            // rejection and fiscalization statuses become None.
            if (item is Contracts.Fina.B2BWebService.ErrorType)
            {
                var error = item as Contracts.Fina.B2BWebService.ErrorType;

                if (error != null)
                {
                    response.Errors.Add(new Messaging.FiscalizationError("ErrorResponse", $"Provider je vratio pogrešku. Oznaka: {error.ErrorCode}, Opis greške: {error.ErrorMessage}"));
                    response.DocumentIdentifier = request.Data.B2BIncomingInvoiceFiskStatus.InvoiceID;
                    response.RejectionReport.Status = Enums.FiscalizationStatusEnum.None;
                    response.Fiscalization.Status = Enums.FiscalizationStatusEnum.None;
                }
                else
                {
                    throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("InvalidErrorResponse", "Odgovor od providera nije moguće obraditi"));
                }
            }
            else
            {
                // A non-error item must be the incoming status element; a null or other item
                // throws InvalidResponse.
                var invoice = item as Contracts.Fina.B2BWebService.GetB2BIncomingInvoiceFiskStatusAckMsgB2BIncomingInvoiceFiskStatus;
                if (invoice == null)
                {
                    throw new Exceptions.FiscalizationException(new Messaging.FiscalizationError("InvalidResponse", "Odgovor od providera nije moguće obraditi"));
                }

                response.DocumentIdentifier = invoice.InvoiceID;

                var fiscalStatus = invoice.FiskStatus;
                var rejectionReportStatus = invoice.ReportRejectionStatus;

                response.Fiscalization.Status = fiscalStatus != null ? (fiscalStatus.Status ? Enums.FiscalizationStatusEnum.Successful : Enums.FiscalizationStatusEnum.Unsuccessful) : Enums.FiscalizationStatusEnum.None;
                if (fiscalStatus != null)
                {
                    response.Fiscalization.FiscalizationDate = fiscalStatus.StatusTimestamp;
                }

                // The rejection report follows the same rule as fiscalization: true gives
                // Successful, false Unsuccessful, absent None, with the timestamp copied only when
                // the element exists.
                response.RejectionReport.Status = rejectionReportStatus != null ? (rejectionReportStatus.Status ? Enums.FiscalizationStatusEnum.Successful : Enums.FiscalizationStatusEnum.Unsuccessful) : Enums.FiscalizationStatusEnum.None;
                if (rejectionReportStatus != null)
                {
                    response.RejectionReport.FiscalizationDate = rejectionReportStatus.StatusTimestamp;
                }

            }

            return response;
        }

        /// <summary>
        /// Formats a provider error as "{prefix} Oznaka: {ErrorCode}, Opis greške: {details}". A
        /// null error yields just the prefix under the given code.
        /// </summary>
        private Messaging.FiscalizationError CreateErrorFromErrorType(Contracts.Fina.B2BWebService.ErrorType errorType, string errorCode, string messagePrefix)
        {
            if (errorType == null)
                return new Messaging.FiscalizationError(errorCode, messagePrefix);

            string errorDetails;
            // Details join ErrorText and ErrorMessage with a space when both have content, e.g.
            // "Invalid ID" and "not found" become "Invalid ID not found". With text only, the text
            // is used; otherwise the message, even if blank.
            if (!string.IsNullOrWhiteSpace(errorType.ErrorText) && !string.IsNullOrWhiteSpace(errorType.ErrorMessage))
            {
                errorDetails = $"{errorType.ErrorText} {errorType.ErrorMessage}";
            }
            else if (!string.IsNullOrWhiteSpace(errorType.ErrorText))
            {
                errorDetails = errorType.ErrorText;
            }
            else
            {
                errorDetails = errorType.ErrorMessage;
            }

            return new Messaging.FiscalizationError(errorCode,
                $"{messagePrefix} Oznaka: {errorType.ErrorCode}, Opis greške: {errorDetails}");
        }

        /// <summary>
        /// Turns a library status into the provider's status code for outgoing requests; Undefined
        /// and any unlisted value throw ArgumentException, so callers filter out Undefined first.
        /// </summary>
        private Contracts.Fina.B2BWebService.InvoiceStatusTypeStatusCode Map(Enums.DocumentStatusEnum documentStatus)
        {
            switch (documentStatus)
            {
                case Enums.DocumentStatusEnum.Received:
                    return Contracts.Fina.B2BWebService.InvoiceStatusTypeStatusCode.RECEIVED;
                case Enums.DocumentStatusEnum.ReceivingConfirmed:
                    return Contracts.Fina.B2BWebService.InvoiceStatusTypeStatusCode.RECEIVING_CONFIRMED;
                case Enums.DocumentStatusEnum.Approved:
                    return Contracts.Fina.B2BWebService.InvoiceStatusTypeStatusCode.APPROVED;
                case Enums.DocumentStatusEnum.Rejected:
                    return Contracts.Fina.B2BWebService.InvoiceStatusTypeStatusCode.REJECTED;
                case Enums.DocumentStatusEnum.PaymentReceived:
                    return Contracts.Fina.B2BWebService.InvoiceStatusTypeStatusCode.PAYMENT_RECEIVED;
                case Enums.DocumentStatusEnum.PaymentFulfilled:
                    return Contracts.Fina.B2BWebService.InvoiceStatusTypeStatusCode.PAYMENT_FULFILLED;
                case Enums.DocumentStatusEnum.PaymentPartiallyFulfilled:
                    return Contracts.Fina.B2BWebService.InvoiceStatusTypeStatusCode.PAYMENT_PARTIALLY_FULFILLED;
                default: throw new ArgumentException($"Unknown document status value");
            }
        }

        /// <summary>
        /// Turns a provider status code into the library status when parsing replies; a code
        /// outside the seven listed ones throws ArgumentException, which aborts the whole list or
        /// document parse.
        /// </summary>
        private Enums.DocumentStatusEnum Map(Contracts.Fina.B2BWebService.InvoiceStatusTypeStatusCode statusCode)
        {
            switch (statusCode)
            {
                case Contracts.Fina.B2BWebService.InvoiceStatusTypeStatusCode.RECEIVED:
                    return Enums.DocumentStatusEnum.Received;
                case Contracts.Fina.B2BWebService.InvoiceStatusTypeStatusCode.RECEIVING_CONFIRMED:
                    return Enums.DocumentStatusEnum.ReceivingConfirmed;
                case Contracts.Fina.B2BWebService.InvoiceStatusTypeStatusCode.APPROVED:
                    return Enums.DocumentStatusEnum.Approved;
                case Contracts.Fina.B2BWebService.InvoiceStatusTypeStatusCode.REJECTED:
                    return Enums.DocumentStatusEnum.Rejected;
                case Contracts.Fina.B2BWebService.InvoiceStatusTypeStatusCode.PAYMENT_RECEIVED:
                    return Enums.DocumentStatusEnum.PaymentReceived;
                case Contracts.Fina.B2BWebService.InvoiceStatusTypeStatusCode.PAYMENT_FULFILLED:
                    return Enums.DocumentStatusEnum.PaymentFulfilled;
                case Contracts.Fina.B2BWebService.InvoiceStatusTypeStatusCode.PAYMENT_PARTIALLY_FULFILLED:
                    return Enums.DocumentStatusEnum.PaymentPartiallyFulfilled;
                default: throw new ArgumentException($"Unknown document status code value");
            }
        }
    }
}
