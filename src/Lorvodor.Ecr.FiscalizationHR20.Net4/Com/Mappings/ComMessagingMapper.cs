/*
 * Converts the COM-facing message classes in Com.Messaging and Com.Models into the library's
 * request models, and converts the library's response and list-item models back into COM classes.
 * Every request MapToModel copies its own fields and builds the nested
 * FiscalizationProviderSettings from thirteen flat provider, organization and authentication
 * values through MapToProviderSettings, which also decodes an optional Base64 certificate. Every
 * response MapToCom copies Success, turns the error list into an array through the private error
 * mapper, and converts documents and dates into strings for COM. A null request or response maps
 * to null, while null collections inside map to empty arrays or dictionaries.
 */
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using System.Linq;
using Lorvodor.Ecr.FiscalizationHR20.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Authentication;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Lorvodor.Ecr.FiscalizationHR20.Enums;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Mappings
{
    /// <summary>
    /// The public members are extension methods sharing the names MapToModel and MapToCom, so the
    /// overload is chosen by the static type of the receiver; supporting a new message pair means
    /// adding an overload for its exact Com and model types.
    /// </summary>
    public static class ComMessagingMapper
    {
        /// <summary>
        /// Apart from the custom properties, the echo request carries only provider settings.
        /// Because MapToProviderSettings can throw ArgumentException for a bad certificate, this
        /// mapper can fail even when the request is not null.
        /// </summary>
        public static EchoRequest MapToModel(this Com.Messaging.EchoRequest request)
        {
            // A null COM request yields null instead of throwing, so the caller must check the
            // result before using it.
            if (request == null)
            {
                return null;
            }

            return new EchoRequest()
            {
                CustomProperties = request.CustomProperties.MapToModel(),
                ProviderSettings = MapToProviderSettings(request.IsProduction, request.ProviderCustomConfiguration, request.ProviderType, request.ProviderAuthenticationType,
                    request.OrganizationTaxNumber, request.OrganizationTaxNumberPrefix, request.OrganizationAdditionalTaxNumber, request.OrganizationAdditionalTaxNumberPrefix,
                    request.AuthenticationUsername, request.AuthenticationPassword, request.AuthenticationApiToken, request.AuthenticationCertificateBase64, request.AuthenticationCertificatePassword),
            };
        }

        /// <summary>
        /// Errors go through the private List&lt;FiscalizationError&gt; overload, so a null error
        /// list arrives on the COM side as an empty array, not null.
        /// </summary>
        public static Com.Messaging.EchoResponse MapToCom(this EchoResponse response)
        {
            if (response == null)
            {
                return null;
            }

            return new Com.Messaging.EchoResponse
            {
                Success = response.Success,
                Errors = response.Errors.MapToCom(),
            };
        }

        /// <summary>
        /// The validate request maps to exactly the same settings as the echo request; only the
        /// target model type differs.
        /// </summary>
        public static ValidateProviderConfigurationRequest MapToModel(this Com.Messaging.ValidateProviderConfigurationRequest request)
        {
            if (request == null)
            {
                return null;
            }

            return new ValidateProviderConfigurationRequest()
            {
                CustomProperties = request.CustomProperties.MapToModel(),
                ProviderSettings = MapToProviderSettings(request.IsProduction, request.ProviderCustomConfiguration, request.ProviderType, request.ProviderAuthenticationType,
                    request.OrganizationTaxNumber, request.OrganizationTaxNumberPrefix, request.OrganizationAdditionalTaxNumber, request.OrganizationAdditionalTaxNumberPrefix,
                    request.AuthenticationUsername, request.AuthenticationPassword, request.AuthenticationApiToken, request.AuthenticationCertificateBase64, request.AuthenticationCertificatePassword),
            };
        }

        public static Com.Messaging.ValidateProviderConfigurationResponse MapToCom(this ValidateProviderConfigurationResponse response)
        {
            if (response == null)
            {
                return null;
            }

            return new Com.Messaging.ValidateProviderConfigurationResponse
            {
                Success = response.Success,
                Errors = response.Errors.MapToCom(),
            };
        }

        /// <summary>
        /// Besides the settings, the buyer and supplier identifiers are copied unchanged, and the
        /// raw DocumentXml string is wrapped in a new ElectronicDocument; this mapper does not
        /// inspect the XML itself.
        /// </summary>
        public static SendOutgoingDocumentRequest MapToModel(this Com.Messaging.SendOutgoingDocumentRequest request)
        {
            if (request == null)
            {
                return null;
            }

            return new SendOutgoingDocumentRequest()
            {
                CustomProperties = request.CustomProperties.MapToModel(),
                ProviderSettings = MapToProviderSettings(request.IsProduction, request.ProviderCustomConfiguration, request.ProviderType, request.ProviderAuthenticationType,
                    request.OrganizationTaxNumber, request.OrganizationTaxNumberPrefix, request.OrganizationAdditionalTaxNumber, request.OrganizationAdditionalTaxNumberPrefix,
                    request.AuthenticationUsername, request.AuthenticationPassword, request.AuthenticationApiToken, request.AuthenticationCertificateBase64, request.AuthenticationCertificatePassword),
                BuyerAdditionalId = request.BuyerAdditionalId,
                BuyerId = request.BuyerId,
                SupplierId = request.SupplierId,
                SupplierInvoiceId = request.SupplierInvoiceId,
                Document = new ElectronicDocument(request.DocumentXml),
            };
        }

        /// <summary>
        /// The identifier returned by the send operation is copied unchanged next to Success and
        /// Errors.
        /// </summary>
        public static Com.Messaging.SendOutgoingDocumentResponse MapToCom(this SendOutgoingDocumentResponse response)
        {
            if (response == null)
            {
                return null;
            }

            return new Com.Messaging.SendOutgoingDocumentResponse
            {
                Success = response.Success,
                Errors = response.Errors.MapToCom(),
                DocumentIdentifier = response.DocumentIdentifier,
            };
        }

        /// <summary>
        /// DateFrom and DateTo reach the model through TryParseToDateTime, while DocumentStatus is
        /// passed through without conversion.
        /// </summary>
        public static QueryInboxRequest MapToModel(this Com.Messaging.QueryInboxRequest request)
        {
            if (request == null)
            {
                return null;
            }

            return new QueryInboxRequest()
            {
                CustomProperties = request.CustomProperties.MapToModel(),
                DateFrom = request.DateFrom.TryParseToDateTime(),
                DateTo = request.DateTo.TryParseToDateTime(),
                DocumentStatus = request.DocumentStatus,
                ProviderSettings = MapToProviderSettings(request.IsProduction, request.ProviderCustomConfiguration, request.ProviderType, request.ProviderAuthenticationType,
                    request.OrganizationTaxNumber, request.OrganizationTaxNumberPrefix, request.OrganizationAdditionalTaxNumber, request.OrganizationAdditionalTaxNumberPrefix,
                    request.AuthenticationUsername, request.AuthenticationPassword, request.AuthenticationApiToken, request.AuthenticationCertificateBase64, request.AuthenticationCertificatePassword),
            };
        }

        public static Com.Messaging.QueryInboxResponse MapToCom(this QueryInboxResponse response)
        {
            if (response == null)
            {
                return null;
            }

            // A null Documents list becomes a zero-length array, so COM clients can always read
            // its length.
            return new Com.Messaging.QueryInboxResponse
            {
                Success = response.Success,
                Errors = response.Errors.MapToCom(),
                Documents = response.Documents != null ? response.Documents.Select(s =>
                {
                    // Each entry goes through the InboxDocumentListItem overload below, and a null
                    // entry becomes a null slot in the resulting array.
                    return s.MapToCom();
                }).ToArray() : new Com.Models.InboxDocumentListItem[0],
            };
        }

        /// <summary>
        /// Only the document identifier is added to the common settings and custom properties.
        /// </summary>
        public static GetIncomingDocumentRequest MapToModel(this Com.Messaging.GetIncomingDocumentRequest request)
        {
            if (request == null)
            {
                return null;
            }

            return new GetIncomingDocumentRequest()
            {
                CustomProperties = request.CustomProperties.MapToModel(),
                ProviderSettings = MapToProviderSettings(request.IsProduction, request.ProviderCustomConfiguration, request.ProviderType, request.ProviderAuthenticationType,
                    request.OrganizationTaxNumber, request.OrganizationTaxNumberPrefix, request.OrganizationAdditionalTaxNumber, request.OrganizationAdditionalTaxNumberPrefix,
                    request.AuthenticationUsername, request.AuthenticationPassword, request.AuthenticationApiToken, request.AuthenticationCertificateBase64, request.AuthenticationCertificatePassword),
                DocumentIdentifier = request.DocumentIdentifier,
            };
        }

        /// <summary>
        /// The model's Document is turned back into text with SerializeToXmlString, which is the
        /// reverse of the DocumentXml string the send request wraps.
        /// </summary>
        public static Com.Messaging.GetIncomingDocumentResponse MapToCom(this GetIncomingDocumentResponse response)
        {
            if (response == null)
            {
                return null;
            }

            return new Com.Messaging.GetIncomingDocumentResponse()
            {
                Success = response.Success,
                Errors = response.Errors.MapToCom(),
                DocumentIdentifier = response.DocumentIdentifier,
                DocumentStatus = response.DocumentStatus,
                DocumentXml = response.Document.SerializeToXmlString(),
            };
        }

        /// <summary>
        /// Uses the same date conversion as the inbox query; the different order of the
        /// initializers does not change the result.
        /// </summary>
        public static QueryOutboxRequest MapToModel(this Com.Messaging.QueryOutboxRequest request)
        {
            if (request == null)
            {
                return null;
            }

            return new QueryOutboxRequest()
            {
                CustomProperties = request.CustomProperties.MapToModel(),
                ProviderSettings = MapToProviderSettings(request.IsProduction, request.ProviderCustomConfiguration, request.ProviderType, request.ProviderAuthenticationType,
                    request.OrganizationTaxNumber, request.OrganizationTaxNumberPrefix, request.OrganizationAdditionalTaxNumber, request.OrganizationAdditionalTaxNumberPrefix,
                    request.AuthenticationUsername, request.AuthenticationPassword, request.AuthenticationApiToken, request.AuthenticationCertificateBase64, request.AuthenticationCertificatePassword),
                DocumentStatus = request.DocumentStatus,
                DateFrom = request.DateFrom.TryParseToDateTime(),
                DateTo = request.DateTo.TryParseToDateTime(),
            };
        }

        /// <summary>
        /// Has the same shape as the incoming-document request, with the identifier as the only
        /// extra field.
        /// </summary>
        public static GetOutgoingDocumentRequest MapToModel(this Com.Messaging.GetOutgoingDocumentRequest request)
        {
            if (request == null)
            {
                return null;
            }

            return new GetOutgoingDocumentRequest()
            {
                CustomProperties = request.CustomProperties.MapToModel(),
                ProviderSettings = MapToProviderSettings(request.IsProduction, request.ProviderCustomConfiguration, request.ProviderType, request.ProviderAuthenticationType,
                    request.OrganizationTaxNumber, request.OrganizationTaxNumberPrefix, request.OrganizationAdditionalTaxNumber, request.OrganizationAdditionalTaxNumberPrefix,
                    request.AuthenticationUsername, request.AuthenticationPassword, request.AuthenticationApiToken, request.AuthenticationCertificateBase64, request.AuthenticationCertificatePassword),
                DocumentIdentifier = request.DocumentIdentifier,
            };
        }

        /// <summary>
        /// Mirrors the incoming-document response: the status and identifier are copied and the
        /// Document is serialized to an XML string.
        /// </summary>
        public static Com.Messaging.GetOutgoingDocumentResponse MapToCom(this GetOutgoingDocumentResponse response)
        {
            if (response == null)
            {
                return null;
            }

            return new Com.Messaging.GetOutgoingDocumentResponse()
            {
                Success = response.Success,
                Errors = response.Errors.MapToCom(),
                DocumentIdentifier = response.DocumentIdentifier,
                DocumentStatus = response.DocumentStatus,
                DocumentXml = response.Document.SerializeToXmlString(),
            };
        }

        /// <summary>
        /// As with the inbox query, a null Documents list becomes a zero-length array, and each
        /// entry is converted by the OutboxDocumentListItem overload.
        /// </summary>
        public static Com.Messaging.QueryOutboxResponse MapToCom(this QueryOutboxResponse response)
        {
            if (response == null)
            {
                return null;
            }

            return new Com.Messaging.QueryOutboxResponse
            {
                Success = response.Success,
                Errors = response.Errors.MapToCom(),
                Documents = response.Documents != null ? response.Documents.Select(s =>
                {
                    return s.MapToCom();
                }).ToArray() : new Com.Models.OutboxDocumentListItem[0],
            };
        }

        /// <summary>
        /// Copies one inbox entry into its COM counterpart: identifiers, amounts, reason code and
        /// status are copied as they are, while InvoiceDate, InvoiceIssueDate and InvoiceTimestamp
        /// become strings through ToIso8601String.
        /// </summary>
        public static Com.Models.InboxDocumentListItem MapToCom(this InboxDocumentListItem item)
        {
            if (item == null)
            {
                return null;
            }

            return new Com.Models.InboxDocumentListItem()
            {
                DocumentId = item.DocumentId,
                DocumentType = item.DocumentType,
                SupplierId = item.SupplierId,
                SupplierAdditionalId = item.SupplierAdditionalId,
                SupplierCompanyId = item.SupplierCompanyId,
                SupplierDocumentId = item.SupplierDocumentId,
                SupplierRegistrationName = item.SupplierRegistrationName,
                Currency = item.Currency,
                DocumentReasonCode = item.DocumentReasonCode,
                DocumentStatus = item.DocumentStatus,
                InvoiceDate = item.InvoiceDate.ToIso8601String(),
                InvoiceIssueDate = item.InvoiceIssueDate.ToIso8601String(),
                InvoiceTimestamp = item.InvoiceTimestamp.ToIso8601String(),
                Note = item.Note,
                PartialAmount = item.PartialAmount,
                PayableAmount = item.PayableAmount,
            };
        }

        /// <summary>
        /// Carries both the identifier of the incoming document and the new status; both are copied
        /// without validation.
        /// </summary>
        public static ChangeIncomingDocumentStatusRequest MapToModel(this Com.Messaging.ChangeIncomingDocumentStatusRequest request)
        {
            if (request == null)
            {
                return null;
            }

            return new ChangeIncomingDocumentStatusRequest()
            {
                CustomProperties = request.CustomProperties.MapToModel(),
                ProviderSettings = MapToProviderSettings(request.IsProduction, request.ProviderCustomConfiguration, request.ProviderType, request.ProviderAuthenticationType,
                    request.OrganizationTaxNumber, request.OrganizationTaxNumberPrefix, request.OrganizationAdditionalTaxNumber, request.OrganizationAdditionalTaxNumberPrefix,
                    request.AuthenticationUsername, request.AuthenticationPassword, request.AuthenticationApiToken, request.AuthenticationCertificateBase64, request.AuthenticationCertificatePassword),
                DocumentIdentifier = request.DocumentIdentifier,
                DocumentStatus = request.DocumentStatus,
            };
        }

        /// <summary>
        /// Only Success and Errors are returned, so the COM caller learns about a rejected status
        /// change through the error array.
        /// </summary>
        public static Com.Messaging.ChangeIncomingDocumentStatusResponse MapToCom(this ChangeIncomingDocumentStatusResponse response)
        {
            if (response == null)
            {
                return null;
            }

            return new Com.Messaging.ChangeIncomingDocumentStatusResponse()
            {
                Success = response.Success,
                Errors = response.Errors.MapToCom(),
            };
        }

        /// <summary>
        /// Needs only the document identifier beyond the common settings.
        /// </summary>
        public static MarkInvoiceAsPaidRequest MapToModel(this Com.Messaging.MarkInvoiceAsPaidRequest request)
        {
            if (request == null)
            {
                return null;
            }

            return new MarkInvoiceAsPaidRequest()
            {
                CustomProperties = request.CustomProperties.MapToModel(),
                ProviderSettings = MapToProviderSettings(request.IsProduction, request.ProviderCustomConfiguration, request.ProviderType, request.ProviderAuthenticationType,
                    request.OrganizationTaxNumber, request.OrganizationTaxNumberPrefix, request.OrganizationAdditionalTaxNumber, request.OrganizationAdditionalTaxNumberPrefix,
                    request.AuthenticationUsername, request.AuthenticationPassword, request.AuthenticationApiToken, request.AuthenticationCertificateBase64, request.AuthenticationCertificatePassword),
                DocumentIdentifier = request.DocumentIdentifier,
            };
        }

        public static Com.Messaging.MarkInvoiceAsPaidResponse MapToCom(this MarkInvoiceAsPaidResponse response)
        {
            if (response == null)
            {
                return null;
            }

            return new Com.Messaging.MarkInvoiceAsPaidResponse()
            {
                Success = response.Success,
                Errors = response.Errors.MapToCom(),
            };
        }

        /// <summary>
        /// Counterpart of the inbox item mapper, with buyer fields in place of supplier fields;
        /// SupplierDocumentId is still copied because outgoing entries keep the supplier's own
        /// document number.
        /// </summary>
        public static Com.Models.OutboxDocumentListItem MapToCom(this OutboxDocumentListItem item)
        {
            if (item == null)
            {
                return null;
            }

            return new Com.Models.OutboxDocumentListItem()
            {
                DocumentId = item.DocumentId,
                DocumentType = item.DocumentType,
                BuyerId = item.BuyerId,
                BuyerAdditionalId = item.BuyerAdditionalId,
                BuyerCompanyId = item.BuyerCompanyId,
                SupplierDocumentId = item.SupplierDocumentId,
                BuyerRegistrationName = item.BuyerRegistrationName,
                Currency = item.Currency,
                DocumentReasonCode = item.DocumentReasonCode,
                DocumentStatus = item.DocumentStatus,
                InvoiceDate = item.InvoiceDate.ToIso8601String(),
                InvoiceIssueDate = item.InvoiceIssueDate.ToIso8601String(),
                InvoiceTimestamp = item.InvoiceTimestamp.ToIso8601String(),
                Note = item.Note,
                PartialAmount = item.PartialAmount,
                PayableAmount = item.PayableAmount,
            };
        }

        /// <summary>
        /// This overload is private, so it is reached only from the response mappers in this class.
        /// A null list gives an empty array, and each error keeps its Code and Message.
        /// </summary>
        private static Com.Models.FiscalizationError[] MapToCom(this List<FiscalizationError> errors)
        {
            if (errors == null)
            {
                return new Com.Models.FiscalizationError[0];
            }

            // The array keeps the order of the list, so for example two errors in the model arrive
            // at COM indexes 0 and 1.
            return errors.Select(e =>
            {
                return new Com.Models.FiscalizationError()
                {
                    Code = e.Code,
                    Message = e.Message,
                };
            }).ToArray();
        }

        /// <summary>
        /// Rebuilds the nested settings object from the flat COM fields, which every request type
        /// repeats. The certificate is the only value that is transformed; all other strings and
        /// flags are copied unchanged, and null or empty strings stay as they are.
        /// </summary>
        private static FiscalizationProviderSettings MapToProviderSettings(
            bool isProduction,
            Com.Models.ComDictionary[] providerCustomConfiguration,
            FiscalizationProviderType providerType,
            ProviderAuthenticationTypeEnum providerAuthenticationType,
            string organizationTaxNumber,
            string organizationTaxNumberPrefix,
            string organizationAdditionalTaxNumber,
            string organizationAdditionalTaxNumberPrefix,
            string authenticationUsername,
            string authenticationPassword,
            string authenticationApiToken,
            string authenticationCertificateBase64,
            string authenticationCertificatePassword)
        {
            // The certificate stays null when no Base64 text is supplied, so settings without
            // certificate authentication get a null Certificate.
            X509Certificate2 certificate= null;
            try
            {
                // A null or empty Base64 string skips decoding entirely, and in that case the
                // password argument is ignored.
                if (!String.IsNullOrEmpty(authenticationCertificateBase64))
                {
                    // Convert.FromBase64String throws FormatException for malformed input, and
                    // that exception is caught below along with any loading failure.
                    byte[] bytes = Convert.FromBase64String(authenticationCertificateBase64);

                    // An empty password is treated the same as a missing one, so the certificate
                    // is loaded without a password.
                    if (!String.IsNullOrEmpty(authenticationCertificatePassword))
                    {
                        certificate = new X509Certificate2(bytes, authenticationCertificatePassword);
                    }
                    else
                    {
                        certificate = new X509Certificate2(bytes);
                    }
                }
            }
            catch(Exception ex)
            {
                // Any decoding or loading failure is rethrown as ArgumentException that names
                // authenticationCertificateBase64. The message is a fixed prefix followed by the
                // original message, and the original exception is kept as InnerException.
                throw new ArgumentException("Certifikat nije moguće učitati: " + ex.Message, nameof(authenticationCertificateBase64), ex);
            }

            // The new X509Certificate2 is handed to AuthenticationSettings and is not disposed in
            // this method. ProviderCustomConfiguration goes through the same dictionary mapper as
            // CustomProperties, so the same duplicate-key rule applies to it.
            return new FiscalizationProviderSettings()
            {
                IsProduction = isProduction,
                ProviderType = providerType,
                ProviderAuthenticationType = providerAuthenticationType,
                ProviderCustomConfiguration = providerCustomConfiguration.MapToModel(),
                Organization = new OrganizationSettings()
                {
                    AdditionalTaxNumber = organizationAdditionalTaxNumber,
                    AdditionTaxNumberPrefix = organizationAdditionalTaxNumberPrefix,
                    TaxNumber = organizationTaxNumber,
                    TaxNumberPrefix = organizationTaxNumberPrefix,
                },
                Authentication = new AuthenticationSettings()
                {
                    ApiToken = authenticationApiToken,
                    Certificate = certificate,
                    Password = authenticationPassword,
                    Username = authenticationUsername,
                }
            };
        }

        /// <summary>
        /// Converts key/value pairs from COM into a dictionary. A new dictionary is returned on
        /// every call, including for null input.
        /// </summary>
        public static Dictionary<string, string> MapToModel(this Com.Models.ComDictionary[] customProperties)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            // A null array gives an empty dictionary rather than null, so model code can read the
            // dictionary without a null check.
            if (customProperties == null)
            {
                return dict;
            }

            // Every element must be non-null and have a non-null Key, because the Key is used as a
            // Dictionary key.
            foreach (var prop in customProperties)
            {
                // When a key repeats, the first value wins and later ones are dropped silently;
                // for example a:1, a:2, b:3 gives {a:1, b:3}. Keys are compared by the
                // dictionary's default ordinal, case-sensitive string comparison.
                if (!dict.ContainsKey(prop.Key))
                {
                    dict.Add(prop.Key, prop.Value);
                }
            }

            return dict;
        }
    }
}
