/*
 * Adds no fields, so only the base ProviderSettings and CustomProperties are sent.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    public class EchoRequest : FiscalizationRequestBase
    {

    }
}
