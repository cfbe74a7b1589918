namespace Lorvodor.Ecr.FiscalizationHR20.Enums
{
    /// <summary>
    /// Fiscalization Provider Functionality.
    /// </summary>
    public enum FiscalizationProviderCapability
    {
        /// <summary>
        /// Numbering starts at 1 with no zero member, so a default capability value matches no
        /// named capability.
        /// </summary>
        RegisterOrganization = 1,

        GetApiUsageInfo = 2,

        FindOrganizationByVatNumber = 3,

        CreateOrganizationUser = 4,

        UndelivedDocumentManualReporting = 5,

        UndelivedDocumentAutomaticReporting = 6,

        NotifyImport = 7,

        CheckOrganizationAmsStatus = 8,

        /// <summary>
        /// Whether or not fiscalization provider supports confirming that incoming invoice has been received and downloaded.
        /// </summary>
        ConfirmIncomingDocumentReceived = 9,

        /// <summary>
        /// Whether or not fiscalization provider support downloading document as PDF
        /// </summary>
        GetDocumentVisualization = 10,
    }
}
