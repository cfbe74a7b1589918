namespace Lorvodor.Ecr.FiscalizationHR20.Enums
{
    /// <summary>
    /// Authentication Type used for establishing communication with Fiscalization Provider Service.
    /// </summary>
    public enum ProviderAuthenticationTypeEnum
    {
        /// <summary>
        /// No authentication
        /// </summary>
        None = 0,

        /// <summary>
        /// Username / Password authentication
        /// </summary>
        UsernamePassword = 1,

        /// <summary>
        /// Authentication by Private Key certificate (PKI)
        /// </summary>
        Certificate = 2,

        /// <summary>
        /// API Token
        /// </summary>
        ApiToken = 3,
    }
}
