using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Response model containing incoming document information
    /// </summary>
    public class GetIncomingDocumentResponse : FiscalizationResponseBase
    {
        /// <summary>
        /// Document identifier in the system - required input parameter
        /// </summary>
        public string DocumentIdentifier { get; set; }

        /// <summary>
        /// Current document status
        /// </summary>
        public DocumentStatusEnum DocumentStatus { get; set; }

        /// <summary>
        /// The electronic document data in UBL format
        /// </summary>
        public ElectronicDocument Document { get; set; }

        /// <summary>
        /// The document XML data in string format
        /// </summary>
        public string OriginalXmlDocument { get; set; }
    }
}
