/*
 * One inbox entry: a received document's identifiers, type, status, sender details and timestamps,
 * with every value except Imported kept as a string.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging
{
    public class MerQueryInboxResponse
    {
        public string ElectronicId { get; set; }
        public string DocumentNr { get; set; }
        public string DocumentTypeId { get; set; }
        public string DocumentTypeName { get; set; }
        public string StatusId { get; set; }
        public string StatusName { get; set; }
        public string SenderBusinessNumber { get; set; }
        public string SenderBusinessUnit { get; set; }
        public string SenderBusinessName { get; set; }
        public string Updated { get; set; }
        public string Sent { get; set; }
        public string Delivered { get; set; }
        /// <summary>
        /// Imported is a plain bool, so an absent value reads as false.
        /// </summary>
        public bool Imported { get; set; }
    }
}
