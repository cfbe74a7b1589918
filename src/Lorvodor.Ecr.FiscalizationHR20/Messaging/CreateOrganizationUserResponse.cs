/*
 * Adds the created user's UserId and LoginUrl to the shared response fields.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    public class CreateOrganizationUserResponse : FiscalizationResponseBase
    {
        public string UserId { get; set; }
        public string LoginUrl { get; set; }
    }
}
