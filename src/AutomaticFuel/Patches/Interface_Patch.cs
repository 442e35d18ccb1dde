/*
 * Harmony postfixes that append the mod's mode or on/off state to the hover text of fireplaces and
 * smelters, plus a ZNetView Awake hook that registers the toggle RPCs. Each hover patch adds
 * nothing when turnOffHud is on or when the object has no valid network view. The smelter patches
 * also wait for the plugin switch and the isOn switch.
 */
using HarmonyLib;
using System;
using UnityEngine;

namespace AutomaticFuel.Patches;

internal class Interface_Patch
{
    [HarmonyPatch(typeof(Fireplace), "GetHoverText")]
    private class Fireplace_GetHoverText_Patch
    {
        private static void Postfix(Fireplace __instance, ref string __result, ref string ___m_name)
        {
            if (__instance == null) return;
            if (Configs.turnOffHud.Value) return;

            ZNetView nv = __instance.GetComponent<ZNetView>();
            if (nv == null || !nv.IsValid()) return;

            // The torch mode is read from the fireplace's network view and turned into a label
            // together with the instance name.
            string label = Configs.TorchModeLabel(Configs.GetTorchMode(nv), __instance.name);
            __result += "\n" + TastyUtils.Loc("$autofuel_hover_mode").Replace("{mode}", label);
        }
    }

    // Smelters show the station's on/off state in their hover text for both the
    // ore and the fuel switch.
    [HarmonyPatch(typeof(Smelter), "OnHoverAddOre")]
    private static class Smelter_OnHoverAddOre_Patch
    {
        private static void Postfix(Smelter __instance, ref string __result)
        {
            if (Configs.turnOffHud.Value) return;
            // When the game returns no hover text, none is added here either.
            if (__instance == null || string.IsNullOrEmpty(__result)) return;
            if (!AutomaticFuelPlugin._configEnabled.Value || !Configs.isOn.Value) return;

            ZNetView nv = __instance.GetComponent<ZNetView>();
            if (nv == null || !nv.IsValid()) return;

            // The state is read from each station's own network view, so every smelter shows its
            // own switch.
            string state = Configs.StationStateLabel(TastyUtils.IsStationOn(nv));
            __result += "\n" + TastyUtils.Loc("$autofuel_hover_state").Replace("{state}", state);
        }
    }

    [HarmonyPatch(typeof(Smelter), "OnHoverAddFuel")]
    private static class Smelter_OnHoverAddFuel_Patch
    {
        private static void Postfix(Smelter __instance, ref string __result)
        {
            if (Configs.turnOffHud.Value) return;
            if (__instance == null || string.IsNullOrEmpty(__result)) return;
            if (!AutomaticFuelPlugin._configEnabled.Value || !Configs.isOn.Value) return;

            ZNetView nv = __instance.GetComponent<ZNetView>();
            if (nv == null || !nv.IsValid()) return;

            string state = Configs.StationStateLabel(TastyUtils.IsStationOn(nv));
            __result += "\n" + TastyUtils.Loc("$autofuel_hover_state").Replace("{state}", state);
        }
    }

    // Registered on every ZNetView, the one path every station piece shares.
    [HarmonyPatch(typeof(ZNetView), "Awake")]
    private static class ZNetView_Awake_RpcPatch
    {
        private static void Postfix(ZNetView __instance)
        {
            // Postfix, so the view's own Awake has finished before the RPCs are registered on it.
            TastyUtils.RegisterToggleRpcs(__instance);
        }
    }
}
