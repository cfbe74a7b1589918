/*
 * One fiscalization provider as GetProviders returns it: type, name, accepted authentication
 * types, capabilities, and flags for test use and for whether a software id is required.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models
{
  public class FiscalizationProviderInfo
  {
    public Lorvodor.Ecr.FiscalizationHR20.Enums.FiscalizationProviderType ProviderType { get; set; }

    public string Name { get; set; }

    public ProviderAuthenticationType[] AuthenticationTypes { get; set; }

    public bool IsTestProvider { get; set; }

    public bool IsSoftwareIdRequired { get; set; }

    public Lorvodor.Ecr.FiscalizationHR20.Enums.FiscalizationProviderCapability[] Capabilities { get; set; }
  }
}
