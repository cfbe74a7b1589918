using Newtonsoft.Json;
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje.Messaging
{
    /// <summary>
    /// The string must be decoded to bytes before it can be saved or shown as a PDF.
    /// </summary>
    public class PondiGetDocumentVisualizationResponse
    {
        /// <summary>
        /// Blob with encoded pdf document.
        /// </summary>
        [JsonProperty("pdf")]
        public string Pdf { get; set; }
    }
}
