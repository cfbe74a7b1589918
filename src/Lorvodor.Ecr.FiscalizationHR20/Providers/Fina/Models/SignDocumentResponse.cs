/*
 * Wraps a single settable string for signed XML, which is null until assigned.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.Fina.Models
{
	public class SignDocumentResponse
	{
		public string SignedXml { get; set; }
	}
}
