namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    using Newtonsoft.Json;

    /// <summary>Response model.</summary>
    public class MelmeriaGetDocumentByNumberResponse {

        /// <summary>
        /// Gets or sets items.
        /// </summary>
        [JsonProperty("items")] public MelmeriaGetDocumentByNumberResponseItem[] Items { get; set; }
    }

    /// <summary>Item model.</summary>
    public class MelmeriaGetDocumentByNumberResponseItem {

        /// <summary>
        /// Gets or sets documentId.
        /// </summary>
        [JsonProperty("documentId")] public string DocumentId { get; set; }
    }
}
