/*
 * Exposes fiscalization operations through one adapter class. Each public method converts its
 * request into a model request with ComMapper, runs the matching operation on a new
 * Fiscalization20HRService, and converts the model result back with ComMapper. The class has no
 * fields and builds a new service for every call, so calls share no state. Any exception raised on
 * that path is caught and returned as a failed response of the method's own return type, so it
 * does not reach the caller.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com
{
    using Com.Messaging;
    using Com.Mappings;
    using System;
    using Com.Models;

    /// <summary>
    /// One instance can serve any number of calls in any order, because no method depends on an
    /// earlier call having run.
    /// </summary>
    public class ComFiscalization20Service
    {
        /// <summary>
        /// The result comes from the service alone; this method only maps the request and response
        /// and captures errors.
        /// </summary>
        public ValidateProviderConfigurationResponse ValidateProviderConfiguration(ValidateProviderConfigurationRequest comRequest)
        {
            try
            {
                // Mapping runs inside the try, so a request the mapper cannot convert produces a
                // failed response instead of an exception.
                var modelRequest = ComMapper.MapToModel(comRequest);
                // No service instance is reused, so nothing held by one call's service can affect
                // the next call.
                var service = new Fiscalization20HRService();
                // Mapping back to the response type also runs inside the try, so a failure there
                // is reported the same way as a failed service call.
                return ComMapper.MapToCom(service.ValidateProviderConfiguration(modelRequest));
            }
            catch (Exception ex)
            {
                // On any exception the response has Success false and one error with code -1. Its
                // text joins the exception message with the full ToString() output, which includes
                // the stack trace and any inner exceptions. No other field is set here.
                return new ValidateProviderConfigurationResponse
                {
                    Success = false,
                    Errors = new[] { new FiscalizationError("-1", String.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) },
                };
            }
        }

        /// <summary>
        /// Echo follows the same sequence of mapping the request, calling the service and mapping
        /// back, and it builds its failure response in the same way.
        /// </summary>
        public EchoResponse Echo(EchoRequest comRequest)
        {
            try
            {
                var modelRequest = ComMapper.MapToModel(comRequest);
                var service = new Fiscalization20HRService();
                return ComMapper.MapToCom(service.Echo(modelRequest));
            }
            catch (Exception ex)
            {
                return new EchoResponse
                {
                    Success = false,
                    Errors = new[] { new FiscalizationError("-1", String.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) },
                };
            }
        }

        /// <summary>
        /// If anything throws, the caller gets code -1 whether the mapping or the send failed, so
        /// only the error text shows which step broke.
        /// </summary>
        public SendOutgoingDocumentResponse SendOutgoingDocument(SendOutgoingDocumentRequest comRequest)
        {
            try
            {
                var modelRequest = ComMapper.MapToModel(comRequest);
                var service = new Fiscalization20HRService();
                return ComMapper.MapToCom(service.SendOutgoingDocument(modelRequest));
            }
            catch (Exception ex)
            {
                return new SendOutgoingDocumentResponse
                {
                    Success = false,
                    Errors = new[] { new FiscalizationError("-1", String.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) },
                };
            }
        }

        /// <summary>
        /// A failure never returns partial query results, because the catch builds a new response
        /// with only Success and Errors set.
        /// </summary>
        public QueryInboxResponse QueryInbox(QueryInboxRequest comRequest)
        {
            try
            {
                var modelRequest = ComMapper.MapToModel(comRequest);
                var service = new Fiscalization20HRService();
                return ComMapper.MapToCom(service.QueryInbox(modelRequest));
            }
            catch (Exception ex)
            {
                return new QueryInboxResponse
                {
                    Success = false,
                    Errors = new[] { new FiscalizationError("-1", String.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) },
                };
            }
        }

        /// <summary>
        /// Fetches one incoming document through the same mapping path, and any failure is reduced
        /// to the single -1 error.
        /// </summary>
        public GetIncomingDocumentResponse GetIncomingDocument(GetIncomingDocumentRequest comRequest)
        {
            try
            {
                var modelRequest = ComMapper.MapToModel(comRequest);
                var service = new Fiscalization20HRService();
                return ComMapper.MapToCom(service.GetIncomingDocument(modelRequest));
            }
            catch (Exception ex)
            {
                return new GetIncomingDocumentResponse
                {
                    Success = false,
                    Errors = new[] { new FiscalizationError("-1", String.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) },
                };
            }
        }

        /// <summary>
        /// Queries the outbox the same way as QueryInbox, with the same shape of failure response.
        /// </summary>
        public QueryOutboxResponse QueryOutbox(QueryOutboxRequest comRequest)
        {
            try
            {
                var modelRequest = ComMapper.MapToModel(comRequest);
                var service = new Fiscalization20HRService();
                return ComMapper.MapToCom(service.QueryOutbox(modelRequest));
            }
            catch (Exception ex)
            {
                return new QueryOutboxResponse
                {
                    Success = false,
                    Errors = new[] { new FiscalizationError("-1", String.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) },
                };
            }
        }

        /// <summary>
        /// Fetches one outgoing document, and any exception becomes a failed response instead of
        /// reaching the caller.
        /// </summary>
        public GetOutgoingDocumentResponse GetOutgoingDocument(GetOutgoingDocumentRequest comRequest)
        {
            try
            {
                var modelRequest = ComMapper.MapToModel(comRequest);
                var service = new Fiscalization20HRService();
                return ComMapper.MapToCom(service.GetOutgoingDocument(modelRequest));
            }
            catch (Exception ex)
            {
                return new GetOutgoingDocumentResponse
                {
                    Success = false,
                    Errors = new[] { new FiscalizationError("-1", String.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) },
                };
            }
        }

        /// <summary>
        /// Passes the status change to the service, and a failure in mapping or in the service
        /// yields Success false with code -1.
        /// </summary>
        public ChangeIncomingDocumentStatusResponse ChangeIncomingDocumentStatus(ChangeIncomingDocumentStatusRequest comRequest)
        {
            try
            {
                var modelRequest = ComMapper.MapToModel(comRequest);
                var service = new Fiscalization20HRService();
                return ComMapper.MapToCom(service.ChangeIncomingDocumentStatus(modelRequest));
            }
            catch (Exception ex)
            {
                return new ChangeIncomingDocumentStatusResponse
                {
                    Success = false,
                    Errors = new[] { new FiscalizationError("-1", String.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) },
                };
            }
        }

        /// <summary>
        /// Marks an invoice as paid through the service, and its exceptions are handled exactly
        /// like those of the other operations.
        /// </summary>
        public MarkInvoiceAsPaidResponse MarkInvoiceAsPaid(MarkInvoiceAsPaidRequest comRequest)
        {
            try
            {
                var modelRequest = ComMapper.MapToModel(comRequest);
                var service = new Fiscalization20HRService();
                return ComMapper.MapToCom(service.MarkInvoiceAsPaid(modelRequest));
            }
            catch (Exception ex)
            {
                return new MarkInvoiceAsPaidResponse
                {
                    Success = false,
                    Errors = new[] { new FiscalizationError("-1", String.Format("Pogreška: {0}, Ex.: {1}", ex.Message, ex.ToString())) },
                };
            }
        }
    }
}
