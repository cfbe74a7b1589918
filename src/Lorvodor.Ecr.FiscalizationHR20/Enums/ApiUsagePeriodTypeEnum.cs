/*
 * Picks an API usage period; Custom is zero, so it is the default.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Enums
{
    public enum ApiUsagePeriodTypeEnum
    {
        Custom = 0,
        Monthly = 1,
    }
}
