using System;
namespace ChimaeraPlatform.Models
{
    /// <summary>
    /// Tells readers how to parse a stored configuration value; new members should be appended to
    /// keep existing numbers stable.
    /// </summary>
    public enum ConfigurationValueType
    {
        Int,
        Float,
        String,
        Guid,

        // The game's names for the value types.
        Integer = Int,
        Number = Float,
        ImmutableText = String,
        Address = String,
    }
}
