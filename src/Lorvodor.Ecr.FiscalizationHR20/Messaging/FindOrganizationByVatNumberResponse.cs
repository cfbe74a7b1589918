/*
 * Returns the found organization's FullName, VatNumber and OrganizationId next to the inherited
 * Success and Errors.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    public class FindOrganizationByVatNumberResponse : FiscalizationResponseBase
    {
        public string FullName { get; set; }
        public string VatNumber { get; set; }
        public string OrganizationId { get; set; }
    }
}
