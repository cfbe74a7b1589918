/*
 * Integer message-type codes for ePoslovanje fiscalization messages, kept as constants so they can
 * serve as switch case labels.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.EPoslovanje
{
    public static class EPoslovanjeFiskMessageType
    {
        public const int OutgoingInvoiceFiscalization = 1;
        public const int IncomingInvoiceFiscalization = 2;
        public const int OutgoingInvoiceDeliveryReporting = 3;
        public const int OutgoingInvoicePaymentReporting = 4;
        public const int IncomingInvoiceRejectionReporting = 4;
    }
}
