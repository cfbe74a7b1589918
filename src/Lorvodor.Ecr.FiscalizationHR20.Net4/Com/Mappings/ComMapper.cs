/*
 * Converts between the COM-facing request, response and list-item classes and the library's own
 * models, in both directions. Every request mapper runs the same flat COM fields through
 * MapToProviderSettings, which decodes an optional Base64 certificate and builds the organization
 * and authentication settings; the request-specific fields are copied next to them. Every response
 * mapper copies Success and the raw provider request and response, and turns the error list and
 * the AdditionalData dictionary into arrays that are never null. A null request or response
 * becomes null. Date strings coming in go through TryParseToDateTime, and dates going out are
 * written with ToIso8601String. The class keeps no state, so calls can come in any order.
 */
using Lorvodor.Ecr.FiscalizationHR20.Helpers;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Models.Authentication;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using GetDocumentVisualizationResponse = Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging.GetDocumentVisualizationResponse;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Mappings
{
	/// <summary>
	/// Static extension class whose overloads share the names MapToModel (COM to model) and
	/// MapToCom or MapToComModels (model to COM). The compiler picks an overload from the declared
	/// type of the argument, so a call such as MapToCom(response.Errors) depends on that type.
	/// Changing a property type can bind the call to a different overload or stop it compiling.
	/// </summary>
	public static class ComMapper
	{
		#region Request/Response models mappings

		/// <summary>
		/// Typical request mapper: a null guard, then CustomProperties, then provider settings
		/// built from the request's flat fields. The other request mappers follow the same shape.
		/// </summary>
		public static EchoRequest MapToModel(this Net4.Com.Messaging.EchoRequest request)
		{
			// A null COM request gives a null model instead of throwing. Every request mapper here
			// starts with this guard, so whatever consumes the model must handle null.
			if (request == null)
				return null;

			// CustomProperties goes through the ComDictionary-array helper, which turns a null
			// array into an empty dictionary. The model therefore never gets a null
			// CustomProperties from this path. The fourteen settings arguments are positional and
			// many neighbours are strings, such as the four tax-number fields, so swapping two of
			// them still compiles but stores values in the wrong settings.
			return new EchoRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber, 
					request.OrganizationTaxNumberPrefix, 
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername, 
					request.AuthenticationPassword, 
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword)
			};
		}

		/// <summary>
		/// Typical response mapper: the common envelope fields only, because the echo response
		/// carries nothing else.
		/// </summary>
		public static Net4.Com.Messaging.EchoResponse MapToCom(this EchoResponse response)
		{
			// A null model response gives a null COM response, not an object with Success set to
			// false.
			if (response == null)
				return null;

			// Errors and AdditionalData become empty arrays when the model's list or dictionary is
			// null, so COM callers can index them without a null check. The raw provider texts
			// pass through unchanged.
			return new Net4.Com.Messaging.EchoResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				AdditionalData = MapToComModels(response.AdditionalData),
			};
		}

		/// <summary>
		/// Builds the same settings as the echo mapper, and only the target type differs. A change
		/// to the settings argument list has to be repeated in every request mapper in this class.
		/// </summary>
		public static ValidateProviderConfigurationRequest MapToModel(this Net4.Com.Messaging.ValidateProviderConfigurationRequest request)
		{
			if (request == null)
				return null;

			return new ValidateProviderConfigurationRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword)
			};
		}

		/// <summary>
		/// Same envelope as the echo response. Validation adds no fields of its own.
		/// </summary>
		public static Net4.Com.Messaging.ValidateProviderConfigurationResponse MapToCom(this ValidateProviderConfigurationResponse response)
		{
			if (response == null)
				return null;

			return new Net4.Com.Messaging.ValidateProviderConfigurationResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				AdditionalData = MapToComModels(response.AdditionalData),
			};
		}

		/// <summary>
		/// Besides the settings, carries the outgoing document and the buyer and supplier
		/// identifiers.
		/// </summary>
		public static SendOutgoingDocumentRequest MapToModel(this Net4.Com.Messaging.SendOutgoingDocumentRequest request)
		{
			if (request == null)
				return null;

			// The document XML string is wrapped in an ElectronicDocument with the flag false, as
			// given. An exception from that constructor is not caught here and leaves this mapper
			// without a result.
			var document = new ElectronicDocument(request.DocumentXml, false);

			// The four identifiers are copied as plain values with no checks, alongside the
			// wrapped document.
			return new SendOutgoingDocumentRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				BuyerAdditionalId = request.BuyerAdditionalId,
				BuyerId = request.BuyerId,
				SupplierId = request.SupplierId,
				SupplierInvoiceId = request.SupplierInvoiceId,
				Document = document
			};
		}

		/// <summary>
		/// Adds DocumentIdentifier to the common envelope. It is passed through as the model
		/// returned it.
		/// </summary>
		public static Net4.Com.Messaging.SendOutgoingDocumentResponse MapToCom(this SendOutgoingDocumentResponse response)
		{
			if (response == null)
				return null;

			return new Net4.Com.Messaging.SendOutgoingDocumentResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				DocumentIdentifier = response.DocumentIdentifier,
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				AdditionalData = MapToComModels(response.AdditionalData),
			};
		}

		/// <summary>
		/// Inbox query that takes a status filter and an optional date range.
		/// </summary>
		public static QueryInboxRequest MapToModel(this Net4.Com.Messaging.QueryInboxRequest request)
		{
			if (request == null)
				return null;

			// DateFrom and DateTo take the nullable results of TryParseToDateTime directly,
			// without GetValueOrDefault. A null from the parser therefore reaches the model as an
			// open bound, unlike the issue dates in the status and payment mappers.
			return new QueryInboxRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				DateFrom = request.DateFrom.TryParseToDateTime(),
				DateTo = request.DateTo.TryParseToDateTime(),
				DocumentStatus = request.DocumentStatus,
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword)
			};
		}

		/// <summary>
		/// Converts the inbox list together with the envelope.
		/// </summary>
		public static Net4.Com.Messaging.QueryInboxResponse MapToCom(this QueryInboxResponse response)
		{
			if (response == null)
				return null;

			// A null Documents list gives an empty InboxDocumentListItem array. Each item goes
			// through the inbox list-item overload, which returns null for a null element, so the
			// array can hold null entries.
			return new Net4.Com.Messaging.QueryInboxResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				Documents = response.Documents?.Select(s => MapToCom(s)).ToArray() ?? new Net4.Com.Models.InboxDocumentListItem[] {},
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				AdditionalData = MapToComModels(response.AdditionalData),
			};
		}

		/// <summary>
		/// Adds only the identifier of the document to fetch.
		/// </summary>
		public static GetIncomingDocumentRequest MapToModel(this Net4.Com.Messaging.GetIncomingDocumentRequest request)
		{
			if (request == null)
				return null;

			return new GetIncomingDocumentRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				DocumentIdentifier = request.DocumentIdentifier
			};
		}

		/// <summary>
		/// Returns the document in two forms: DocumentXml comes from re-serializing the parsed
		/// Document, and OriginalDocumentXml passes the model's OriginalXmlDocument through.
		/// </summary>
		public static Net4.Com.Messaging.GetIncomingDocumentResponse MapToCom(this GetIncomingDocumentResponse response)
		{
			if (response == null)
				return null;

			// When Document is null the ?. operator leaves DocumentXml null, while the status and
			// identifier are still copied.
			return new Net4.Com.Messaging.GetIncomingDocumentResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				DocumentIdentifier = response.DocumentIdentifier,
				DocumentStatus = response.DocumentStatus,
				DocumentXml = response.Document?.SerializeToXmlString(),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				AdditionalData = MapToComModels(response.AdditionalData),
				OriginalDocumentXml = response.OriginalXmlDocument,
			};
		}

		/// <summary>
		/// Mirrors the inbox query and handles the dates in the same nullable way. Only the order
		/// in which the properties are assigned differs.
		/// </summary>
		public static QueryOutboxRequest MapToModel(this Net4.Com.Messaging.QueryOutboxRequest request)
		{
			if (request == null)
				return null;

			return new QueryOutboxRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				DocumentStatus = request.DocumentStatus,
				DateFrom = request.DateFrom.TryParseToDateTime(),
				DateTo = request.DateTo.TryParseToDateTime()
			};
		}

		/// <summary>
		/// Adds only the identifier of the outgoing document to fetch.
		/// </summary>
		public static GetOutgoingDocumentRequest MapToModel(this Net4.Com.Messaging.GetOutgoingDocumentRequest request)
		{
			if (request == null)
				return null;

			return new GetOutgoingDocumentRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				DocumentIdentifier = request.DocumentIdentifier
			};
		}

		/// <summary>
		/// Mapped the same way as the incoming-document response: DocumentXml is null when there is
		/// no parsed document, and the original XML is passed through.
		/// </summary>
		public static Net4.Com.Messaging.GetOutgoingDocumentResponse MapToCom(this GetOutgoingDocumentResponse response)
		{
			if (response == null)
				return null;

			return new Net4.Com.Messaging.GetOutgoingDocumentResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				DocumentIdentifier = response.DocumentIdentifier,
				DocumentStatus = response.DocumentStatus,
				DocumentXml = response.Document?.SerializeToXmlString(),
				OriginalDocumentXml = response.OriginalXmlDocument,
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				AdditionalData = MapToComModels(response.AdditionalData)
			};
		}


		/// <summary>
		/// Outbox counterpart of the inbox response mapper.
		/// </summary>
		public static Net4.Com.Messaging.QueryOutboxResponse MapToCom(this QueryOutboxResponse response)
		{
			if (response == null)
				return null;

			// A null list gives an empty OutboxDocumentListItem array, and each element is mapped
			// by the outbox list-item overload.
			return new Net4.Com.Messaging.QueryOutboxResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				Documents = response.Documents?.Select(s => MapToCom(s)).ToArray() ?? new Net4.Com.Models.OutboxDocumentListItem[] {},
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				AdditionalData = MapToComModels(response.AdditionalData),
			};
		}

		/// <summary>
		/// Carries the new status for an incoming document together with identifying data about the
		/// invoice.
		/// </summary>
		public static ChangeIncomingDocumentStatusRequest MapToModel(this Net4.Com.Messaging.ChangeIncomingDocumentStatusRequest request)
		{
			if (request == null)
				return null;

			// Status, reason code, note, currency and tax numbers are copied without checks. Only
			// DocumentIssueDate is converted from text.
			return new ChangeIncomingDocumentStatusRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				DocumentIdentifier = request.DocumentIdentifier,
				UpdatedDocumentStatus = request.UpdatedDocumentStatus,
				ReasonCode = request.ReasonCode,
				Note = request.Note,
				DocumentCurrencyCode = request.DocumentCurrencyCode,
				DocumentNumber = request.DocumentNumber,
				BuyerTaxNumber = request.BuyerTaxNumber,
				SupplierTaxNumber = request.SupplierTaxNumber,
				DocumentIssueDate = request.DocumentIssueDate.TryParseToDateTime().GetValueOrDefault(),
			};
		}

		/// <summary>
		/// Envelope plus DocumentIdentifier.
		/// </summary>
		public static Net4.Com.Messaging.ChangeIncomingDocumentStatusResponse MapToCom(this ChangeIncomingDocumentStatusResponse response)
		{
			if (response == null)
				return null;

			return new Net4.Com.Messaging.ChangeIncomingDocumentStatusResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				AdditionalData = MapToComModels(response.AdditionalData),
				DocumentIdentifier = response.DocumentIdentifier
			};
		}

		/// <summary>
		/// Payment notice for an invoice. Both dates are converted from COM strings.
		/// </summary>
		public static MarkInvoiceAsPaidRequest MapToModel(this Net4.Com.Messaging.MarkInvoiceAsPaidRequest request)
		{
			if (request == null)
				return null;

			// PaymentDate and DocumentIssueDate use GetValueOrDefault, so a date string the parser
			// does not turn into a value becomes DateTime.MinValue instead of null. Code that
			// checks for a missing date downstream has to look for that value. PaidAmount is
			// copied unconverted.
			return new MarkInvoiceAsPaidRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				DocumentIdentifier = request.DocumentIdentifier,
				PaidAmount = request.PaidAmount,
				PaymentDate = request.PaymentDate.TryParseToDateTime().GetValueOrDefault(),
				PaymentMethod = request.PaymentMethod,
				DocumentNumber = request.DocumentNumber,
				BuyerTaxNumber = request.BuyerTaxNumber,
				SupplierTaxNumber = request.SupplierTaxNumber,
				DocumentIssueDate = request.DocumentIssueDate.TryParseToDateTime().GetValueOrDefault(),
			};
		}

		/// <summary>
		/// Envelope plus DocumentIdentifier, the same as the status-change response.
		/// </summary>
		public static Net4.Com.Messaging.MarkInvoiceAsPaidResponse MapToCom(this MarkInvoiceAsPaidResponse response)
		{
			if (response == null)
				return null;

			return new Net4.Com.Messaging.MarkInvoiceAsPaidResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				AdditionalData = MapToComModels(response.AdditionalData),
				DocumentIdentifier = response.DocumentIdentifier
			};
		}

		/// <summary>
		/// Registration data about the organization, sent together with the usual provider
		/// settings.
		/// </summary>
		public static RegisterOrganizationRequest MapToModel(this Net4.Com.Messaging.RegisterOrganizationRequest request)
		{
			if (request == null)
				return null;

			// Address, company and routing fields are copied one to one, with no trimming or
			// validation.
			return new RegisterOrganizationRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				AddressCity = request.AddressCity,
				AddressCountry = request.AddressCountry,
				AddressPostalCode = request.AddressPostalCode,
				AddressState = request.AddressState,
				AddressStreet = request.AddressStreet,
				CompanyName = request.CompanyName,
				CompanyVatNumber = request.CompanyVatNumber,
				MpsRegister = request.MpsRegister,
				RoutingAddress = request.RoutingAddress
			};
		}

		/// <summary>
		/// Adds OrganizationId to the common envelope.
		/// </summary>
		public static Net4.Com.Messaging.RegisterOrganizationResponse MapToCom(this RegisterOrganizationResponse response)
		{
			if (response == null)
				return null;

			return new Net4.Com.Messaging.RegisterOrganizationResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				OrganizationId = response.OrganizationId,
				AdditionalData = MapToComModels(response.AdditionalData),
			};
		}

		/// <summary>
		/// Usage query that copies several period selectors side by side.
		/// </summary>
		public static GetApiUsageInfoRequest MapToModel(this Net4.Com.Messaging.GetApiUsageInfoRequest request)
		{
			if (request == null)
				return null;

			// PeriodType, Year and Month are copied as they are, next to the nullable DateFrom and
			// DateTo. This mapper does not decide which of them selects the period.
			return new GetApiUsageInfoRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				CompanyVatNumber = request.CompanyVatNumber,
				PeriodType = request.PeriodType,
				Year = request.Year,
				Month = request.Month,
				DateFrom = request.DateFrom.TryParseToDateTime(),
				DateTo = request.DateTo.TryParseToDateTime()
			};
		}

		/// <summary>
		/// The COM result type is named GetApiUsageResponse, while the model it maps from is
		/// GetApiUsageInfoResponse.
		/// </summary>
		public static Net4.Com.Messaging.GetApiUsageResponse MapToCom(this GetApiUsageInfoResponse response)
		{
			if (response == null)
				return null;

			// Each metric is converted by the ApiUsageMetric overload and collected with ToArray.
			return new Net4.Com.Messaging.GetApiUsageResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				Metrics = response.Metrics.Select(m => MapToCom(m)).ToArray(),
				AdditionalData = MapToComModels(response.AdditionalData),
			};
		}

		/// <summary>
		/// Adds the VAT number to look up.
		/// </summary>
		public static FindOrganizationByVatNumberRequest MapToModel(this Net4.Com.Messaging.FindOrganizationByVatNumberRequest request)
		{
			if (request == null)
				return null;

			return new FindOrganizationByVatNumberRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				VatNumber = request.VatNumber,
			};
		}

		/// <summary>
		/// Copies the name, VAT number and identifier of the organization that was found.
		/// </summary>
		public static Net4.Com.Messaging.FindOrganizationByVatNumberResponse MapToCom(this FindOrganizationByVatNumberResponse response)
		{
			if (response == null)
				return null;

			// The model's OrganizationId goes into the COM property spelled OrgnizationId, so COM
			// callers must read it under that name.
			return new Net4.Com.Messaging.FindOrganizationByVatNumberResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				FullName = response.FullName,
				VatNumber = response.VatNumber,
				OrgnizationId = response.OrganizationId,
				AdditionalData = MapToComModels(response.AdditionalData),
			};
		}

		/// <summary>
		/// The user's Username and Password fields are separate from the AuthenticationUsername and
		/// AuthenticationPassword that feed the provider settings. Both pairs are copied.
		/// </summary>
		public static CreateOrganizationUserRequest MapToModel(this Net4.Com.Messaging.CreateOrganizationUserRequest request)
		{
			if (request == null)
				return null;

			// OrganizationId and VatNumber are both passed through. This mapper does not choose
			// between them.
			return new CreateOrganizationUserRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				OrganizationId = request.OrganizationId,
				VatNumber = request.VatNumber,
				Email = request.Email,
				FirstName = request.FirstName,
				LastName = request.LastName,
				Password = request.Password,
				Username = request.Username,
			};
		}

		/// <summary>
		/// Adds UserId and LoginUrl to the envelope.
		/// </summary>
		public static Net4.Com.Messaging.CreateOrganizationUserResponse MapToCom(this CreateOrganizationUserResponse response)
		{
			if (response == null)
				return null;

			return new Net4.Com.Messaging.CreateOrganizationUserResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				UserId = response.UserId,
				LoginUrl = response.LoginUrl,
				AdditionalData = MapToComModels(response.AdditionalData),
			};
		}

		/// <summary>
		/// Adds only the VAT number of the organization whose key is requested.
		/// </summary>
		public static GenerateOrganizationApiKeyRequest MapToModel(this Net4.Com.Messaging.GenerateOrganizationApiKeyRequest request)
		{
			if (request == null)
				return null;

			return new GenerateOrganizationApiKeyRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				VatNumber = request.VatNumber,
			};
		}

		/// <summary>
		/// ApiKey is copied as returned.
		/// </summary>
		public static Net4.Com.Messaging.GenerateOrganizationApiKeyResponse MapToCom(this GenerateOrganizationApiKeyResponse response)
		{
			if (response == null)
				return null;

			return new Net4.Com.Messaging.GenerateOrganizationApiKeyResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				ApiKey = response.ApiKey,
				AdditionalData = MapToComModels(response.AdditionalData),
			};
		}

		#endregion

		#region Model mappings

		/// <summary>
		/// Outbox list item. Dates are turned into text and every other field is copied.
		/// </summary>
		public static Net4.Com.Models.OutboxDocumentListItem MapToCom(this Lorvodor.Ecr.FiscalizationHR20.Models.Documents.OutboxDocumentListItem item)
		{
			if (item == null)
				return null;

			// A DocumentDate or DocumentIssueDate with no value becomes null here. The
			// Is...Specified flags are copied next to their values, not derived from them.
			return new Net4.Com.Models.OutboxDocumentListItem
			{
				DocumentId = item.DocumentId,
				DocumentType = item.DocumentType,
				BuyerId = item.BuyerId,
				BuyerAdditionalId = item.BuyerAdditionalId,
				SupplierDocumentId = item.SupplierDocumentId,
				BuyerRegistrationName = item.BuyerRegistrationName,
				Currency = item.Currency,
				DocumentDate = item.DocumentDate.HasValue ? item.DocumentDate.ToIso8601String() : null,
				DocumentIssueDate = item.DocumentIssueDate.HasValue ? item.DocumentIssueDate.ToIso8601String() : null,
				DocumentReasonCode = item.DocumentReasonCode,
				DocumentStatus = item.DocumentStatus,
				Note = item.Note,
				PayableAmount = item.PayableAmount,
				ProviderStatusId = item.ProviderStatusId,
				ProviderStatusName = item.ProviderStatusName,
				IsPayableAmountSpecified = item.IsPayableAmountSpecified,
				IsDocumentReasonCodeSpecified = item.IsDocumentReasonCodeSpecified,
				IsDocumentStatusSpecified = item.IsDocumentStatusSpecified,
				ElectronicDocumentStatus = item.ElectronicDocumentStatus,
				SupplierId = item.SupplierId,
				SupplierGln = item.SupplierGln,
				BuyerGln = item.BuyerGln,
			};
		}

		/// <summary>
		/// Inbox list item. Unlike the outbox mapper it has IsNewDocument, and it describes the
		/// supplier instead of the buyer.
		/// </summary>
		public static Net4.Com.Models.InboxDocumentListItem MapToCom(this Lorvodor.Ecr.FiscalizationHR20.Models.Documents.InboxDocumentListItem item)
		{
			if (item == null)
				return null;

			// A missing date becomes string.Empty here, where the outbox mapper writes null. A COM
			// client that handles both lists has to treat both forms as absent.
			return new Net4.Com.Models.InboxDocumentListItem
			{
				DocumentId = item.DocumentId,
				DocumentType = item.DocumentType,
				SupplierId = item.SupplierId,
				SupplierAdditionalId = item.SupplierAdditionalId,
				SupplierDocumentId = item.SupplierDocumentId,
				SupplierRegistrationName = item.SupplierRegistrationName,
				Currency = item.Currency,
				DocumentDate = item.DocumentDate.HasValue ? item.DocumentDate.ToIso8601String() : string.Empty,
				DocumentIssueDate = item.DocumentIssueDate.HasValue ? item.DocumentIssueDate.ToIso8601String() : string.Empty,
				DocumentReasonCode = item.DocumentReasonCode,
				DocumentStatus = item.DocumentStatus,
				Note = item.Note,
				PayableAmount = item.PayableAmount,
				ProviderStatusId = item.ProviderStatusId,
				ProviderStatusName = item.ProviderStatusName,
				IsDocumentReasonCodeSpecified = item.IsDocumentReasonCodeSpecified,
				IsDocumentStatusSpecified = item.IsDocumentStatusSpecified,
				IsPayableAmountSpecified = item.IsPayableAmountSpecified,
				ElectronicDocumentStatus = item.ElectronicDocumentStatus,
				IsNewDocument = item.IsNewDocument,
				SupplierGln = item.SupplierGln,
				BuyerGln = item.BuyerGln,
			};
		}

		/// <summary>
		/// Copies the four metric fields. A null metric maps to null.
		/// </summary>
		public static Net4.Com.Models.ApiUsageMetric MapToCom(this Lorvodor.Ecr.FiscalizationHR20.Models.ApiUsageMetric item)
		{
			if (item == null)
				return null;

			return new Net4.Com.Models.ApiUsageMetric
			{
				MetricType = item.MetricType,
				MetricValueType = item.MetricValueType,
				ProviderMetricName = item.ProviderMetricName,
				MetricValue = item.MetricValue
			};
		}

		/// <summary>
		/// Private, used by every response mapper. A null list gives a zero-length array, and each
		/// error keeps only Code and Message.
		/// </summary>
		private static Net4.Com.Models.FiscalizationError[] MapToCom(this List<Lorvodor.Ecr.FiscalizationHR20.Messaging.FiscalizationError> errors)
		{
			return errors?.Select(e => new Net4.Com.Models.FiscalizationError
			{
				Code = e.Code,
				Message = e.Message
			}).ToArray() ?? new Net4.Com.Models.FiscalizationError[0];
		}
		
		/// <summary>
		/// Central conversion of the flat COM settings into FiscalizationProviderSettings, called
		/// by every request mapper. It loads the optional certificate, then builds the organization
		/// and authentication parts.
		/// </summary>
		private static FiscalizationProviderSettings MapToProviderSettings(
			bool isProduction,
			string softwareId,
			Net4.Com.Models.ComDictionary[] providerCustomConfiguration,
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
			// Certificate stays null when no Base64 text is given or when decoding or loading
			// fails.
			X509Certificate2 certificate = null;
			try
			{
				// A null or empty Base64 string skips certificate loading altogether.
				if (!string.IsNullOrEmpty(authenticationCertificateBase64))
				{
					// Convert.FromBase64String throws FormatException for text that is not valid
					// Base64, and the catch below absorbs it.
					var certificateBytes = Convert.FromBase64String(authenticationCertificateBase64);

					// With no password the one-argument constructor is used. With a password, the
					// bytes are loaded with X509KeyStorageFlags.Exportable, which marks the
					// private key as exportable. For example, Base64 text plus the password
					// "secret" takes the three-argument path.
					certificate = string.IsNullOrEmpty(authenticationCertificatePassword) 
						? new X509Certificate2(certificateBytes) 
						: new X509Certificate2(certificateBytes, authenticationCertificatePassword, X509KeyStorageFlags.Exportable);
				}
			}
			catch (Exception)
			{

			}

			// Settings are returned even when certificate loading threw: Certificate is then null
			// while CertificatePassword still holds the given text. ProviderCustomConfiguration
			// goes through the dictionary helper, which keeps the first value of a duplicated key.
			// A null or empty organizationTaxNumberPrefix is replaced by the literal "9934". The
			// additional prefix gets no default and is stored as given in AdditionTaxNumberPrefix.
			return new FiscalizationProviderSettings
			{
				IsProduction = isProduction,
				SoftwareId = softwareId,
				ProviderType = providerType,
				ProviderAuthenticationType = providerAuthenticationType,
				ProviderCustomConfiguration = MapToModel(providerCustomConfiguration),
				Organization = new OrganizationSettings
				{
					AdditionalTaxNumber = organizationAdditionalTaxNumber,
					AdditionTaxNumberPrefix = organizationAdditionalTaxNumberPrefix,
					TaxNumber = organizationTaxNumber,
					TaxNumberPrefix = string.IsNullOrEmpty(organizationTaxNumberPrefix) 
						? "9934" 
						: organizationTaxNumberPrefix,
				},
				Authentication = new AuthenticationSettings
				{
					ApiToken = authenticationApiToken,
					Certificate = certificate,
					Password = authenticationPassword,
					Username = authenticationUsername,
					CertificatePassword = authenticationCertificatePassword
				}
			};
		}

		#endregion

		#region Request/Response models mappings

		/// <summary>
		/// Same shape as the send-outgoing mapper: the XML is wrapped in an ElectronicDocument with
		/// the flag false, and the buyer and supplier identifiers are copied.
		/// </summary>
		public static ReportUndeliveredDocumentRequest MapToModel(this Net4.Com.Messaging.ReportUndeliveredDocumentRequest request)
		{
			if (request == null)
				return null;

			// As in the send mapper, an exception from the ElectronicDocument constructor leaves
			// this method without a result.
			var document = new ElectronicDocument(request.DocumentXml, false);

			return new ReportUndeliveredDocumentRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				BuyerAdditionalId = request.BuyerAdditionalId,
				BuyerId = request.BuyerId,
				SupplierId = request.SupplierId,
				SupplierInvoiceId = request.SupplierInvoiceId,
				Document = document
			};
		}

		/// <summary>
		/// Envelope only. The report response adds no fields.
		/// </summary>
		public static Net4.Com.Messaging.ReportUndeliveredDocumentResponse MapToCom(this ReportUndeliveredDocumentResponse response)
		{
			if (response == null)
				return null;

			return new Net4.Com.Messaging.ReportUndeliveredDocumentResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				AdditionalData = MapToComModels(response.AdditionalData),
			};
		}

		/// <summary>
		/// Adds only the identifier of the document whose import is reported.
		/// </summary>
		public static NotifyImportRequest MapToModel(this Net4.Com.Messaging.NotifyImportRequest request)
		{
			if (request == null)
				return null;

			return new NotifyImportRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				DocumentIdentifier = request.DocumentIdentifier,
			};
		}

		/// <summary>
		/// Envelope only.
		/// </summary>
		public static Net4.Com.Messaging.NotifyImportResponse MapToCom(this NotifyImportResponse response)
		{
			if (response == null)
				return null;

			return new Net4.Com.Messaging.NotifyImportResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				AdditionalData = MapToComModels(response.AdditionalData),
			};
		}

		/// <summary>
		/// Adds the VAT number whose status is checked.
		/// </summary>
		public static CheckAmsStatusRequest MapToModel(this Net4.Com.Messaging.CheckAmsStatusRequest request)
		{
			if (request == null)
				return null;

			return new CheckAmsStatusRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				VatNumber = request.VatNumber,
			};
		}

		/// <summary>
		/// Adds the IsAmsRegistered flag to the envelope.
		/// </summary>
		public static Net4.Com.Messaging.CheckAmsStatusResponse MapToCom(this CheckAmsStatusResponse response)
		{
			if (response == null)
				return null;

			return new Net4.Com.Messaging.CheckAmsStatusResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				AdditionalData = MapToComModels(response.AdditionalData),
				IsAmsRegistered = response.IsAmsRegistered,
			};
		}

		/// <summary>
		/// Converts the direction with a cast and the issue date with a strict conversion.
		/// </summary>
		public static GetDocumentElectronicIdRequest MapToModel(this Net4.Com.Messaging.GetDocumentElectronicIdRequest request)
		{
			if (request == null)
				return null;

			// The DocumentDirection cast does no range check, so a number outside the defined
			// members of DocumentDirectionEnum passes through unchanged. DocumentIssueDate uses
			// .Value, so the string must parse: when TryParseToDateTime yields null,
			// Nullable<DateTime>.Value throws InvalidOperationException. The other date mappers
			// here use GetValueOrDefault instead.
			return new GetDocumentElectronicIdRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				DocumentDirection = (DocumentDirectionEnum)request.DocumentDirection,
				DocumentId = request.DocumentId,
				DocumentIssueDate = request.DocumentIssueDate.TryParseToDateTime().Value,
				SupplierVatNumber = request.SupplierVatNumber
			};
		}

		/// <summary>
		/// Converts the list of electronic ids to an array.
		/// </summary>
		public static Net4.Com.Messaging.GetDocumentElectronicIdResponse MapToCom(this GetDocumentElectronicIdResponse response)
		{
			if (response == null)
				return null;

			// A null ElectronicIds gives a zero-length string array. Otherwise ToArray copies the
			// ids into a new array.
			return new Net4.Com.Messaging.GetDocumentElectronicIdResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				AdditionalData = MapToComModels(response.AdditionalData),
				
				ElectronicIds = response.ElectronicIds != null ? response.ElectronicIds.ToArray() : new string[0]
			};
		}

		/// <summary>
		/// Adds the identifier and direction, using the same unchecked enum cast as the
		/// electronic-id mapper.
		/// </summary>
		public static GetDocumentVisualizationRequest MapToModel(this Net4.Com.Messaging.GetDocumentVisualizationRequest request)
		{
			if (request == null)
				return null;

			return new GetDocumentVisualizationRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				DocumentIdentifier = request.DocumentIdentifier,
				DocumentDirection = (DocumentDirectionEnum)request.DocumentDirection
			};
		}

		/// <summary>
		/// The return type is the COM class through the using alias at the top. The model class is
		/// written with its full namespace because both share the name
		/// GetDocumentVisualizationResponse.
		/// </summary>
		public static GetDocumentVisualizationResponse MapToCom(this Lorvodor.Ecr.FiscalizationHR20.Messaging.GetDocumentVisualizationResponse response)
		{
			if (response == null)
				return null;

			// Visualization bytes are sent as Base64 text, for example bytes 1, 2, 3 become
			// "AQID". A null byte array stays null, and the MIME type is copied as it is.
			return new GetDocumentVisualizationResponse
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				AdditionalData = MapToComModels(response.AdditionalData),
				
				VisualizationMimeType = response.VisualizationMimeType,
				VisualizationBase64 = response.Visualization != null ? Convert.ToBase64String(response.Visualization) : null
			};
		}

		/// <summary>
		/// The parameter type is written as Com.Messaging, which resolves through the enclosing
		/// namespaces, like the other request types here.
		/// </summary>
		public static GetIncomingDocumentFiskStatusRequest MapToModel(this Com.Messaging.GetIncomingDocumentFiskStatusRequest request)
		{
			if (request == null)
				return null;

			// Adds only the identifier of the incoming document.
			return new GetIncomingDocumentFiskStatusRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				DocumentIdentifier = request.DocumentIdentifier,
			};
		}

		/// <summary>
		/// Status lookup for an incoming document, with nested objects converted by other
		/// overloads.
		/// </summary>
		public static Net4.Com.Messaging.GetIncomingDocumentFiskStatusResponse MapToCom(this Lorvodor.Ecr.FiscalizationHR20.Messaging.GetIncomingDocumentFiskStatusResponse response)
		{
			if (response == null)
				return null;

			// Fiscalization and RejectionReport each go through whichever MapToCom overload
			// matches their declared type. The mappers for those nested objects shown in this
			// class return null for null input.
			return new Net4.Com.Messaging.GetIncomingDocumentFiskStatusResponse()
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				AdditionalData = MapToComModels(response.AdditionalData),

				DocumentIdentifier = response.DocumentIdentifier,
				Fiscalization = MapToCom(response.Fiscalization),
				RejectionReport = MapToCom(response.RejectionReport)
			};
		}

		/// <summary>
		/// Adds only the identifier of the outgoing document.
		/// </summary>
		public static GetOutgoingDocumentFiskStatusRequest MapToModel(this Net4.Com.Messaging.GetOutgoingDocumentFiskStatusRequest request)
		{
			if (request == null)
				return null;

			return new GetOutgoingDocumentFiskStatusRequest
			{
				CustomProperties = MapToModel(request.CustomProperties),
				ProviderSettings = MapToProviderSettings(
					request.IsProduction,
					request.SoftwareId,
					request.ProviderCustomConfiguration,
					request.ProviderType,
					request.ProviderAuthenticationType,
					request.OrganizationTaxNumber,
					request.OrganizationTaxNumberPrefix,
					request.OrganizationAdditionalTaxNumber,
					request.OrganizationAdditionalTaxNumberPrefix,
					request.AuthenticationUsername,
					request.AuthenticationPassword,
					request.AuthenticationApiToken,
					request.AuthenticationCertificateBase64,
					request.AuthenticationCertificatePassword),
				DocumentIdentifier = request.DocumentIdentifier,
			};
		}

		/// <summary>
		/// Outgoing counterpart of the incoming fisk-status mapper, carrying payment and delivery
		/// reports instead of a rejection report.
		/// </summary>
		public static Net4.Com.Messaging.GetOutgoingDocumentFiskStatusResponse MapToCom(this Lorvodor.Ecr.FiscalizationHR20.Messaging.GetOutgoingDocumentFiskStatusResponse response)
		{
			if (response == null)
				return null;

			// The Fiscalization, PaymentReport and DeliveryReport objects are each converted by
			// the overload chosen from their declared types.
			return new Net4.Com.Messaging.GetOutgoingDocumentFiskStatusResponse()
			{
				Success = response.Success,
				Errors = MapToCom(response.Errors),
				ProviderRawRequest = response.ProviderRawRequest,
				ProviderRawResponse = response.ProviderRawResponse,
				AdditionalData = MapToComModels(response.AdditionalData),

				DocumentIdentifier = response.DocumentIdentifier,
				Fiscalization = MapToCom(response.Fiscalization),
				PaymentReport = MapToCom(response.PaymentReport),
				DeliveryReport = MapToCom(response.DeliveryReport)
			};
		}

		#endregion

		#region helpers

		/// <summary>
		/// Builds a new dictionary on every call, used for custom properties and custom provider
		/// configuration alike.
		/// </summary>
		public static Dictionary<string, string> MapToModel(this Net4.Com.Models.ComDictionary[] customProperties)
		{
			var result = new Dictionary<string, string>();

			// A null array gives an empty dictionary, never null.
			if (customProperties == null)
				return result;

			foreach (var property in customProperties)
			{
				// The first occurrence of a key wins and later duplicates are dropped silently.
				// For example ("a","1"), ("a","2") gives {"a":"1"}. A null Key makes ContainsKey
				// throw ArgumentNullException.
				if (!result.ContainsKey(property.Key))
					result.Add(property.Key, property.Value);
			}

			return result;
		}

		/// <summary>
		/// Reverse of the helper above: a null or empty dictionary gives a zero-length array. The
		/// entries follow the dictionary's enumeration order.
		/// </summary>
		public static Net4.Com.Models.ComDictionary[] MapToComModels(this Dictionary<string, string> models)
		{
			return models == null || !models.Any() 
				? new Net4.Com.Models.ComDictionary[0] 
				: models.Select(m => new Net4.Com.Models.ComDictionary(m.Key, m.Value)).ToArray();
		}

		/// <summary>
		/// Converts a list of provider infos. A null list gives an empty array.
		/// </summary>
		public static Net4.Com.Models.FiscalizationProviderInfo[] MapToComModels(this List<Lorvodor.Ecr.FiscalizationHR20.Models.FiscalizationProviderInfo> models)
		{
			var result = new List<Net4.Com.Models.FiscalizationProviderInfo>();

			if (models == null)
				return result.ToArray();

			// Each element is mapped by the single-item overload, so a null element becomes a null
			// entry.
			result.AddRange(models.Select(m => MapToCom(m)));

			return result.ToArray();
		}

		/// <summary>
		/// Converts the status model. A null model maps to null.
		/// </summary>
		public static Net4.Com.Models.FiscalizationStatus MapToCom(this Lorvodor.Ecr.FiscalizationHR20.Models.FiscalizationStatus model)
		{
			if (model == null)
				return null;

			// FiscalizationDate uses ?., so a missing date gives null instead of a string. Status
			// is cast to its integer value, so COM callers see numbers and not enum names.
			return new Net4.Com.Models.FiscalizationStatus
			{
				ErrorCode = model.ErrorCode,
				ErrorDescription = model.ErrorDescription,
				FiscalizationDate = model.FiscalizationDate?.ToIso8601String(),
				Status = (int)model.Status,
			};
		}

		/// <summary>
		/// Nested authentication types go through the array overload, so a null array becomes an
		/// empty one. Capabilities is passed through unchanged.
		/// </summary>
		public static Net4.Com.Models.FiscalizationProviderInfo MapToCom(this Lorvodor.Ecr.FiscalizationHR20.Models.FiscalizationProviderInfo model)
		{
			if (model == null)
				return null;

			return new Net4.Com.Models.FiscalizationProviderInfo
			{
				IsTestProvider = model.IsTestProvider,
				Name = model.Name,
				ProviderType = model.ProviderType,
				IsSoftwareIdRequired = model.IsSoftwareIdRequired,
				AuthenticationTypes = MapToComModels(model.AuthenticationTypes),
				Capabilities = model.Capabilities,
			};
		}

		/// <summary>
		/// Same null-to-empty pattern as the provider-info list helper, applied to authentication
		/// types.
		/// </summary>
		public static Net4.Com.Models.ProviderAuthenticationType[] MapToComModels(this Lorvodor.Ecr.FiscalizationHR20.Enums.ProviderAuthenticationType[] models)
		{
			var result = new List<Net4.Com.Models.ProviderAuthenticationType>();

			if (models == null)
				return result.ToArray();

			result.AddRange(models.Select(m => MapToCom(m)));

			return result.ToArray();
		}

		/// <summary>
		/// Copies Name and moves the model's Id into the COM property Type. A null input maps to
		/// null.
		/// </summary>
		public static Net4.Com.Models.ProviderAuthenticationType MapToCom(this Lorvodor.Ecr.FiscalizationHR20.Enums.ProviderAuthenticationType model)
		{
			if (model == null)
				return null;

			return new Net4.Com.Models.ProviderAuthenticationType
			{
				Name = model.Name,
				Type = model.Id
			};
		}

		#endregion
	}
}
