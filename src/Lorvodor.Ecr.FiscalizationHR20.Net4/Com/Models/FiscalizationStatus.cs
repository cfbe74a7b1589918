/*
 * Fiscalization status whose Status holds an enum value as an int, beside string date and error
 * fields. The constructor starts Status at the None member's value.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models
{
  public class FiscalizationStatus
  {
    public int Status { get; set; }

    public string FiscalizationDate { get; set; }

    public string ErrorCode { get; set; }

    public string ErrorDescription { get; set; }

    public FiscalizationStatus()
    {
      this.Status = (int)Enums.FiscalizationStatusEnum.None;
    }
  }
}
