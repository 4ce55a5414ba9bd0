/*
 * Stores a fighter's move as a row that links the fighter to a move blueprint, with the reward
 * source that granted it. It also scores one move against another. Move and MoveType carry Ignore,
 * so they are not columns, and each read loads the blueprint from storage again. ExecuteAgainst
 * compares the two MoveTypes and returns 0.5 for a tie, 1 when this move wins and 0 when it loses.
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
    [Table("MoveInstances")]
    public class MoveInstance : AutoIncrementedTable
    {
        [ForeignKey(typeof(Fighter)), JsonRequired] public int FighterId { get; set; }
        [ForeignKey(typeof(FighterMoveBlueprint)), JsonRequired] public int MoveId { get; set; }

        public RewardSource RewardSource { get; set; }
        public int RewardSourceId { get; set; }

        [Ignore]
        public FighterMoveBlueprint Move => StorageService.Single<FighterMoveBlueprint>(MoveId, true);

        /// <summary>
        /// Every read loads the blueprint through Move, so ExecuteAgainst makes two storage
        /// lookups, one for each side.
        /// </summary>
        [Ignore]
        public MoveType MoveType => Move.MoveType;
        /// <summary>
        /// Scores from this move's side. Each of the five listed types beats two others and loses
        /// to two, and for any pair of different listed types the scores in the two directions add
        /// up to 1. For example, Heavy against Tricky gives 1.0, and Tricky against Heavy gives
        /// 0.0.
        /// </summary>
        public float ExecuteAgainst(MoveInstance otherMove)
        {
            MoveType mine = MoveType;
            MoveType theirs = otherMove.MoveType;

            // Equal types return before the switch, so a tie scores 0.5 even for a type the switch
            // does not list.
            if (mine == theirs) return 0.5f;

            switch (mine)
            {
                case MoveType.Heavy:
                    switch (theirs)
                    {
                        case MoveType.Speedy:
                            return 0.0f;
                        case MoveType.Tricky:
                        case MoveType.Distance:
                            return 1.0f;
                        case MoveType.Blocking:
                            return 0.0f;
                        // An opponent type not listed in the switch scores 0.
                        default:
                            return 0.0f;
                    }
                case MoveType.Speedy:
                    switch (theirs)
                    {
                        case MoveType.Heavy:
                            return 1.0f;
                        case MoveType.Tricky:
                        case MoveType.Distance:
                            return 0.0f;
                        case MoveType.Blocking:
                            return 1.0f;
                        default:
                            return 0.0f;
                    }
                case MoveType.Tricky:
                    switch (theirs)
                    {
                        case MoveType.Heavy:
                            return 0.0f;
                        case MoveType.Speedy:
                        case MoveType.Distance:
                            return 1.0f;
                        case MoveType.Blocking:
                            return 0.0f;
                        default:
                            return 0.0f;
                    }
                case MoveType.Distance:
                    switch (theirs)
                    {
                        case MoveType.Heavy:
                            return 0.0f;
                        case MoveType.Speedy:
                            return 1.0f;
                        case MoveType.Tricky:
                            return 0.0f;
                        case MoveType.Blocking:
                            return 1.0f;
                        default:
                            return 0.0f;
                    }
                case MoveType.Blocking:
                    switch (theirs)
                    {
                        case MoveType.Heavy:
                            return 1.0f;
                        case MoveType.Speedy:
                            return 0.0f;
                        case MoveType.Tricky:
                            return 1.0f;
                        case MoveType.Distance:
                            return 0.0f;
                        default:
                            return 0.0f;
                    }
            }

            // Reached only when this move's type is none of the five cases, which also scores 0.
            return 0.0f;
        }

    }
}
