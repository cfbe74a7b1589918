using Lorvodor.Ecr.FiscalizationHR20.Enums;
namespace Lorvodor.Ecr.FiscalizationHR20.Models
{
    /// <summary>
    /// Holds a provider-specific API usage metric, such as MPS call count.
    /// </summary>
    public class ApiUsageMetric
    {
        /// <summary>
        /// Normalized metric type that can be compared across providers.
        /// </summary>
        public ApiUsageMetricType MetricType { get; set; }

        /// <summary>
        /// Normalized value type for MetricValue.
        /// </summary>
        public ApiUsageMetricValueType MetricValueType { get; set; }

        /// <summary>
        /// Provider-native metric name/code.
        /// </summary>
        public string ProviderMetricName { get; set; }

        /// <summary>
        /// Raw metric value returned by provider.
        /// </summary>
        public string MetricValue { get; set; }
    }
}
