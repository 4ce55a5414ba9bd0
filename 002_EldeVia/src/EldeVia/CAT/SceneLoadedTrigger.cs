/*
 * Polls each frame while listening whether a scene with the name from sceneName is among the
 * scenes SceneManager holds, and fires with an empty target list.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using EldeVia.CAT.Values;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Scenes")]
	[CATDescription("Fires if the named scene is loaded.",
	                "sceneName: the name of the scene to check.")]
    public class SceneLoadedTrigger : CATrigger
    {
        [Tooltip("The name of the scene to check.")]
        public StringValue sceneName;
        CATContext cachedContext;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }
            cachedContext = context;
            return base.StartListening(context, callback);
        }

        /// <summary>
        /// Returns on the first name match, after possibly firing true; the false branch runs only
        /// when no scene matched. With negate set, both conditions hold every frame, so the trigger
        /// fires each frame: true while the scene is present, false while it is absent.
        /// </summary>
        void Update()
        {
            if (IsListening)
            {
                // The name is resolved every frame, so a referenced value can change which scene
                // is checked.
                var loadScene = sceneName.GetValue(cachedContext);
                for (var i = 0; i < SceneManager.sceneCount; i++)
                {
                    if (SceneManager.GetSceneAt(i).name == loadScene)
                    {
                        if (!triggered || (triggered && negate))
                        {
                            Fire(true, new List<GameObject>());
                        }
                        return;
                    }
                }
                if (triggered || (!triggered && negate))
                {
                    Fire(false, new List<GameObject>());
                }
            }
        }

        public override void StopListening()
        {
            base.StopListening();
            cachedContext = null;
        }
        public override List<ValidationResult> Validate()
        {
            var result = base.Validate();
            result.AddRange(ValidateField("sceneName"));

            // Only a literal name is tested for emptiness; a reference is left to the field check
            // above.
            if (!sceneName.IsReference && string.IsNullOrEmpty(sceneName.value))
            {
                result.Add(ValidationResult.Error(this, "sceneName", "Scene Name must not be empty."));
            }

            return result;
        }
    }
}
