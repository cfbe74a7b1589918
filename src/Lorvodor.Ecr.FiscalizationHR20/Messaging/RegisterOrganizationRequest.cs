/*
 * Holds the data for registering a company: its name and VAT number, a postal address split into
 * street, city, postal code, state and country, plus an MpsRegister flag and a RoutingAddress.
 */
using Lorvodor.Ecr.FiscalizationHR20.Models;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    public class RegisterOrganizationRequest : FiscalizationRequestBase
    {
        public string CompanyName { get; set; }
        public string CompanyVatNumber { get; set; }
        public string AddressStreet { get; set; }
        public string AddressState { get; set; }
        public string AddressCountry { get; set; }
        public bool MpsRegister { get; set; }
        public string RoutingAddress { get; set; }
        public string AddressCity { get; set; }
        public string AddressPostalCode { get; set; }
    }
}
