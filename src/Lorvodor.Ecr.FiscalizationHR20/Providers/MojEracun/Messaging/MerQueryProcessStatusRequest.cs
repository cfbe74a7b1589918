/*
 * Holds two process-status query bodies, one for the outbox and one for the inbox. Each has the
 * login and company fields of the other Mer requests, a From–To range kept as strings, an invoice
 * number and a nullable invoice year.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging
{
    public class MerQueryProcessStatusOutboxRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string SoftwareId { get; set; }
        public string CompanyId { get; set; }
        public string CompanyBu { get; set; }

        public string From { get; set; }
        public string To { get; set; }
        public string InvoiceNumber { get; set; }
        public int? InvoiceYear { get; set; }
        /// <summary>
        /// Same int type as the ElectronicId in MerSendDocumentResponse. The inbox query has no
        /// such field.
        /// </summary>
        public int? ElectronicId { get; set; }
    }

    public class MerQueryProcessStatusInboxRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string SoftwareId { get; set; }
        public string CompanyId { get; set; }
        public string CompanyBu { get; set; }

        public string From { get; set; }
        public string To { get; set; }
        public string InvoiceNumber { get; set; }
        public int? InvoiceYear { get; set; }
    }
}
