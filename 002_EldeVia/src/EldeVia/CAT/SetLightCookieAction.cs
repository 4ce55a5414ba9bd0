/*
 * Assigns a cookie texture to the Light on each targeted object and can restore the previous
 * cookies when the action stops. Run stores each affected Light with its prior cookie in parallel
 * lists. When revertOnStop is set, Stop writes those cookies back by index. With revertOnStop off,
 * the action stops itself at the end of Run and keeps the new cookies.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>Sets the Light Cookie on the specified Light.</summary>
    [CATegory("Action/Lighting"), CATDescription("Sets a Light Cookie onto the target(s).",
        "target: The Light object you want to set the Light Cookie of.",
        "cookie: The Light Cookie to set.",
        "revertOnStop: Should the previous Light Cookie be reset when the Action stops?"),
    ]
    public class SetLightCookieAction : CATAction
    {
        [Tooltip("The Light object you want to set the Light Cookie of.")]
        public CATarget target;
        [Tooltip("The Light Cookie to set.")]
        public TextureValue cookie;
        [Tooltip("Should the previous Light Cookie be reset when the Action stops?")]
        public bool revertOnStop;

        /// <summary>
        /// Index-aligned with originalLights. An entry is null when that light had no cookie.
        /// </summary>
        List<Texture> originalCookies;
        List<Light> originalLights;

        public override bool IsContinuous { get { return this.revertOnStop; } }
        public override bool IsInstant { get { return !this.revertOnStop; } }

        public override Deferred Run(CATContext context)
        {
            // Running again while active skips the capture, so the first saved cookies are the
            // ones restored.
            if (IsRunning) return base.Run(context);
            var def = base.Run(context);

            originalLights = new List<Light>();
            originalCookies = new List<Texture>();
            target.WithTargets(context, (GameObject obj) => {
                var light = obj.GetComponent<Light>();
                // Targets without a Light component are left out of both lists.
                if (light != null)
                {
                    originalLights.Add(light);
                    originalCookies.Add(light.cookie);
                    // The cookie value is resolved for each light, after that light's previous
                    // cookie is saved.
                    light.cookie = cookie.GetValue(context);
                }
            });

            // Without revertOnStop this finishes the action at once, and Stop then skips the
            // restore loop.
            if (!revertOnStop) Stop();
            return def;
        }

        public override bool Stop()
        {
            // When the action is not running there is nothing to restore, and false is returned.
            if (!IsRunning) return false;

            if (revertOnStop)
            {
                for (var i = 0; i < originalLights.Count; i++)
                {
                    originalLights[i].cookie = originalCookies[i];
                }
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("cookie"));
            // A target type of None adds a warning rather than an error.
            if (target.type == CATargetType.None)
                results.Add(ValidationResult.Warning(this, "target", "No target is specified so nothing will happen."));
            return results;
        }
    }
}
