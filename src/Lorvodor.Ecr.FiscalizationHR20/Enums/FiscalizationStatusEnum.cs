/*
 * Fiscalization outcome codes; Unsuccessful is negative and None is the zero default.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Enums
{
    public enum FiscalizationStatusEnum
    {
        Unsuccessful = -1,

        None = 0,

        Successful = 1,

        Waiting = 2,
    }
}
