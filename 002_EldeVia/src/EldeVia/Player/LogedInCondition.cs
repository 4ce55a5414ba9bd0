/*
 * Reports the logged-in state as an already succeeded deferred. It is true when the local player
 * service returns a non-empty account ID and false otherwise.
 */
namespace EldeVia.Player
{
    using CAT;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Condition for checking if the account has logged in.
    /// </summary>
    [CATegory("Condition/Player")]
    [CATDescription("Checks if the player has logged in.")]
    public class LogedInCondition : CATCondition
    {
        /// <inheritdoc/>
        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            Conductor conductor = Conductor.GetConductor();

            // A missing conductor or player service is treated as not logged in, not as a failed
            // check.
            if (conductor == null)
            {
                return Deferred.Succeed(false);
            }

            IPlayerService psvc = conductor.GetLocalServiceByInterface<IPlayerService>();

            if (psvc == null)
            {
                return Deferred.Succeed(false);
            }

            return Deferred.Succeed(!string.IsNullOrEmpty(psvc.GetAccountID()));
        }
    }
}
