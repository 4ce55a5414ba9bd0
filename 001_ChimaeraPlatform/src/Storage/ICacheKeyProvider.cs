/*
 * Declares an internal contract for objects exposing a string cache key.
 */
namespace ChimaeraPlatform.Storage
{
    internal interface ICacheKeyProvider
    {
        string CacheKey { get; }
    }
}
