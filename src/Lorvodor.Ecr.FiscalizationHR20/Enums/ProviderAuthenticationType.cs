using Lorvodor.Ecr.FiscalizationHR20.Helpers;

namespace Lorvodor.Ecr.FiscalizationHR20.Enums
{
    /// <summary>
    /// Authentication type offered by a fiscalization provider
    /// </summary>
    public class ProviderAuthenticationType : Enumeration<ProviderAuthenticationTypeEnum>
    {
        public static readonly ProviderAuthenticationType UserNamePassword =
            new ProviderAuthenticationType(ProviderAuthenticationTypeEnum.UsernamePassword, "Korisničko ime i lozinka");

        public static readonly ProviderAuthenticationType Certificate =
            new ProviderAuthenticationType(ProviderAuthenticationTypeEnum.Certificate, "Certifikat");

        public static readonly ProviderAuthenticationType ApiToken =
            new ProviderAuthenticationType(ProviderAuthenticationTypeEnum.ApiToken, "API token");

        private ProviderAuthenticationType(ProviderAuthenticationTypeEnum id, string name) : base(id, name)
        {
        }
    }
}
