/*
 * Defines two stored rows that tie a recipe, through the RecipeId foreign key, to either an armor
 * type with a candy type or a candy type with an amount. Neither row caches its Recipe, so each
 * read of that property queries storage again.
 */
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Linq;
using Treatfighter.Commands;
using Treatfighter.Models;

namespace TreatFighterCalculator.Models
{
    [Table(@"AuthoredRecipeArmor")]
    public class AuthoredRecipeArmor : AutoIncrementedTable
    {
        /// <summary>
        /// Newtonsoft.Json rejects any input that lacks RecipeId.
        /// </summary>
        [ForeignKey(typeof(Recipe))]
        [JsonRequired]
        public int RecipeId { get; set; }
        public ArmorType ArmorType { get; set; }
        public int CandyType { get; set; }
        [JsonIgnore]
        public Recipe Recipe => StorageService.Single<Recipe>(RecipeId);
    }

    [Table(@"AuthoredRecipeCandy")]
    public class AuthoredRecipeCandy : AutoIncrementedTable
    {
        [ForeignKey(typeof(Recipe))]
        [JsonRequired]
        public int RecipeId { get; set; }
        public Recipe Recipe => StorageService.Single<Recipe>(RecipeId);
        public int CandyType { get; set; }
        public int Amount { get; set; }
    }
}
