/*
 * Declares storage settings: a path plus switches for caching, runtime assertions, tracing and
 * timing.
 */
namespace ChimaeraPlatform.Storage
{
    public interface IStorageServiceSettings
    {
        string Path { get; }
        bool EnableCaching { get; }
        bool EnableRuntimeAssertions { get; }
        bool Trace { get; }
        bool TimeExecution { get; }
    }
}
