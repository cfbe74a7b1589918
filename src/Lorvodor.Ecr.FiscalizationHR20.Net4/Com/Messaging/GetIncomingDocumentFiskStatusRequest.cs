/*
 * Carries a COM client's request for the fiscalization status of an incoming document named by its
 * identifier. It holds the shared provider, authentication and organization settings. Key/value
 * extras are appended with the two Add methods before SerializeToJson turns the request into one
 * JSON string.
 */
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging
{
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging.GetIncomingDocumentFiskStatusRequest")]
    public class GetIncomingDocumentFiskStatusRequest
    {
        public FiscalizationProviderType ProviderType { get; set; }
        public ProviderAuthenticationTypeEnum ProviderAuthenticationType { get; set; }

        public string OrganizationTaxNumber { get; set; }
        public string OrganizationAdditionalTaxNumber { get; set; }
        public string OrganizationTaxNumberPrefix { get; set; }
        public string OrganizationAdditionalTaxNumberPrefix { get; set; }

        public string AuthenticationUsername { get; set; }
        public string AuthenticationPassword { get; set; }
        public string AuthenticationCertificateBase64 { get; set; }
        public string AuthenticationCertificatePassword { get; set; }
        public string AuthenticationApiToken { get; set; }

        public bool IsProduction { get; set; }
        public string SoftwareId { get; set; }
        public ComDictionary[] CustomProperties { get; set; }
        public ComDictionary[] ProviderCustomConfiguration { get; set; }

        public string DocumentIdentifier { get; set; }

        public GetIncomingDocumentFiskStatusRequest()
        {
            // Empty, not null, so both Add methods can copy these arrays; a null set afterwards
            // makes the List constructor throw ArgumentNullException.
            CustomProperties = new ComDictionary[0];
            ProviderCustomConfiguration = new ComDictionary[0];
        }

        public string SerializeToJson()
        {
            // All public properties are written, password, certificate and token fields among
            // them.
            return JsonConvert.SerializeObject(this);
        }

        public void AddCustomProperty(string key, string value)
        {
            var custom = new ComDictionary(key, value);
            // Builds a new array each call: three entries become four, and an array the caller
            // fetched before keeps three. No duplicate check.
            var list = new List<ComDictionary>(this.CustomProperties);
            list.Add(custom);
            this.CustomProperties = list.ToArray();
        }

        public void AddProviderCustomConfiguration(string key, string value)
        {
            var custom = new ComDictionary(key, value);
            var list = new List<ComDictionary>(this.ProviderCustomConfiguration);
            list.Add(custom);
            this.ProviderCustomConfiguration = list.ToArray();
        }
    }
}
