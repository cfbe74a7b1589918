namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    /// <summary>Response model.</summary>
    public class MelmeriaSendDocumentResponse {

        /// <summary>
        /// Gets or sets documentId.
        /// </summary>
        public string DocumentId { get; set; }
    }
}
