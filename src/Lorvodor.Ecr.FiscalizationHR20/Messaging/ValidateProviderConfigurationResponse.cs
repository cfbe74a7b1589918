namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Response for provider configuration validation
    /// </summary>
    public class ValidateProviderConfigurationResponse : FiscalizationResponseBase
    {
        // Inherits success/error handling from base class
    }
}
