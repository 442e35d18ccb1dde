using System.Linq;
using HarmonyLib;

namespace AutomaticFuel.Patches.Smelters;

internal static class BlastFurnacePatch
{
    /// <summary>
    /// A blast furnace whose filter was never stored gets its own conversions' inputs as its allowed list.
    /// </summary>
    internal static void ApplyBlastFurnaceMetals(Smelter smelter)
    {
        if (!smelter.name.StartsWith("blastfurnace")) return;
        if (TastyUtils.AllowedOres(smelter.GetComponent<ZNetView>()) != null) return;
        TastyUtils.SetAllowedOres(smelter, string.Join(";", smelter.m_conversion.Select(c => c.m_from.name).Distinct()));
    }
}

// A smelter that is switched on is kept full of fuel by its owner, as an oven is.
[HarmonyPatch(typeof(Smelter), "UpdateSmelter")]
internal static class Smelter_Refuel_Patch
{
    private static void Postfix(Smelter __instance)
    {
        if (!AutomaticFuelPlugin._configEnabled.Value || !Configs.isOn.Value) return;
        ZNetView nv = __instance.m_nview;
        if (__instance.m_fuelItem == null || nv == null || !nv.IsValid() || !nv.IsOwner() || !TastyUtils.IsStationOn(nv)) return;
        if (__instance.GetFuel() < __instance.m_maxFuel)
            __instance.SetFuel(__instance.m_maxFuel);
    }
}

// A smelter also refuses an input that its filter does not allow.
[HarmonyPatch(typeof(Smelter), "IsItemAllowed")]
internal static class Smelter_IsItemAllowed_Patch
{
    private static void Postfix(Smelter __instance, string itemName, ref bool __result)
    {
        ZNetView nv = __instance.m_nview;
        if (__result && nv != null && nv.IsValid())
            __result = TastyUtils.IsItemAllowedByFilter(nv, itemName);
    }
}
