/*
 * Builds a randomized Recipe for a given quality: it draws a two-part fighter name and a fighter
 * type from stored data, sets the cook duration and required fighter quality, stores the recipe,
 * then stores one RecipeMove per generated move. Move counts and cook durations come from game
 * configuration when TreatfighterGame.StateInternal is set, and from fixed per-quality numbers
 * when it is null. Each move is chosen in two steps: a move type rolled from the fighter type's
 * FighterTypeMoveProbability rows, then a random blueprint of that type at the fighter's quality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ChimaeraPlatform;
using ChimaeraPlatform.Utilities;
using ChimaeraPlatform.Storage;
using Treatfighter.Models;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal
{
    public static class RecipeGenerator
    {
        private static readonly List<string> FighterFirstName = new List<string>
        {
            "Ice", "Lemon", "Bad", "Angry", "Happy","Tricky","Crazy","Chewy","Nutty"
        };

        private static readonly List<string> FighterLastName = new List<string>
        {
            "Breaker","Soup","Licorice","Coco","Pop","Butterscotch","Fast","Pudding"
        };

        public static Recipe Generate(Quality quality)
        {
            //generate fighter name
            var fns = StorageService.Load<FighterName>($"{quality}potentialNames", fn => fn.Quality == quality, false);
            // Rows at Position 0 give the first word of the name and rows at Position 1 the
            // second, and the two are joined with a space below.
            var fighterFirstName = Dice.Roll(fns.Where(n => n.Position == 0)).Name;
            var fighterLastName = Dice.Roll(fns.Where(n => n.Position == 1)).Name;

            //generate fighter type
            var fighterType = Dice.Roll(StorageService.Load<FighterType>());

            var recipe = new Recipe()
            {
                Duration = GetCookDuration(quality),
                FighterName = $"{fighterFirstName} {fighterLastName}",
                FighterTypeId = fighterType.Id,
                FighterQuality = quality,
                Name = "Random Recipe",
                CreationType = CreationType.Randomized

            };
            // Rare recipes require a Common fighter and Epic recipes an Uncommon one; Common,
            // Uncommon and any other quality require none.
            switch(quality) {
                case Quality.Rare:
                    recipe.RequiredFighterQuality = Quality.Common;
                    break;
                case Quality.Epic:
                    recipe.RequiredFighterQuality = Quality.Uncommon;
                    break;
                default:
                    recipe.RequiredFighterQuality = Quality.None;
                    break;
            }
            // The recipe is inserted first, and each RecipeMove then takes recipe.Id as its
            // RecipeId.
            recipe.Insert();
            
            // Maps each element of the generated list to one RecipeMove row and inserts them all
            // together.
            GenerateMoves(recipe.FighterQuality, fighterType).Select(m => new RecipeMove()
            {
                RecipeId = recipe.Id,
                MoveId = m.Id
            })
            .InsertAll();

            return recipe;
        }

        public static List<FighterMoveBlueprint> GenerateMoves(Quality quality, FighterType fighterType)
        {
            var moves = new List<FighterMoveBlueprint>();

            // The bound is evaluated again on every pass, so GetNumberOfMoves runs on each
            // iteration. With no game state, a Rare fighter gets 16 moves (i from 0 to 15).
            for (int i = 0; i < GetNumberOfMoves(quality); i++)
            {
                // Rolls a move type from this fighter type's probability rows, looked up by its
                // Id; GetMove then picks a blueprint of that type.
                var moveType = Dice.Roll(StorageService.Load<FighterTypeMoveProbability>($"FMP{fighterType.Id}", mp => mp.FighterTypeId == fighterType.Id, false)).MoveType;

                moves.Add(GetMove(quality, moveType));
            }

            return moves;
        }

        public static int GetNumberOfMoves(Quality fighterQuality)
        {
            // Without game state the fixed counts apply: 10, 12, 16 and 18 from Common to Epic,
            // and 10 for any other quality.
            if (TreatfighterGame.StateInternal == null)
            {
                switch (fighterQuality)
                {
                    case Quality.Common:
                        return 10;

                    case Quality.Uncommon:
                        return 12;

                    case Quality.Rare:
                        return 16;

                    case Quality.Epic:
                        return 18;
                    default:
                        return 10;
                }
            }
            // With game state each quality reads its own configuration key, and any other quality
            // still returns 10.
            switch(fighterQuality)
            {
                case Quality.Common:
                    return TreatfighterGame.StateInternal.GetConfigurationValue<int>("CommonMoveCount");

                case Quality.Uncommon:
                    return TreatfighterGame.StateInternal.GetConfigurationValue<int>("UncommonMoveCount");

                case Quality.Rare:
                    return TreatfighterGame.StateInternal.GetConfigurationValue<int>("RareMoveCount");

                case Quality.Epic:
                    return TreatfighterGame.StateInternal.GetConfigurationValue<int>("EpicMoveCount");
                default:
                    return 10;
            }
        }

        public static FighterMoveBlueprint GetMove(Quality quality, MoveType moveType)
        {
            // Returns a random element among the blueprints that match both quality and move type;
            // the key string combines the two values.
            return StorageService.Load<FighterMoveBlueprint>($"FM{quality}{moveType}", m => m.Quality == quality && m.MoveType == moveType, false).GetRandomElement();
        }

        private static Quality GenerateQuality()
        {
            // The weights total 100, so if Dice.Roll draws in proportion to them, Common comes up
            // 40 times in 100 and Epic 10.
            var po = new Dictionary<Quality, float>()
            {
                {Quality.Common, 40.0f},
                {Quality.Uncommon, 35.0f },
                {Quality.Rare, 15.0f },
                {Quality.Epic, 10.0f }
            };
            return Dice.Roll(po);
        }
    
        private static int GetCookDuration(Quality quality)
        {
            // Fallback durations are 5, 10, 20 and 30 from Common to Epic; any other quality gets
            // the Common value of 5.
            if (TreatfighterGame.StateInternal == null)
            {
                switch (quality)
                {
                    case Quality.Common:
                        return 5;

                    case Quality.Uncommon:
                        return 10;

                    case Quality.Rare:
                        return 20;

                    case Quality.Epic:
                        return 30;
                    default:
                        return 5;
                }
            }
            else
            {
                switch (quality)
                {
                    case Quality.Common:
                        return TreatfighterGame.StateInternal.GetConfigurationValue<int>("CommonCookDuration");
                        
                    case Quality.Uncommon:
                        return TreatfighterGame.StateInternal.GetConfigurationValue<int>("UncommonCookDuration");
                        
                    case Quality.Rare:
                        return TreatfighterGame.StateInternal.GetConfigurationValue<int>("RareCookDuration");
                        
                    case Quality.Epic:
                        return TreatfighterGame.StateInternal.GetConfigurationValue<int>("EpicCookDuration");
                    // Any other quality falls back to the Common configuration value, as the
                    // fallback branch above does.
                    default:
                        return TreatfighterGame.StateInternal.GetConfigurationValue<int>("CommonCookDuration");
                }
            }
        }
    }
}
