using System;
using System.Globalization;
using System.Text;

namespace Lorvodor.Ecr.FiscalizationHR20.Helpers
{
    /// <summary>
    /// Provides extension methods for date and time conversion between DateTime and ISO 8601 timestamp formats.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Converts a DateTime to an ISO 8601 timestamp string format >=YYYY-MM-DDTHH:MM:SS.000+UTC_OFFSET
        /// </summary>
        /// <param name="dateTime">The DateTime to convert</param>
        /// <returns>A string representation in the format YYYY-MM-DDTHH:MM:SS.000+UTC_OFFSET</returns>
        public static string ToIso8601String(this DateTime dateTime)
        {
            // return null if DateTime is equal to DateTime.MinValue
            if (dateTime == DateTime.MinValue)
                return null;

            return new DateTimeOffset(dateTime).ToLocalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffK");
        }

        /// <summary>
        /// Converts a nullable DateTime to an ISO 8601 timestamp string format
        /// </summary>
        /// <param name="dateTime">The nullable DateTime to convert</param>
        /// <returns>A string representation in the format YYYY-MM-DDTHH:MM:SS.000+UTC_OFFSET or null if the input is null</returns>
        public static string ToIso8601String(this DateTime? dateTime)
        {
            if (!dateTime.HasValue)
                return null;

            return ToIso8601String(dateTime.Value);
        }

        /// <summary>
        /// Parses an ISO 8601 timestamp string in >=YYYY-MM-DDTHH:MM:SS.000+UTC_OFFSET format to a DateTime object.
        /// </summary>
        /// <param name="dateTimeString">The string to parse</param>
        /// <returns>A DateTime object if parsing is successful, otherwise null</returns>
        public static DateTime? TryParseToDateTime(this string dateTimeString)
        {
            // Handle null or empty strings
            if (string.IsNullOrEmpty(dateTimeString))
                return null;

            // Try to parse the incoming string in the form YYYY-MM-DDTHH:MM:SS.000+UTC_OFFSET
            if (DateTime.TryParseExact(
                dateTimeString,
                "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK",
                CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind,
                out DateTime resultDateTime))
            {
                return resultDateTime;
            }

            // Also try yyyy-MM-dd HH:mm:ss.000+UTC_OFFSET format
            if (DateTime.TryParseExact(
                dateTimeString,
                "yyyy-MM-dd HH:mm:ss.FFFFFFFK",
                CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind,
                out resultDateTime))
            {
                return resultDateTime;
            }

            // Also try date-only format
            if (DateTime.TryParseExact(
                dateTimeString,
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind,
                out resultDateTime))
            {
                return resultDateTime;
            }

            // Return null if parsing fails
            return null;
        }

        /// <summary>
        /// Parses an ISO 8601 datetime string and converts it to LOCAL date time
        /// Transforming a DateTime value with a specified Kind of DateTimeKind.Utc to a local time is a valid operation
        /// https://learn.microsoft.com/en-us/dotnet/standard/datetime/converting-between-time-zones
        /// </summary>
        /// <param name="dateTimeString">ISO 8601 datetime string to parse</param>
        /// <returns>Local DateTime object or null if parsing fails</returns>
        public static DateTime? TryParseToLocalDateTime(this string dateTimeString)
        {
            if (string.IsNullOrWhiteSpace(dateTimeString))
                return null;

            // Parse with full flexibility
            if (DateTimeOffset.TryParse(
                dateTimeString,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AllowLeadingWhite |
                DateTimeStyles.AllowTrailingWhite |
                DateTimeStyles.AllowInnerWhite |
                DateTimeStyles.AssumeLocal,
                out var dateTimeOffset))
            {
                // Convert to local time when the offset differs from the local one
                if (dateTimeOffset.Offset != TimeZoneInfo.Local.GetUtcOffset(dateTimeOffset.DateTime))
                    return dateTimeOffset.ToLocalTime().DateTime;
                else
                    return dateTimeOffset.DateTime;
            }

            return null;
        }

        /// <summary>
        /// Converts a byte array to the original XML document string
        /// </summary>
        /// <param name="xmlBytes">The byte array containing XML data</param>
        /// <returns>The XML document as a string, or null if conversion fails</returns>
        public static string ToOriginalXmlDocumentString(this byte[] xmlBytes)
        {
            try
            {
                if (xmlBytes == null || xmlBytes.Length == 0)
                    return null;

                // Convert byte array to string
                string xmlString = Encoding.UTF8.GetString(xmlBytes);

                // Remove BOM if present
                if (xmlString.Length > 0 && xmlString[0] == '\uFEFF')
                {
                    xmlString = xmlString.Substring(1);
                }

                return xmlString;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
