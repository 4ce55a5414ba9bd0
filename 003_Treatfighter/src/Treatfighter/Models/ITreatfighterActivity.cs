/*
 * A named activity that exposes a base ActivityRewardsTable.
 */
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;

namespace Treatfighter.Models
{
    public interface ITreatfighterActivity : IActivity, INamed
    {
        ActivityRewardsTable BaseRewardsTable { get; }
    }
}
