/*
 * Holds only the VAT number of the organization to look up.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    public class FindOrganizationByVatNumberRequest : FiscalizationRequestBase
    {
        public string VatNumber { get; set; }
    }
}
