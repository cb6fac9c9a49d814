using System;

namespace VBEForge.Core.Logging
{
    /// <summary>
    /// ログレベル。
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error
    }

    /// <summary>
    /// VBE Forge のロガー抽象。
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Implementations in this library never throw on an IO failure, so callers may log from
        /// inside catch blocks.
        /// </summary>
        void Log(LogLevel level, string message, Exception exception = null);
    }
}
