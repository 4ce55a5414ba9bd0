/*
 * Reports as an already succeeded deferred whether a character is selected. It is true only when
 * the local player service returns a non-empty character ID.
 */
namespace EldeVia.Player
{
    using CAT;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Condition for checking if the user has selected a character.
    /// </summary>
    [CATegory("Condition/Player")]
    [CATDescription("Checks if the player has selected a character.")]
    public class SelectedCharacterCondition : CATCondition
    {
        /// <inheritdoc/>
        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            Conductor conductor = Conductor.GetConductor();

            // With no conductor or player service the check gives false rather than a failed
            // deferred.
            if (conductor == null)
            {
                return Deferred.Succeed(false);
            }

            IPlayerService psvc = conductor.GetLocalServiceByInterface<IPlayerService>();

            if (psvc == null)
            {
                return Deferred.Succeed(false);
            }

            return Deferred.Succeed(!string.IsNullOrEmpty(psvc.GetCharacterID()));
        }
    }
}
