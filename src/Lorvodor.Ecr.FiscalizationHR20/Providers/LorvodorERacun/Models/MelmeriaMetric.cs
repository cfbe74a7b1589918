namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Models {
    /// <summary>
    /// A single usage figure. MetricUsage is a string, so any total needs parsing first.
    /// </summary>
    public class MelmeriaMetric {

        /// <summary>
        /// Gets or sets metricName.
        /// </summary>
        public string MetricName { get; set; }

        /// <summary>
        /// Gets or sets metricUsage.
        /// </summary>
        public string MetricUsage { get; set; }
    }
}
