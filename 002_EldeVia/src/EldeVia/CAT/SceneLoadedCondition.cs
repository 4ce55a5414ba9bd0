/*
 * Scans the scenes the SceneManager currently holds and succeeds as soon as one has the requested
 * name. No targets are used. Validation raises an error when the name is a literal empty string.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// This condition determines if a scene is loaded.
    /// </summary>
    [CATegory("Condition/Scenes")]
    [CATDescription("Checks if the named scene is currently loaded.",
        new string[]
        {
            "sceneName: the name of the scene to check."
        })]
    public class SceneLoadedCondition : CATCondition
    {
        [Tooltip("the name of the scene to check.")]
        public StringValue sceneName;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // The name is resolved once per check and compared with ==, so the case must match
            // exactly: "Level1" does not match "level1".
            var name = sceneName.GetValue(context);
            // The scan stops at the first match; when no scene matches, the loop ends and the
            // check fails.
            for (int i = 0; i < SceneManager.sceneCount; ++i)
            {
                if (SceneManager.GetSceneAt(i).name == name)
                    return Deferred.Succeed(true);
            }
            return Deferred.Succeed(false);
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();

            results.AddRange(ValidateField("sceneName"));

            // A referenced name is known only at run time, so only a literal name can be checked
            // in the editor.
            if (!sceneName.IsReference && string.IsNullOrEmpty(sceneName.value))
                results.Add(ValidationResult.Error(this, "sceneName", "Scene Name must not be empty."));

            return results;
        }
    }
}
