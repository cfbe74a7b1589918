/*
 * Result of a process-status update: the document id, the new status as an int, and the update
 * date.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging
{
    public class MerUpdateDokumentProcessStatusResponse
    {
        public string ElectronicId { get; set; }
        public int DokumentProcessStatus { get; set; }
        public string UpdateDate { get; set; }
    }
}
