/*
 * Gathers what is needed to check a fiscalization provider setup: provider and authentication
 * type, organization tax numbers with prefixes, credentials, the production flag, a software id
 * and two key-value lists. The lists are plain arrays that grow by copying, and SerializeToJson
 * turns the whole request into JSON.
 */
using System.Collections.Generic;
using System.Linq;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models;
using Newtonsoft.Json;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging
{
    public class ValidateProviderConfigurationRequest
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

        /// <summary>
        /// Both lists start empty so the Add methods can copy them straight away and the JSON shows
        /// [] instead of null.
        /// </summary>
        public ValidateProviderConfigurationRequest()
        {
            CustomProperties = new ComDictionary[]{};
            ProviderCustomConfiguration = new ComDictionary[]{};
        }
        
        public string SerializeToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        
        /// <summary>
        /// Copies the array into a list, appends one pair and stores a fresh array, so each call
        /// allocates anew. An existing key is not replaced, so duplicates pile up. If the property
        /// was set to null, the List constructor throws ArgumentNullException.
        /// </summary>
        public void AddCustomProperty(string key, string value)
        {
            var newCp = new ComDictionary(key, value);
            var newCustomProperties = new List<ComDictionary>(CustomProperties);
            newCustomProperties.Add(newCp);
            CustomProperties = newCustomProperties.ToArray();
        }
        
        /// <summary>
        /// Same copy-and-append step as AddCustomProperty, applied to ProviderCustomConfiguration.
        /// </summary>
        public void AddProviderCustomConfiguration(string key, string value)
        {
            var newCp = new ComDictionary(key, value);
            var newCustomProperties = new List<ComDictionary>(ProviderCustomConfiguration);
            newCustomProperties.Add(newCp);
            ProviderCustomConfiguration = newCustomProperties.ToArray();
        }
    }
}
