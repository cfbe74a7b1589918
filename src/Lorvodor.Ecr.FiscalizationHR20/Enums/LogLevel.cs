/*
 * Severity passed to the SDK log delegate; values rise from None through Fatal.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Enums
{
    /// <summary>
    /// Log Level.
    /// </summary>
    public enum LogLevel
    {
        None = 0,

        Debug = 1,

        Information = 2,

        Warning = 3,

        Error = 4,

        Fatal = 5,
    }
}
