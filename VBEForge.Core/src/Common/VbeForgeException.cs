/*
 * The message of this exception is shown as-is in the warning dialog when a command throws it; the
 * second constructor keeps the underlying cause.
 */
using System;

namespace VBEForge.Core.Common
{
    /// <summary>
    /// VBE Forge 固有の業務例外。
    /// この例外のメッセージは利用者に表示してよい安全な文言で書く。
    /// </summary>
    public class VbeForgeException : Exception
    {
        public VbeForgeException(string message) : base(message)
        {
        }

        public VbeForgeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
