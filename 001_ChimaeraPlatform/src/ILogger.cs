/*
 * A logging contract with four message levels that accept any object, plus one method that takes
 * an Exception.
 */
using System;

namespace ChimaeraPlatform
{
    public interface ILogger
    {
        void Debug(object message);
        void Log(object message);
        void LogWarning(object message);
        void LogError(object message);
        void LogException(Exception exception);
    }
}
