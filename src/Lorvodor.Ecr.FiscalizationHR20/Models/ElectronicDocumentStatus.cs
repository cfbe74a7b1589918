using System;
using System.Linq;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
namespace Lorvodor.Ecr.FiscalizationHR20.Models
{
    /// <summary>
    /// Document status is invoice status for both regular and electronic invoices depending on DocumentType property.
    /// ElectronicDocumentStatus is specifically related to Status field for electronic invoice (electronic document). 
    /// </summary>
    public class ElectronicDocumentStatus
    {
        /// <summary>
        /// Status for document from related ECR provider
        /// </summary>
        public string ProviderStatusId { get; set; }

        /// <summary>
        /// Status name for document from related ECR provider
        /// </summary>
        public string ProviderStatusName { get; set; }

        /// <summary>
        /// Type of electronic document status, if known. Otherwise Unknown will be set by provider.
        /// </summary>
        public ElectronicDocumentStatusEnum Status { get; set; }

        /// <summary>
        /// Reason why client rejected the document
        /// </summary>
        public string RejectReason { get; set; }
    }
}
