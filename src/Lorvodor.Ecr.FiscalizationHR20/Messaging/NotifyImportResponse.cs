namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Returned after confirming an import; only the base success and error fields apply.
    /// </summary>
    public class NotifyImportResponse : FiscalizationResponseBase
    {
        // Response doesn't need additional fields beyond the base response
    }
}
