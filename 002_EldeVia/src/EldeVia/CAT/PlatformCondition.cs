/*
 * Resolves true only when Unity's Application.platform equals the platform chosen in the
 * inspector, and false otherwise. It never fails the check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CAT = EldeVia.CAT;
using CATValues = EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Checks the platform against the current running platform.
    /// </summary>
    [CATegory("Condition/Utility")]
    [CATDescription("Checks the platform against the current running platform.",
        "platform: Build platform to check for."
    )]
    public class PlatformCondition : CATCondition
    {
        public PlatformCondition()
        {
        }

        public RuntimePlatform platform;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // The match is on the exact enum value, so WindowsEditor and WindowsPlayer count as
            // different platforms.
            if (Application.platform.Equals(this.platform))
            {
                return Deferred.Succeed(true);
            }

            return Deferred.Succeed(false);
        }
    }
}
