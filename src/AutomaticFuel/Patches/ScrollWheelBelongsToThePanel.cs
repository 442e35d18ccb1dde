using HarmonyLib;
using UnityEngine;

namespace AutomaticFuel.Patches;

// While the cursor is over the panel, the mouse wheel would also reach the
// game's camera zoom, so its value is swallowed there.

[HarmonyPatch(typeof(ZInput), nameof(ZInput.GetMouseScrollWheel))]
internal static class ScrollWheelBelongsToThePanel
{
    private static void Postfix(ref float __result)
    {
        // MouseOverPanel is false whenever the panel is closed or not under the cursor.
        if (FilterPanel.MouseOverPanel)
            __result = 0f;
    }
}
