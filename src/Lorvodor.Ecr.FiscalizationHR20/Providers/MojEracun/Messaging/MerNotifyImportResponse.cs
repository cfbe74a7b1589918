/*
 * Response holding a single Status value, kept as a string.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging
{
    public class MerNotifyImportResponse
    {
        public string Status { get; set; }
    }
}
