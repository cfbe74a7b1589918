namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Response containing AMS (Authorized Market Sender) registration status
    /// </summary>
    public class CheckAmsStatusResponse : FiscalizationResponseBase
    {
        /// <summary>
        /// Indicates whether the company is registered in the AMS registry
        /// </summary>
        public bool IsAmsRegistered { get; set; }
    }
}
