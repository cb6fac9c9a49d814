/*
 * Shorthand methods that call ILogger.Log with a fixed level, so level filtering stays in the
 * logger. Only Error accepts an exception, so Debug, Info and Warn entries never carry exception
 * details.
 */
using System;

namespace VBEForge.Core.Logging
{
    /// <summary>
    /// <see cref="ILogger"/> の拡張メソッド群。
    /// </summary>
    public static class LoggerExtensions
    {
        public static void Debug(this ILogger logger, string message)
        {
            logger.Log(LogLevel.Debug, message);
        }

        public static void Info(this ILogger logger, string message)
        {
            logger.Log(LogLevel.Info, message);
        }

        public static void Warn(this ILogger logger, string message)
        {
            logger.Log(LogLevel.Warn, message);
        }

        public static void Error(this ILogger logger, string message, Exception exception = null)
        {
            logger.Log(LogLevel.Error, message, exception);
        }
    }
}
