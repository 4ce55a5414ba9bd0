namespace Treatfighter.Interfaces
{
    using System;
    using ChimaeraPlatform.Storage;
    using ChimaeraPlatform.Models;
    using ChimaeraPlatform.Interfaces;
    using TreatFighterCalculator.Models;

    internal static class IResolvableExtensions
    {
        /// <summary>
        /// Duration after a goody is applied, as baseDuration × ReductionPercent truncated to int.
        /// E.g. 100 × 0.75 = 75.
        /// </summary>
        internal static int GetEffectiveDuration<T>(this T resolvableActivity, int baseDuration)
            where T : IActivity, IGoodyConsumer, IStorable
        {
            Func<Goody, int> getReducedDuration = (g) => (int)(baseDuration * g.ReductionPercent);
            switch (resolvableActivity.State)
            {
                // apply goodies before the activity runs
                case ActivityState.Pending:
                    // Before it runs the goody is looked up live, so a newly applicable one
                    // still changes the result.
                    OwnedGoody appliedGoody = resolvableActivity.GetApplicableGoody();
                    if (appliedGoody != null)
                        return getReducedDuration(appliedGoody.Goody);

                    break;
                // use the defined (and stored) OwnedGoody if applied
                case ActivityState.Active:
                case ActivityState.Completed:
                    // Once running, only the stored AppliedGoody counts, keeping the duration
                    // the same on every client and stable after the fact.
                    appliedGoody = resolvableActivity.AppliedGoody;
                    if(appliedGoody != null)
                        return getReducedDuration(appliedGoody.Goody);

                    break;
            }
            return baseDuration;
        }

        /// <summary>
        /// How much the goody shortened the activity; 0 when none applies.
        /// </summary>
        public static int GetDeltaDuration<T>(this T consumerActivity)
            where T : IActivity, IGoodyConsumer =>
            consumerActivity.Duration - consumerActivity.EffectiveDuration;
    }
}
