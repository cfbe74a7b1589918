namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    /// <summary>
    /// Usage query model. Year and Month are plain integers, and nothing here limits Month to 1
    /// through 12.
    /// </summary>
    public class MelmeriaApiUsageRequest {

        /// <summary>
        /// Gets or sets vatNumber.
        /// </summary>
        public string VatNumber { get; set; }

        /// <summary>
        /// Gets or sets year.
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// Gets or sets month.
        /// </summary>
        public int Month { get; set; }
    }
}
