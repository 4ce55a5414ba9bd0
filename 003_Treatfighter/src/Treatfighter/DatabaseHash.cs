/*
 * Maps a SQLite table named DatabaseHashes whose rows store a Hash string alongside the BaseTable
 * fields.
 */
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json;
using SQLite;

namespace Treatfighter
{
    [Table("DatabaseHashes")]
    public class DatabaseHash : BaseTable<int>
    {
        public string Hash { get; set; }
    }
}
