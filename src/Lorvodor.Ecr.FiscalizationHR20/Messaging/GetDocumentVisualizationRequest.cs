using Lorvodor.Ecr.FiscalizationHR20.Enums;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    public class GetDocumentVisualizationRequest : FiscalizationRequestBase
    {
        /// <summary>
        /// Id of received or sent document
        /// </summary>
        public string DocumentIdentifier { get; set; }
        /// <summary>
        /// Tells which side the identifier belongs to, received or sent documents.
        /// </summary>
        public DocumentDirectionEnum DocumentDirection { get; set; }
    }
}
