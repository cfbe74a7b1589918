/*
 * Tags the data type of an API usage value; zero means Unknown.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Enums
{
    public enum ApiUsageMetricValueType
    {
        Unknown = 0,
        Number = 1,
        String = 2,
        DateTime = 3,
    }
}
