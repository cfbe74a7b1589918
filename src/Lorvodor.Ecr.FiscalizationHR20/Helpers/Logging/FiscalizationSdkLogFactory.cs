using Lorvodor.Ecr.FiscalizationHR20.Enums;
using System;

namespace Lorvodor.Ecr.FiscalizationHR20.Helpers.Logging
{
    /// <summary>
    /// Fiscalization Sdk Log Factory.
    /// </summary>
    /// <param name="logLevel">Log level.</param>
    /// <param name="logMessage">Log message.</param>
    /// <param name="logObject">Log object.</param>
    /// <param name="exception">Exception.</param>
    public delegate void FiscalizationSdkLogFactory(LogLevel logLevel, string logMessage, object logObject = null, Exception exception = null);
}
