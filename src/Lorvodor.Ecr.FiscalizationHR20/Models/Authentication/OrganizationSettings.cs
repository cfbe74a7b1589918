namespace Lorvodor.Ecr.FiscalizationHR20.Models.Authentication
{
    public class OrganizationSettings
    {
        /// <summary>
        /// Company tax number issued by Ministry of Finance
        /// </summary>
        public string TaxNumber { get; set; }

        /// <summary>
        /// Company tax number prefix
        /// Default is 9934. When invalid is provided FINA will provide errors
        /// </summary>
        public string TaxNumberPrefix { get; set; }

        /// <summary>
        /// Additional company tax number issued by Ministry of Finance
        /// </summary>
        public string AdditionalTaxNumber { get; set; }

        /// <summary>
        /// Additional company VAT tax number issued by Ministry of Finance
        /// Default is HR99. When invalid is provided FINA will provide errors
        /// </summary>
        public string AdditionTaxNumberPrefix { get; set; }

        /// <summary>
        /// Defaults apply only to the prefixes; the tax numbers stay null until set.
        /// </summary>
        public OrganizationSettings()
        {
            TaxNumberPrefix = "9934";
            AdditionTaxNumberPrefix = "HR99";
        }

        /// <summary>
        /// Gets the full tax number with prefix (e.g., "9934:12345678")
        /// </summary>
        public string GetFullTaxNumber()
        {
            // A null or empty tax number yields null, not a bare prefix.
            if (string.IsNullOrEmpty(TaxNumber))
                return null;
                
            // Strip any existing country code prefix from the tax number
            string numericTaxNumber = ExtractNumericPart(TaxNumber);
            // For example, TaxNumber "HR12345678" with the default prefix gives "9934:12345678".
            return $"{TaxNumberPrefix}:{numericTaxNumber}";
        }
        
        /// <summary>
        /// Gets the full additional tax number with prefix (e.g., "HR99:12345678")
        /// </summary>
        public string GetFullAdditionalTaxNumber()
        {
            // Same null rule as the main tax number.
            if (string.IsNullOrEmpty(AdditionalTaxNumber))
                return null;
                
            // Strip any existing country code prefix from the tax number
            string numericTaxNumber = ExtractNumericPart(AdditionalTaxNumber);
            // For example, "HR12345678" gives "HR99:12345678".
            return $"{AdditionTaxNumberPrefix}:{numericTaxNumber}";
        }
        
        /// <summary>
        /// Drops everything before the first digit and keeps later non-digits, so "HR12-34" becomes
        /// "12-34". Input with no digit is returned unchanged.
        /// </summary>
        private string ExtractNumericPart(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;
                
            // Find the first numeric character
            int firstDigitIndex = -1;
            for (int i = 0; i < input.Length; i++)
            {
                if (char.IsDigit(input[i]))
                {
                    firstDigitIndex = i;
                    break;
                }
            }
            
            // If no digit found, return the original input
            if (firstDigitIndex == -1)
                return input;
                
            // Return the substring starting from the first digit
            return input.Substring(firstDigitIndex);
        }
    }
}
