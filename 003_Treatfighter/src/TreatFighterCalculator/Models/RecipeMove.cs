/*
 * Links a recipe to a move blueprint by integer row Ids, and both Ids are required in JSON. Move
 * is not a column; it loads the blueprint from storage on every read.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Treatfighter.Models;
using Treatfighter.Utilities;

namespace TreatFighterCalculator.Models
{
    [Table("RecipeMoves")]
    public class RecipeMove : AutoIncrementedTable     
    {
        [ForeignKey(typeof(Recipe)), JsonRequired] public int RecipeId { get; set; }
        [ForeignKey(typeof(FighterMoveBlueprint)), JsonRequired] public int MoveId { get; set; }

        [Ignore]
        public FighterMoveBlueprint Move => StorageService.Single<FighterMoveBlueprint>(MoveId);
    }
}
