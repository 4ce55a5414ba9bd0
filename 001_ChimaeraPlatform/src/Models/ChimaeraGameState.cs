/*
 * Exposes the platform's view of the running game by forwarding to Chimaera's static state and
 * reading stored rows through StorageService. Configuration values are stored as strings: the
 * getters read the rows for a key and parse them back to T with the invariant culture. The setters
 * don't write rows themselves; they submit a command carrying rows built by ToRow, so a new value
 * lands only when that command is processed. Subclasses supply only GameVersion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BitcoinWrapper.Data;
using ChimaeraPlatform.Storage;

namespace ChimaeraPlatform.Models
{
    /// <summary>
    /// The state of a running game as the platform sees it: the chain position, the players and the
    /// game's configuration values.
    /// </summary>
    public abstract class ChimaeraGameState : IChimaeraGameState
    {
        public abstract int GameVersion { get; }

        public int MinimumRequiredGameVersion => Chimaera.MinimumRequiredGameVersion;

        public string GameId => Chimaera.GameConfiguration?.Identifier;

        public Block CurrentBlock => Chimaera.CurrentBlock;

        public int CurrentBlockHeight => Chimaera.CurrentBlockHeight;

        /// <summary>
        /// The number of blocks the node holds.
        /// </summary>
        public int TotalBlockCount => Chimaera.BlockchainInfo.blocks;

        public DateTime CurrentBlockTimeUtc => BlockTime(CurrentBlock);

        /// <summary>
        /// When there is no current block or its previous hash is empty, BlockTime gets null and
        /// returns the Unix epoch rather than throwing.
        /// </summary>
        public DateTime PreviousBlockTimeUtc => BlockTime(string.IsNullOrEmpty(CurrentBlock?.PreviousBlockHash) ? null : Chimaera.GetBlock(CurrentBlock.PreviousBlockHash));

        public string CurrentPlayerName => Chimaera.GetSelectedName();

        public ChimaeraPlayer CurrentPlayer => Chimaera.CurrentPlayer;

        public IEnumerable<ChimaeraPlayer> Players => StorageService.Load<ChimaeraPlayer>();

        public T GetConfigurationValue<T>(string key)
        {
            // When a key holds several rows (a list value), this takes whichever row the store
            // yields first. A missing key gives default(T): 0 for int, null for string.
            var row = StorageService.Load<ChimaeraGameConfiguration>(c => c.Key == key).FirstOrDefault();
            return row == null ? default : Parse<T>(row.value);
        }

        public IEnumerable<T> GetConfigurationValues<T>(string key)
        {
            // Ordering by Id keeps the list in the order it was written, because Update inserts a
            // list's rows one by one with fresh auto-incremented Ids. A missing key gives an empty
            // list.
            return StorageService.Load<ChimaeraGameConfiguration>(c => c.Key == key).OrderBy(c => c.Id).Select(c => Parse<T>(c.value)).ToList();
        }

        /// <summary>
        /// Submits a configuration update, which applies once its block is processed.
        /// </summary>
        public void SetConfigurationValue<T>(string key, T value)
        {
            Command.Submit(ChimaeraCommand.UpdateConfigurationValue, ToRow(key, value));
        }

        public void SetConfigurationValues<T>(string key, IEnumerable<T> values)
        {
            // All values go in one command, so the whole list replaces the key's rows together.
            // ToList builds the rows before submission.
            Command.Submit(ChimaeraCommand.UpdateConfigurationListValue, values.Select(v => ToRow(key, v)).ToList());
        }

        static DateTime BlockTime(Block block) => DateTimeOffset.FromUnixTimeSeconds(block?.Time ?? 0).UtcDateTime;

        static T Parse<T>(string value)
        {
            var type = typeof(T);
            // Guid and enums are parsed separately because Convert.ChangeType does not convert a
            // string to either. Any other T goes through ChangeType.
            if (type == typeof(Guid)) return (T)(object)Guid.Parse(value);
            if (type.IsEnum) return (T)Enum.Parse(type, value);
            // Uses the invariant culture, matching ToRow, so "1.5" reads back as 1.5 under any
            // locale.
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        ChimaeraGameConfiguration ToRow<T>(string key, T value)
        {
            var type = typeof(T);
            // Records only a category, for example long gives Int, decimal gives Float, and bool
            // or an enum gives String. Parse decides the type from T, not from this field.
            var valueType = type == typeof(int) || type == typeof(long) ? ConfigurationValueType.Int
                : type == typeof(float) || type == typeof(double) || type == typeof(decimal) ? ConfigurationValueType.Float
                : type == typeof(Guid) ? ConfigurationValueType.Guid
                : ConfigurationValueType.String;
            // Id is left at 0 so the insert assigns one, and invariant formatting writes a double
            // as "1.5" whatever the locale.
            return new ChimaeraGameConfiguration { GameId = GameId, Key = key, value = Convert.ToString(value, CultureInfo.InvariantCulture), ValueType = valueType };
        }
    }
}
