/*
 * Declares a game configuration contract exposing a name and a string identifier.
 */
namespace ChimaeraPlatform.Interfaces
{
    public interface IChimaeraGameConfiguration
    {
        string Name { get; }
        string Identifier { get; }
    }
}
