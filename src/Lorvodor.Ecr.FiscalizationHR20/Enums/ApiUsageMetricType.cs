/*
 * Kinds of API usage counts; Unknown is zero, the default value.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Enums
{
    public enum ApiUsageMetricType
    {
        Unknown = 0,
        TotalDocuments = 1,
        SentDocuments = 2,
        ReceivedDocuments = 3,
    }
}
