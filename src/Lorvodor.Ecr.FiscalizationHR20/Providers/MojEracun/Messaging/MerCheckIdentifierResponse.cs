/*
 * Response type with no members, so it carries no data.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging
{
    public class MerCheckIdentifierResponse
    {
        
    }
}
