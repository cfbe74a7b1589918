using System.Collections.Generic;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    /// <summary>
    /// Response model for getting document electronic IDs
    /// </summary>
    public class GetDocumentElectronicIdResponse : FiscalizationResponseBase
    {
        /// <summary>
        /// List of electronic document IDs in AOIS system
        /// If sending documents in bulk - the order in response will be the same as
        /// the order of documents sent in MetdataInvoice
        /// </summary>
        public List<string> ElectronicIds { get; set; }
    }
}
