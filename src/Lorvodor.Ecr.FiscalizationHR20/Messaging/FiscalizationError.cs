/*
 * A code and message pair for one error; the constructor sets both, and instances are collected in
 * FiscalizationResponseBase.Errors.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Messaging
{
    public class FiscalizationError
    {
        public string Code { get; set; }
        public string Message { get; set; }

        public FiscalizationError(string code, string message)
        {
            Code = code;
            Message = message;
        }
    }
}
