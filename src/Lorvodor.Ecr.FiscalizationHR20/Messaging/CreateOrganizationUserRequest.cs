/*
 * Holds the new user's login, name, password and e-mail, plus the organization the user joins,
 * given by OrganizationId and VatNumber.
 */
using Lorvodor.Ecr.FiscalizationHR20.Models;

namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    // CreateOrganizationUserRequest: user account creation within existing business system (operator user)
    public class CreateOrganizationUserRequest : FiscalizationRequestBase
    {
        public string Username { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string OrganizationId { get; set; }
        public string VatNumber { get; set; }
    }
}
