using System;
using Lorvodor.Ecr.FiscalizationHR20.Enums;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Request model for getting document electronic IDs
    /// </summary>
    public class GetDocumentElectronicIdRequest : FiscalizationRequestBase
    {
        /// <summary>
        /// Document's supplier ID - Regulated as strongly recommended
        /// </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// Document issue date
        /// </summary>
        public DateTime DocumentIssueDate { get; set; }

        /// <summary>
        /// Document supplier VAT number (OIB)
        /// </summary>
        public string SupplierVatNumber { get; set; }

        /// <summary>
        /// Document direction - received or sent document
        /// Assigned directly by SOAP endpoint - receiving or sending
        /// </summary>
        public DocumentDirectionEnum DocumentDirection { get; set; }
    }
}
