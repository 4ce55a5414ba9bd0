/*
 * Describes the game state surface: the current block and its height, the current player, all
 * players, and typed configuration values read and written by string key, singly or as sequences.
 */
using System.Collections.Generic;
using BitcoinWrapper.Data;

namespace ChimaeraPlatform.Models
{
    public interface IChimaeraGameState
    {
		string GameId { get; }
        Block CurrentBlock { get; }
        int CurrentBlockHeight { get; }
        string CurrentPlayerName { get; }
        ChimaeraPlayer CurrentPlayer { get; }
        IEnumerable<ChimaeraPlayer> Players { get; }

        T GetConfigurationValue<T>(string key);
        IEnumerable<T> GetConfigurationValues<T>(string key);
        void SetConfigurationValue<T>(string key, T value);
        void SetConfigurationValues<T>(string key, IEnumerable<T> values);
    }
}
