/*
 * Groups credential fields: a username and password, an API token, and an X509 client certificate
 * with its own password.
 */
using System.Security.Cryptography.X509Certificates;

namespace Lorvodor.Ecr.FiscalizationHR20.Models.Authentication
{
    public class AuthenticationSettings
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string ApiToken { get; set; }
        public X509Certificate2 Certificate { get; set; }
        public string CertificatePassword { get; set; }
    }
}
