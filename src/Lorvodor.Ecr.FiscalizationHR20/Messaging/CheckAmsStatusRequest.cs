namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Carries only the VAT number to look up, plus the base settings.
    /// </summary>
    public class CheckAmsStatusRequest : FiscalizationRequestBase
    {
        /// <summary>
        /// Company VAT number to check AMS (Authorized Market Sender) registration status
        /// </summary>
        public string VatNumber { get; set; }
    }
}
