using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models;
using Newtonsoft.Json;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging
{
    /// <summary>
    /// Request for checking a PDV identification number in the fiscalization system service
    /// </summary>
    [ComVisible(true)]
    public class FindOrganizationByVatNumberRequest
    {
        /// <summary>
        /// Provider type
        /// </summary>
        public FiscalizationProviderType ProviderType { get; set; }

        /// <summary>
        /// Provider authentication type
        /// </summary>
        public ProviderAuthenticationTypeEnum ProviderAuthenticationType { get; set; }

        /// <summary>
        /// Organization tax number, whithouth the prefix
        /// </summary>
        public string OrganizationTaxNumber { get; set; }

        /// <summary>
        /// Organization additional tax number, whithouth the prefix
        /// </summary>
        public string OrganizationAdditionalTaxNumber { get; set; }

        /// <summary>
        /// Organization tax number prefix
        /// </summary>
        public string OrganizationTaxNumberPrefix { get; set; }

        /// <summary>
        /// Organization additional tax number prefix
        /// </summary>
        public string OrganizationAdditionalTaxNumberPrefix { get; set; }

        /// <summary>
        /// Authentication username
        /// </summary>
        public string AuthenticationUsername { get; set; }

        /// <summary>
        /// Authentication password
        /// </summary>
        public string AuthenticationPassword { get; set; }

        /// <summary>
        /// Authentication certificate encoded as Base 64
        /// </summary>
        public string AuthenticationCertificateBase64 { get; set; }

        /// <summary>
        /// Authentication certificate password
        /// </summary>
        public string AuthenticationCertificatePassword { get; set; }

        /// <summary>
        /// Authentication API token
        /// </summary>
        public string AuthenticationApiToken { get; set; }

        /// <summary>
        /// API endpoint. True is production, false is test
        /// </summary>
        public bool IsProduction { get; set; }

        /// <summary>
        /// Software identifier
        /// </summary>
        public string SoftwareId { get; set; }

        /// <summary>
        /// Custom properties used for provider specific implementation
        /// </summary>
        public ComDictionary[] CustomProperties { get; set; }

        /// <summary>
        /// Custom provider configuration
        /// </summary>
        public ComDictionary[] ProviderCustomConfiguration { get; set; }

        /// <summary>
        /// Prefixed PDV identification number
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public string VatNumber { get; set; }

        /// <summary>
        /// Returns a new instance of <see cref="FindOrganizationByVatNumberRequest"/> for serialization
        /// </summary>
        public FindOrganizationByVatNumberRequest()
        {
            // Starting with empty arrays lets the Add methods copy the current contents at once.
            // The List constructor they use throws if either array is null.
            this.CustomProperties = new ComDictionary[0];
            this.ProviderCustomConfiguration = new ComDictionary[0];
        }

        /// <summary>
        /// Serializes object current to JSON string
        /// </summary>
        /// <returns></returns>
        public string SerializeToJson()
        {
            // Json.NET default settings serialize all public properties. VatNumber and every
            // authentication value, passwords and API token included, are written as set.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Adds custom property to the request
        /// <para> See <see cref="CustomProperties"/> for more information </para>
        /// </summary>
        /// <param name="key">Property key</param>
        /// <param name="value">Property value</param>
        public void AddCustomProperty(string key, string value)
        {
            // The key is not compared with existing entries, so the same key can appear more than
            // once.
            var dic = new ComDictionary(key, value);
            // Copies the current entries into a list, appends the new pair last, and assigns a new
            // array, because arrays cannot grow in place. For example, an empty array becomes a
            // one-element array. Any array obtained from the property before the call keeps its
            // old contents.
            var list = new List<ComDictionary>(this.CustomProperties);
            list.Add(dic);
            this.CustomProperties = list.ToArray();
        }

        /// <summary>
        /// Adds custom provider configuration to the request
        /// <para> See <see cref="ProviderCustomConfiguration"/> for more information </para>
        /// </summary>
        /// <param name="key">Property key</param>
        /// <param name="value">Property value</param>
        public void AddProviderCustomConfiguration(string key, string value)
        {
            // Same steps as AddCustomProperty: the whole array is copied on each call, duplicates
            // are allowed, and a null ProviderCustomConfiguration causes a throw.
            var dic = new ComDictionary(key, value);
            var list = new List<ComDictionary>(this.ProviderCustomConfiguration);
            list.Add(dic);
            this.ProviderCustomConfiguration = list.ToArray();
        }
    }
}
