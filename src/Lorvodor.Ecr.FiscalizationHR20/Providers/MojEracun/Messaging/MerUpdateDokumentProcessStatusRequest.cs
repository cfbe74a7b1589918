/*
 * Request data for changing a document's process status: the shared credentials, ElectronicId and
 * StatusId as ints, and a RejectReason string.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging
{
    public class MerUpdateDokumentProcessStatusRequest
    {
        // Auth polja
        public string Username { get; set; }
        public string Password { get; set; }
        public string SoftwareId { get; set; }
        public string CompanyId { get; set; }
        public string CompanyBu { get; set; }

        // Specifična polja 
        public int ElectronicId { get; set; }
        public int StatusId { get; set; }
        public string RejectReason { get; set; }
    }
}
