/*
 * Result states come in pairs for three kinds of report: the odd value is success and the even
 * value after it is the matching error.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Models
{
    public enum MelmeriaStatuses
    {
        Undefined = 0,
        FiscalizationOk = 1 ,
        FiscalizationError = 2 ,
        FiscalizationPaymentReportOk = 3,
        FiscalizationPaymentReportError = 4,
        FiscalizationRejectionReportOk = 5,
        FiscalizationRejectionReportError = 6,
    }

}
