/*
 * Exposes the fiscalization operations through Com-side request and response types. Each operation
 * maps the incoming request to the matching type in Lorvodor.Ecr.FiscalizationHR20.Messaging with
 * ComMapper.MapToModel, passes it to a new Fiscalization20HRService, and maps the result back with
 * ComMapper.MapToCom. An exception in any of those three steps is caught and returned as a
 * response with Success false and one FiscalizationError whose code is "-1", so such exceptions
 * come back inside the response. The provider and authentication-type lookups instead map static
 * lists, optionally serialized to single-line JSON. GetVersion reads the assembly's version and
 * falls back to an empty string.
 */
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Mappings;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging;
using Newtonsoft.Json;
using System;
using System.Reflection;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com
{
  /// <summary>
  /// Holds no fields, and every request-taking method creates its own Fiscalization20HRService. No
  /// state is shared between calls through this class, and it sets no order in which its methods
  /// must be called.
  /// </summary>
  public class ComFiscalizationHR20Service
  {
    //Provider configuration

    public ValidateProviderConfigurationResponse ValidateProviderConfiguration(ValidateProviderConfigurationRequest comRequest)
    {
      // The try wraps the request mapping, the service call and the response mapping, so an
      // exception from any of the three lands in the catch below. The caller gets a response
      // object instead of an exception.
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.ValidateProviderConfigurationRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        // var takes the model-side response type returned by the service. That static type picks
        // which ComMapper.MapToCom overload converts it back to the Com-side response.
        var apiResponse = service.ValidateProviderConfiguration(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        // The catch builds a fresh response of this method's own type and sets only Success and
        // Errors. Every other field stays at whatever the response constructor gives it.
        ValidateProviderConfigurationResponse response = new ValidateProviderConfigurationResponse();
        response.Success = false;
        // The message holds the exception message and then ex.ToString(), which repeats the type,
        // message and stack trace. For example, a TimeoutException with message "Timeout" gives
        // "Pogreška: Timeout, Ex.: System.TimeoutException: Timeout" followed by the trace lines.
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Maps the echo request, forwards it to service.Echo and maps the answer back. If any step
    /// throws, it returns an EchoResponse with Success false and the single "-1" error.
    /// </summary>
    public EchoResponse Echo(EchoRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.EchoRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.Echo(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        EchoResponse response = new EchoResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    //Sending business documents

    public SendOutgoingDocumentResponse SendOutgoingDocument(SendOutgoingDocumentRequest comRequest)
    {
      // The mapping of the outgoing document sits inside the try. A request that makes the mapper
      // throw yields a failed SendOutgoingDocumentResponse, just as a failing send does.
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.SendOutgoingDocumentRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.SendOutgoingDocument(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        SendOutgoingDocumentResponse response = new SendOutgoingDocumentResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    //Receiving business documents

    public QueryInboxResponse QueryInbox(QueryInboxRequest comRequest)
    {
      // Inbox query in the same three steps. The model-side result is converted by the MapToCom
      // overload for the query-inbox response, and any exception becomes a failed
      // QueryInboxResponse with code "-1".
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.QueryInboxRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.QueryInbox(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        QueryInboxResponse response = new QueryInboxResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Fetches one incoming document through a new service instance. Nothing is cached here, so
    /// every call maps, calls and maps back anew, and an exception returns a failed
    /// GetIncomingDocumentResponse.
    /// </summary>
    public GetIncomingDocumentResponse GetIncomingDocument(GetIncomingDocumentRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.GetIncomingDocumentRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.GetIncomingDocument(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        GetIncomingDocumentResponse response = new GetIncomingDocumentResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Outbox counterpart of QueryInbox, with the same mapping, call and back-mapping, and the same
    /// single "-1" error entry when anything throws.
    /// </summary>
    public QueryOutboxResponse QueryOutbox(QueryOutboxRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.QueryOutboxRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.QueryOutbox(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        QueryOutboxResponse response = new QueryOutboxResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Same flow for one outgoing document. On failure the response carries only Success and
    /// Errors, and the document fields stay at the constructor defaults.
    /// </summary>
    public GetOutgoingDocumentResponse GetOutgoingDocument(GetOutgoingDocumentRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.GetOutgoingDocumentRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.GetOutgoingDocument(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        GetOutgoingDocumentResponse response = new GetOutgoingDocumentResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Forwards the mapped status change to the service. Code "-1" is used for every exception, so
    /// nothing in this code tells a mapping failure apart from a service failure; only the message
    /// text differs.
    /// </summary>
    public ChangeIncomingDocumentStatusResponse ChangeIncomingDocumentStatus(ChangeIncomingDocumentStatusRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.ChangeIncomingDocumentStatusRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.ChangeIncomingDocumentStatus(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        ChangeIncomingDocumentStatusResponse response = new ChangeIncomingDocumentStatusResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Maps the paid-marking request, calls service.MarkInvoiceAsPaid and maps the result back. Any
    /// exception turns into a failed MarkInvoiceAsPaidResponse holding the exception text.
    /// </summary>
    public MarkInvoiceAsPaidResponse MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.MarkInvoiceAsPaidRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.MarkInvoiceAsPaid(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        MarkInvoiceAsPaidResponse response = new MarkInvoiceAsPaidResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Converts the static SupportedFiscalizationProviders.Providers list into a new Com-side
    /// array. Unlike the request-taking methods it has no catch, so an exception from the mapping
    /// reaches the caller.
    /// </summary>
    public Net4.Com.Models.FiscalizationProviderInfo[] GetProviders()
    {
      return ComMapper.MapToComModels(SupportedFiscalizationProviders.Providers);
    }

    /// <summary>
    /// Builds the array through GetProviders on every call and serializes it with Formatting.None,
    /// which gives one line of JSON with no indentation.
    /// </summary>
    public string GetProvidersJson()
    {
      return Newtonsoft.Json.JsonConvert.SerializeObject(GetProviders(), Newtonsoft.Json.Formatting.None);
    }

    /// <summary>
    /// Maps SupportedFiscalizationProviders.AuthentificationTypes (spelled that way in the source
    /// type) into Com-side authentication types. There is no catch here either.
    /// </summary>
    public Net4.Com.Models.ProviderAuthenticationType[] GetProviderAuthenticationTypes()
    {
      return ComMapper.MapToComModels(SupportedFiscalizationProviders.AuthentificationTypes);
    }

    /// <summary>
    /// JSON form of GetProviderAuthenticationTypes, rebuilt and serialized on one line each time it
    /// is called.
    /// </summary>
    public string GetProviderAuthenticationTypesJson()
    {
      return Newtonsoft.Json.JsonConvert.SerializeObject(GetProviderAuthenticationTypes(), Newtonsoft.Json.Formatting.None);
    }

    /// <summary>
    /// Organization registration in the usual map, call, map-back pattern, with exceptions reported
    /// as Success false and one "-1" error.
    /// </summary>
    public RegisterOrganizationResponse RegisterOrganization(RegisterOrganizationRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.RegisterOrganizationRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.RegisterOrganization(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        RegisterOrganizationResponse response = new RegisterOrganizationResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// The request type is GetApiUsageInfoRequest but the response type is GetApiUsageResponse. The
    /// mapping and error handling match the other operations.
    /// </summary>
    public GetApiUsageResponse GetApiUsageInfo(GetApiUsageInfoRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.GetApiUsageInfoRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.GetApiUsageInfo(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        GetApiUsageResponse response = new GetApiUsageResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Looks up an organization by VAT number through the service. A failure of the lookup or of
    /// either mapping comes back as a failed FindOrganizationByVatNumberResponse.
    /// </summary>
    public FindOrganizationByVatNumberResponse FindOrganizationByVatNumber(FindOrganizationByVatNumberRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.FindOrganizationByVatNumberRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.FindOrganizationByVatNumber(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        FindOrganizationByVatNumberResponse response = new FindOrganizationByVatNumberResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Creates an organization user through a new service instance. Exceptions become the single
    /// "-1" error, with the full exception text in the message.
    /// </summary>
    public CreateOrganizationUserResponse CreateOrganizationUser(CreateOrganizationUserRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.CreateOrganizationUserRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.CreateOrganizationUser(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        CreateOrganizationUserResponse response = new CreateOrganizationUserResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Forwards the API-key generation request after mapping and maps the service's response back.
    /// Any exception gives a failed GenerateOrganizationApiKeyResponse.
    /// </summary>
    public GenerateOrganizationApiKeyResponse GenerateOrganizationApiKey(GenerateOrganizationApiKeyRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.GenerateOrganizationApiKeyRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.GenerateOrganizationApiKey(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        GenerateOrganizationApiKeyResponse response = new GenerateOrganizationApiKeyResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Reports an undelivered document through the service, with the same mapping and the same
    /// catch-all error response.
    /// </summary>
    public ReportUndeliveredDocumentResponse ReportUndeliveredDocument(ReportUndeliveredDocumentRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.ReportUndeliveredDocumentRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.ReportUndeliveredDocument(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        ReportUndeliveredDocumentResponse response = new ReportUndeliveredDocumentResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Passes the mapped import notification to service.NotifyImport. An exception anywhere returns
    /// a NotifyImportResponse with Success false.
    /// </summary>
    public NotifyImportResponse NotifyImport(NotifyImportRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.NotifyImportRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.NotifyImport(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        NotifyImportResponse response = new NotifyImportResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Status check forwarded to service.CheckAmsStatus. The result is mapped back, and failures
    /// are folded into the response instead of thrown.
    /// </summary>
    public CheckAmsStatusResponse CheckAmsStatus(CheckAmsStatusRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.CheckAmsStatusRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.CheckAmsStatus(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        CheckAmsStatusResponse response = new CheckAmsStatusResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Fetches a document's electronic id through the service. The error path returns a
    /// GetDocumentElectronicIdResponse whose Errors holds exactly one entry.
    /// </summary>
    public GetDocumentElectronicIdResponse GetDocumentElectronicId(GetDocumentElectronicIdRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.GetDocumentElectronicIdRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.GetDocumentElectronicId(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        GetDocumentElectronicIdResponse response = new GetDocumentElectronicIdResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Requests a document visualization through the service and maps the result back to the
    /// Com-side type. Exceptions become the "-1" error.
    /// </summary>
    public GetDocumentVisualizationResponse GetDocumentVisualization(GetDocumentVisualizationRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.GetDocumentVisualizationRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.GetDocumentVisualization(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        GetDocumentVisualizationResponse response = new GetDocumentVisualizationResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Fisk status query for an incoming document. It maps, calls and maps back, and returns a
    /// failed response with the exception text if any step throws.
    /// </summary>
    public GetIncomingDocumentFiskStatusResponse GetIncomingDocumentFiskStatus(GetIncomingDocumentFiskStatusRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.GetIncomingDocumentFiskStatusRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.GetIncomingDocumentFiskStatus(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        GetIncomingDocumentFiskStatusResponse response = new GetIncomingDocumentFiskStatusResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Outgoing-document counterpart of GetIncomingDocumentFiskStatus, with identical mapping and
    /// error handling.
    /// </summary>
    public GetOutgoingDocumentFiskStatusResponse GetOutgoingDocumentFiskStatus(GetOutgoingDocumentFiskStatusRequest comRequest)
    {
      try
      {
        //Mapping
        Lorvodor.Ecr.FiscalizationHR20.Messaging.GetOutgoingDocumentFiskStatusRequest request = ComMapper.MapToModel(comRequest);

        //Execute
        Fiscalization20HRService service = new Fiscalization20HRService();
        var apiResponse = service.GetOutgoingDocumentFiskStatus(request);

        //Response
        return ComMapper.MapToCom(apiResponse);
      }
      catch (Exception ex)
      {
        GetOutgoingDocumentFiskStatusResponse response = new GetOutgoingDocumentFiskStatusResponse();
        response.Success = false;
        response.Errors = new Net4.Com.Models.FiscalizationError[] { new Net4.Com.Models.FiscalizationError("-1", string.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) };
        return response;
      }
    }

    /// <summary>
    /// Tries the assembly's metadata version first and then the file version resource. It returns
    /// an empty string when neither yields a value or when any step throws.
    /// </summary>
    public string GetVersion()
    {
      try
      {
        Assembly assembly = typeof(ComFiscalizationHR20Service).Assembly;

        Version metadataVersion = assembly.GetName()?.Version;
        if (metadataVersion != null)
        {
          return metadataVersion.ToString();
        }

        // Location is empty for an assembly loaded from a byte array, and that skips the file
        // lookup and falls through to the empty result.
        string assemblyPath = assembly.Location;
        if (!string.IsNullOrEmpty(assemblyPath))
        {
          // The file's version resource may have no FileVersion, giving null or an empty string,
          // so it is checked before it is returned.
          string fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(assemblyPath).FileVersion;
          if (!string.IsNullOrEmpty(fileVersion))
          {
            return fileVersion;
          }
        }

        return string.Empty;
      }
      catch (Exception)
      {
        // An exception, for example while reading the file's version info, gives the same empty
        // string as finding no version, so callers cannot tell the two apart.
        return string.Empty;
      }
    }
  }
}
