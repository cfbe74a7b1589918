using System;
using System.Collections.Generic;
using System.Linq;
using Lorvodor.Ecr.FiscalizationHR20.Messaging;

namespace Lorvodor.Ecr.FiscalizationHR20.Exceptions
{
    /// <summary>
    /// Carries the provider or validation errors to the caller's response
    /// </summary>
    public class FiscalizationException : Exception
    {
        public List<FiscalizationError> Errors { get; }

        public FiscalizationException(FiscalizationError error)
            : this(new[] { error })
        {
        }

        public FiscalizationException(IEnumerable<FiscalizationError> errors)
            : this(errors.ToList())
        {
        }

        private FiscalizationException(List<FiscalizationError> errors)
            : base(string.Join("; ", errors.Select(e => $"{e.Code}: {e.Message}")))
        {
            Errors = errors;
        }
    }
}
