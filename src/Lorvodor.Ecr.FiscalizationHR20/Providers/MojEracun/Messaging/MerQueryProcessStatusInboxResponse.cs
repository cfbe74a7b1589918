/*
 * One inbox entry from process-status queries: the inbox fields plus a process status id and name,
 * a secondary status and a rejection reason.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging
{
    public class MerQueryProcessStatusInboxResponse
    {
        /// <summary>
        /// ElectronicId is a nullable int here, unlike the string in the plain inbox entry, so a
        /// missing id reads as null rather than 0.
        /// </summary>
        public int? ElectronicId { get; set; }
        public string DocumentNr { get; set; }
        public string DocumentTypeId { get; set; }
        public string DocumentTypeName { get; set; }
        public string StatusId { get; set; }
        public string StatusName { get; set; }
        public string IssueDate { get; set; }
        public string SenderBusinessNumber { get; set; }
        public string SenderBusinessUnit { get; set; }
        public string SenderBusinessName { get; set; }
        public string Created { get; set; }
        public string Updated { get; set; }
        public string Sent { get; set; }
        public string Delivered { get; set; }
        public string DocumentProcessStatusId { get; set; }
        public string DocumentProcessStatusName { get; set; }
        public string AdditionalDokumentStatusId { get; set; }
        public string RejectReason { get; set; }
    }
}
