/*
 * Query filter for fiscalization records: the shared credentials plus criteria such as an
 * electronic id, message type and date range.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging
{
    public class MerFiscalizationQueryRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string SoftwareId { get; set; }
        public string CompanyId { get; set; }
        public string CompanyBu { get; set; }

        public string ElectronicId { get; set; }
        public string MessageType { get; set; }
        public string DateFrom { get; set; }
        public string DateTo { get; set; }
        /// <summary>
        /// ByUpdateDate and Status are nullable, so they can be left unset instead of being forced
        /// to false or 0.
        /// </summary>
        public bool? ByUpdateDate { get; set; }
        public string FiscalizationRequestID { get; set; }
        public int? Status { get; set; }
    }
}
