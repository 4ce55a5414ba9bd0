/*
 * Adapts the shared color action to UI Text, storing each target's Text component and starting
 * color in two index-aligned lists and writing colors back by index.
 */
using System;
using UnityEngine.UI;
using UnityEngine;

namespace EldeVia.CAT {
    /// <summary>
    /// Set the color of Text objects.
    /// </summary>
	[CATegory("Action/UI")]
    public class SetTextColorAction : SetColorAction<Text> {
        protected override void SetColorToOriginalComponent(int index, UnityEngine.Color color) {
            originalComponents[index].color = color;
        }

        protected override void ExtractColorFromTargetComponent(UnityEngine.GameObject obj) {
            var text = obj.GetComponent<UnityEngine.UI.Text>();
            // Objects without a Text component are skipped, keeping both lists the same length.
            if (text != null) {
                var c = text.color;
                originalComponents.Add(text);
                originalColors.Add(c);
            }
        }
    }
}
