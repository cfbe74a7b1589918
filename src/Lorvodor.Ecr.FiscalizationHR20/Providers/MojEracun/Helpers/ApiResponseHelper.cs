/*
 * Extension method that turns a raw response body into a T, reporting failures as
 * FiscalizationError entries instead of throwing. It returns false with EMPTY_RESPONSE for null or
 * whitespace input, false with DESERIALIZATION_ERROR when Newtonsoft.Json throws, and true
 * otherwise.
 */
using Lorvodor.Ecr.FiscalizationHR20.Messaging;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.MojEracun.Helpers
{
    public static class ApiResponseHelper
    {
        public static bool TryParseApiResponse<T>(this string responseBody, out T result, out List<FiscalizationError> errors)
        {
            result = default(T);
            // errors is a new list on every path, so callers can read it even after success.
            errors = new List<FiscalizationError>();

            if (string.IsNullOrWhiteSpace(responseBody))
            {
                errors.Add(new FiscalizationError("EMPTY_RESPONSE", "Empty or null response."));
                return false;
            }

            try
            {
                result = JsonConvert.DeserializeObject<T>(responseBody);
                return true;
            }
            catch
            {
                // Any exception ends here, and the trimmed raw body becomes the error message, so
                // non-JSON text is kept.
                errors.Add(new FiscalizationError("DESERIALIZATION_ERROR", responseBody.Trim()));
                return false;
            }
        }
    }
}
