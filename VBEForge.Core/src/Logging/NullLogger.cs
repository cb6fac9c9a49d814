/*
 * Discards every entry; VbeAddInBase uses the shared Instance until OnConnection replaces it, so
 * early logging calls need no null check.
 */
using System;

namespace VBEForge.Core.Logging
{
    /// <summary>
    /// 何も出力しないロガー。
    /// </summary>
    public sealed class NullLogger : ILogger
    {
        public static readonly NullLogger Instance = new NullLogger();

        private NullLogger()
        {
        }

        public void Log(LogLevel level, string message, Exception exception = null)
        {
        }
    }
}
