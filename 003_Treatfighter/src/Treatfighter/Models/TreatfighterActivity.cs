/*
 * Abstract base for game activities, adding a reward table that [Ignore] keeps out of table
 * columns and an overridable roll count.
 */
using ChimaeraPlatform.Activities;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using SQLite;
using TreatFighterCalculator.Models;

namespace Treatfighter.Models
{
    public abstract class  TreatfighterActivity : Activity, ITreatfighterActivity
    {
        [Ignore]
        public abstract ActivityRewardsTable BaseRewardsTable { get; set; }
        
        public virtual int BaseRollCount { get; set; }
    }
}
