/*
 * A mutable struct with a single public field holding a player name.
 */
namespace ChimaeraPlatform.Interfaces
{
    public struct FirstLaunchConfiguration
    {
        public string playerName;
    }
}
