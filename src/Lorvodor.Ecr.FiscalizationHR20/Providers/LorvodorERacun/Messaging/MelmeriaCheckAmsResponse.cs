namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    /// <summary>
    /// Response model. IsAmsRegistered stays false whenever it is never set.
    /// </summary>
    public class MelmeriaCheckAmsResponse {

        /// <summary>
        /// Gets or sets isAmsRegistered.
        /// </summary>
        public bool IsAmsRegistered { get; set; }
    }
}
