/*
 * Supplies the Light-specific hooks for SetColorAction. One reads a target's Light color into the
 * shared original lists, and the other writes a color back by index.
 */
using UnityEngine;

namespace EldeVia.CAT
{
    /// <summary>Sets the color on the specified Light.</summary>
    [CATegory("Action/Lighting")]
    public class SetLightColorAction : SetColorAction<Light>
    {

        protected override void SetColorToOriginalComponent(int index, Color color)
        {
            originalComponents[index].color = color;
        }

        protected override void ExtractColorFromTargetComponent(GameObject obj)
        {
            // Objects without a Light are skipped and add nothing, so each index matches between
            // originalComponents and originalColors.
            var renderer = obj.GetComponent<Light>();
            if (renderer != null)
            {
                var color = renderer.color;
                originalComponents.Add(renderer);
                originalColors.Add(color);
            }
        }
    }
}
