/*
 * Request data for rejecting a received document: the shared credentials, the document's
 * ElectronicID, and a rejection date, reason type and description.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging
{
    public class MerRejectDocumentRequest
    {
        // Auth polja
        public string Username { get; set; }
        public string Password { get; set; }
        public string SoftwareId { get; set; }
        public string CompanyId { get; set; }
        public string CompanyBu { get; set; }

        // Specifična polja 
        public string ElectronicID { get; set; }
        /// <summary>
        /// These fields are all strings, and nothing here formats or checks the date.
        /// </summary>
        public string RejectionDate { get; set; }
        public string RejectionReasonType { get; set; }
        public string RejectionReasonDescription { get; set; }
    }
}
