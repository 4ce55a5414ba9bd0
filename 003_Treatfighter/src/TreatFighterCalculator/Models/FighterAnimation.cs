/*
 * Links a fighter to an animation, together with a RewardSource and its Id. Animation and Fighter
 * are not serialized, and each read queries storage again by the stored Id. JsonRequired makes
 * deserialization fail if either Id is missing from the JSON.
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
    [Table("FighterAnimations")]
    public class FighterAnimation : AutoIncrementedTable     
    {
        [ForeignKey(typeof(Animation)), JsonRequired] public int AnimationId { get; set; }
        [ForeignKey(typeof(Fighter)), JsonRequired] public int FighterId { get; set; }

        public RewardSource RewardSource { get; set; }
        public int RewardSourceId { get; set; }

        [JsonIgnore]
        public Animation Animation => StorageService.Single<Animation>(AnimationId);

        [JsonIgnore]
        public Fighter Fighter => StorageService.Single<Fighter>(FighterId);
    }
}
