/*
 * Has the same shape as IncomingDocumentResult: an ElectronicDocument, a string identifier, a
 * DocumentStatusEnum status and a raw XML string, all settable with nothing checked.
 */
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Models.Documents;

namespace Lorvodor.Ecr.FiscalizationHR20.Providers.Fina.Models
{
	public class OutgoingDocumentResult
	{
		public ElectronicDocument Document { get; set; }
		public string DocumentIdentifier { get; set; }
		public DocumentStatusEnum DocumentStatus { get; set; }
		public string OriginalXmlDocument { get; set; }
	}
}
