using System;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace ProperSaveMultiSave
{
    // Small changes to the game's own UI objects.
    internal static class UiHelpers
    {
        // Strips a copied button of what would change its label or show a tooltip, and gives it our
        // own label.
        public static void MakePlain(GameObject button, string label)
        {
            LanguageTextMeshController token = button.GetComponent<LanguageTextMeshController>();
            if (token)
            {
                // DestroyImmediate and not Destroy, which would leave the component in place until
                // the end of the frame.
                UnityEngine.Object.DestroyImmediate(token);  // Would overwrite the label on any change.
            }
            TooltipProvider tooltip = button.GetComponent<TooltipProvider>();
            if (tooltip)
            {
                // Would show the Load button's tooltip on our copy.
                UnityEngine.Object.DestroyImmediate(tooltip);
            }
            HGButton hgButton = button.GetComponent<HGButton>();
            if (hgButton)
            {
                // No hover text from the Load button is shown.
                hgButton.hoverToken = null;
            }
            // The first text found, inactive ones included.
            TMPro.TextMeshProUGUI text = button.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
            if (text)
            {
                text.text = label;
            }
        }
    }
}
