namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Messaging.Enums
{
    /// <summary>
    /// moj-eRačun fiscalization status codes (ChannelType, MessageType and Status of the statusInbox/statusOutbox answer)
    /// </summary>
    public enum ElectronicInvoiceChannelTypeEnum
    {
        /// <summary>
        /// Members are compared as int casts against the provider's codes, so renumbering one
        /// changes what matches.
        /// </summary>
        Outgoing = 1,
        Incoming = 2
    }

    public enum ElectronicInvoiceMessageTypeEnum
    {
        Fiscalization = 1,
        PaymentNotification = 2,
        DeliveryConfirmation = 3,
        RejectionDocument = 4,
        Status = 5
    }

    public enum ElectronicInvoiceMessageResponseStatusEnum
    {
        Ok = 1,
        Error = 2,
        Processing = 3
    }
}
