/*
 * Request data holding only the five shared credential fields, with no field that names a
 * document.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging
{
    public class MerNotifyImportRequest
    {
        // Auth polja
        public string Username { get; set; }
        public string Password { get; set; }
        public string SoftwareId { get; set; }
        public string CompanyId { get; set; }
        public string CompanyBu { get; set; }
    }
}
