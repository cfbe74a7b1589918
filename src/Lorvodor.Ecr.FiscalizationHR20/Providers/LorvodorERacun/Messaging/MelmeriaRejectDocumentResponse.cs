namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    /// <summary>Response model.</summary>
    public class MelmeriaRejectDocumentResponse {

        /// <summary>
        /// Gets or sets statusCode.
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// Gets or sets resultMessage.
        /// </summary>
        public string ResultMessage { get; set; }
    }
}
