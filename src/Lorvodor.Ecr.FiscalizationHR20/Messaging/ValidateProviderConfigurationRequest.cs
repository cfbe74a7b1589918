namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Request to validate provider configuration including authentication credentials
    /// and system connectivity
    /// </summary>
    public class ValidateProviderConfigurationRequest : FiscalizationRequestBase
    {
        // No additional properties needed - uses configuration from ProviderSettings
    }
}
