/*
 * Holds the fields for a user request: the organisation's VAT number and ID, and the user's name,
 * email, username and password.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.LorvodorERacun.Messaging {
    /// <summary>Request model.</summary>
    public class MelmeriaCreateOrganizationUserRequest {

        public string VatNumber { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string OrganizationId { get; set; }

        public string Password { get; set; }

        public string Username { get; set; }
    }
}
