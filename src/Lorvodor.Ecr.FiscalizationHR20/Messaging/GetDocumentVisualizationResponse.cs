/*
 * Returns the rendered document as raw bytes, with the MIME type needed to read them.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    public class GetDocumentVisualizationResponse : FiscalizationResponseBase
    {
        public byte[] Visualization { get; set; }
        public string VisualizationMimeType { get; set; }
    }
}
