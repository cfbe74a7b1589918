using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Response model containing outgoing document information
    /// </summary>
    public class GetOutgoingDocumentResponse : FiscalizationResponseBase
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
        /// The document XML as a string, kept beside the parsed Document; parsing can drop
        /// signature extensions, so this text may hold content that Document lacks.
        /// </summary>
        public string OriginalXmlDocument { get; set; }
    }
}
