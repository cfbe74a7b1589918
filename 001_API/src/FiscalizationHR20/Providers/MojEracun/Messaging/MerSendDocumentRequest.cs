namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging
{
    public class MerSendDocumentRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string SoftwareId { get; set; }
        public string CompanyId { get; set; }
        public string CompanyBu { get; set; }

        public string File { get; set; }
    }

    public class MerSendDocumentResponse
    {
        public int ElectronicId { get; set; }
        public string DocumentNr { get; set; }
        public string DocumentTypeId { get; set; }
        public string DocumentTypeName { get; set; }
        public string StatusId { get; set; }
        public string StatusName { get; set; }
        public string RecipientBusinessNumber { get; set; }
        public string RecipientBusinessUnit { get; set; }
        public string RecipientBusinessName { get; set; }
        public string Created { get; set; }
        public string Sent { get; set; }
        public string Modified { get; set; }
        public string Delivered { get; set; }
    }
}
