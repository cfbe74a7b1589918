/*
 * Com-side record of one API usage metric: its metric type, its value type, the provider's own
 * metric name and the value as text.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models
{
  public class ApiUsageMetric
  {
    public Lorvodor.Ecr.FiscalizationHR20.Enums.ApiUsageMetricType MetricType { get; set; }

    public Lorvodor.Ecr.FiscalizationHR20.Enums.ApiUsageMetricValueType MetricValueType { get; set; }

    public string ProviderMetricName { get; set; }

    public string MetricValue { get; set; }
  }
}
