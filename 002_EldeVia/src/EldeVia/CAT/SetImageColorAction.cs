/*
 * Adapts the shared color action to UI Images: it records each target's Image with its current
 * color and writes colors back by position.
 */
using System;
using UnityEngine.UI;
using UnityEngine;

namespace EldeVia.CAT {
    /// <summary>
    /// Sets the color on a UI Image.
    /// </summary>
    [CATegory("Action/UI")]
    public class SetImageColorAction : SetColorAction<Image> {
        protected override void SetColorToOriginalComponent(int index, UnityEngine.Color color) {
            originalComponents[index].color = color;
        }

        /// <summary>
        /// The component and its color are appended together, so both lists stay aligned by index;
        /// objects without an Image add nothing.
        /// </summary>
        protected override void ExtractColorFromTargetComponent(UnityEngine.GameObject obj) {
            var text = obj.GetComponent<UnityEngine.UI.Image>();
            if (text != null) {
                var c = text.color;
                originalComponents.Add(text);
                originalColors.Add(c);
            }
        }
    }
}
