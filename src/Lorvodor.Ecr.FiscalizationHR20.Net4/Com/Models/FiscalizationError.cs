/*
 * Error code and message pair. The service's catch blocks fill it with code "-1" and the exception
 * text.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models
{
  public class FiscalizationError
  {
    public string Code { get; set; }

    public string Message { get; set; }

    public FiscalizationError()
    {
    }

    public FiscalizationError(string code, string message)
    {
      this.Code = code;
      this.Message = message;
    }
  }
}
