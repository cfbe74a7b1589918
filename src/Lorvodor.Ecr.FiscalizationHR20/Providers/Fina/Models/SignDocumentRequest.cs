/*
 * Groups four settable strings: XML text, a tag name, a Base64 certificate and its password.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.Fina.Models
{
	public class SignDocumentRequest
	{
		public string Xml { get; set; }
		public string TagName { get; set; }
		public string CertificateBase64 { get; set; }
		public string CertificatePassword { get; set; }
	}
}
