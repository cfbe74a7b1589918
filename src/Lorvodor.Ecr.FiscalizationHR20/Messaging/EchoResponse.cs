/*
 * Adds no fields, so the outcome is read from the inherited Success and Errors.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    public class EchoResponse : FiscalizationResponseBase
    {

    }
}
