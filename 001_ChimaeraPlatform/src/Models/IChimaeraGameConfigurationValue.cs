/*
 * Declares a generic configuration value pairing a string key with a typed value.
 */
namespace ChimaeraPlatform.Models
{
    public interface IChimaeraGameConfigurationValue<T>
    {
        string Key { get; }
        T Value { get; } 
    }
}
