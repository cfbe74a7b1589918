/*
 * Collects the error-code strings of the moj-eRačun provider in one place, so that callers compare
 * and report identical values. Each constant's value is its own name spelled out; for example,
 * EchoFailed holds "EchoFailed". A code seen in a log can therefore be traced straight back to the
 * constant that produced it.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.EracunMer
{
    /// <summary>
    /// Error codes of the moj-eRačun provider (the same values Net8's MerEInvoiceProvider uses as literals)
    /// </summary>
    internal static class ResponseErrorCodes
    {
        public const string OperationNotSupported = "OperationNotSupported";
        public const string EchoFailed = "EchoFailed";
        public const string SendOutgoingDocumentFailed = "SendOutgoingDocumentFailed";
        public const string QueryInboxFailed = "QueryInboxFailed";
        public const string QueryOutboxFailed = "QueryOutboxFailed";
        public const string GetIncomingDocumentFailed = "GetIncomingDocumentFailed";
        public const string GetOutgoingDocumentFailed = "GetOutgoingDocumentFailed";
        public const string ChangeIncomingDocumentStatusFailed = "ChangeIncomingDocumentStatusFailed";
        public const string MarkInvoiceAsPaidFailed = "MarkInvoiceAsPaidFailed";
        public const string NotifyImportFailed = "NotifyImportFailed";
        public const string CheckAmsStatusFailed = "CheckAmsStatusFailed";
        public const string GetOutgoingDocumentStatusFailed = "GetOutgoingDocumentStatusFailed";
        public const string GetIncomingDocumentStatusFailed = "GetIncomingDocumentStatusFailed";
    }
}
