/*
 * Holds a payment report for one electronic document: the login and company fields shared by the
 * other Mer requests, then its electronic ID, payment date, amount and method.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging
{
    public class MerMarkPaidRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string SoftwareId { get; set; }
        public string CompanyId { get; set; }
        public string CompanyBu { get; set; }

        public string ElectronicID { get; set; }
        public string PaymentDate { get; set; }
        public decimal PaymentAmount { get; set; }
        public string PaymentMethod { get; set; }
    }
}
