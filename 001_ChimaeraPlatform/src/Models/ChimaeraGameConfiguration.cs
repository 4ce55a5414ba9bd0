using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform.Storage;
using SQLite;

namespace ChimaeraPlatform.Models
{
    /// <summary>
    /// One configuration value of a game. A key holds one row, or several for a list value.
    /// </summary>
    [Table("ChimaeraGameConfigurations")]
    public class ChimaeraGameConfiguration : AutoIncrementedTable
    {
        public string GameId { get; set; }

        [Indexed]
        public string Key { get; set; }

        public string value { get; set; }

        public ConfigurationValueType ValueType { get; set; }

        /// <summary>
        /// Replaces the value of the item's key: the current rows are deleted at this height, so an
        /// undo can restore them, and the item is inserted.
        /// </summary>
        public static void Update(ChimaeraGameConfiguration item) => Update(new List<ChimaeraGameConfiguration> { item });

        /// <summary>
        /// Replaces the values of every key in the list with the list's rows.
        /// </summary>
        public static void Update(List<ChimaeraGameConfiguration> items)
        {
            foreach (var key in items.Select(i => i.Key).Distinct().ToList())
                StorageService.Load<ChimaeraGameConfiguration>(c => c.Key == key).ToList().DeleteAll();

            foreach (var item in items)
            {
                item.Id = 0;
                item.Insert();
            }
        }
    }
}
