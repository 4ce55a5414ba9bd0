/*
 * Static front for the platform's logging: each call forwards to the ILogger in the logger field
 * and is silently dropped while that field is null.
 */
namespace ChimaeraPlatform
{
    public static class Logger
    {
        internal static ILogger logger;

        public static void Debug(object message)
        {
            logger?.Debug(message);
        }

        public static void Log(object message)
        {
            logger?.Log(message);
        }

        public static void LogWarning(object message)
        {
            logger?.LogWarning(message);
        }

        public static void LogError(object message)
        {
            logger?.LogError(message);
        }

        public static void LogException(System.Exception exception)
        {
            logger?.LogException(exception);
        }
    }
}
