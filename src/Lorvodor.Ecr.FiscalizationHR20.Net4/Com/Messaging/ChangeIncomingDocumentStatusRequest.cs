using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Lorvodor.Ecr.FiscalizationHR20.Enums;
using Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models;
using Newtonsoft.Json;

namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Messaging
{
    /// <summary>
    /// Request for changing the status of an incoming document
    /// </summary>
    [ComVisible(true)]
    public class ChangeIncomingDocumentStatusRequest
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
        /// Document identifier
        /// </summary>
        public string DocumentIdentifier { get; set; }

        /// <summary>
        /// Document number
        /// </summary>
        public string DocumentNumber { get; set; }

        /// <summary>
        /// Document issue date
        /// </summary>
        public string DocumentIssueDate { get; set; }

        /// <summary>
        /// Supplier tax number prefixed
        /// </summary>
        public string SupplierTaxNumber { get; set; }

        /// <summary>
        /// Buyer tax number
        /// </summary>
        public string BuyerTaxNumber { get; set; }

        /// <summary>
        /// Complete updated document status.
        /// </summary>
        public DocumentStatusEnum UpdatedDocumentStatus { get; set; }

        /// <summary>
        /// Reason code for document status if present
        /// Reason codes for DocumentStatus=3 (Approved): 
        /// "O1" - Approved
        /// "O9" - Approved, with comment
        /// Reason codes for DocumentStatus=4 (Rejected): 
        /// "X1" - Incorrect
        /// "X9" - Other
        /// Reason code is not mandatory, but it is recommended to submit it inorder to follow tax authority logic
        /// </summary>
        public string ReasonCode { get; set; }

        /// <summary>
        /// Optional note that can be provided only for rejected documents. The maximum input is 1000 characters.
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Document currency code
        /// </summary>
        public string DocumentCurrencyCode { get; set; }

        /// <summary>
        /// Returns a new instance of <see cref="ChangeIncomingDocumentStatusRequest"/> for serialization
        /// </summary>
        public ChangeIncomingDocumentStatusRequest()
        {
            // Both arrays start empty because the Add methods copy them into a List, and
            // constructing a List from a null array throws. If a caller assigns null to either
            // property, the matching Add method throws.
            CustomProperties = new ComDictionary[0];
            ProviderCustomConfiguration = new ComDictionary[0];
            // EUR is the default currency unless the caller overrides it.
            DocumentCurrencyCode = "EUR";
        }

        /// <summary>
        /// Serializes object current to JSON string
        /// </summary>
        /// <returns></returns>
        public string SerializeToJson()
        {
            // Writes every public property, the authentication password, API token and certificate
            // included.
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
            // Arrays cannot grow, so each call copies the current entries, appends one, and
            // replaces the array. Duplicate keys are kept here, but when the request is mapped
            // only the first value per key survives.
            var dic = new ComDictionary(key, value);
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
            // Same copy-append-replace step as AddCustomProperty. After mapping, a repeated key
            // again keeps only its first value.
            var dic = new ComDictionary(key, value);
            var list = new List<ComDictionary>(this.ProviderCustomConfiguration);
            list.Add(dic);
            this.ProviderCustomConfiguration = list.ToArray();
        }
    }
}
