/*
 * Harmony patches on CookingStation that keep stations topped up with fuel, redraw their slots and
 * fire, and take out finished food. Every patch returns early for pieces whose name contains
 * piece_FrostFoundry. The fuel patches work as a chain: Awake writes the maximum into the stored
 * fuel, the Update postfix calls SetFuel on the owning client whenever fuel is below maximum, and
 * the SetFuel prefix replaces any requested amount with m_maxFuel. The fuel work needs
 * fe_piece_oven, while food popping has its own switch, autoPopCookedFood.
 */
using HarmonyLib;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace AutomaticFuel.Patches;

internal class CookingStationPatch
{
	private static readonly ConcurrentDictionary<float, Stopwatch> Stopwatches = new ConcurrentDictionary<float, Stopwatch>();

	[HarmonyPatch(typeof(CookingStation), "UpdateVisual")]
	private class CookingStation_UpdateVisual_Patch
	{
		/// <summary>
		/// Runs after the game's visual update and redraws every slot with the fireLit value passed
		/// in. When fe_piece_oven is on, it then shows the fire object according to fireLit and the
		/// fuel object according to whether any fuel is stored.
		/// </summary>
		private static void Postfix(CookingStation __instance, ref bool fireLit)
		{
			if (__instance.name.Contains("piece_FrostFoundry"))
				return;

			for (int i = 0; i < __instance.m_slots.Length; ++i)
			{
				__instance.GetSlot(i, out string itemName, out float _, out CookingStation.Status status, out bool _);
				__instance.SetSlotVisual(i, itemName, fireLit, status);
			}

			if (!Configs.fe_piece_oven.Value) return;
			var hasFuel = __instance.GetFuel() > 0;
			if (__instance.m_haveFireObject)
				__instance.m_haveFireObject.SetActive(fireLit);
			if (__instance.m_haveFuelObject)
				__instance.m_haveFuelObject.SetActive(hasFuel);
			// Only the oven piece's clone has its child SmokeSpawner switched, on or off to match
			// fe_oven.
			if (__instance.name.Contains("piece_oven(Clone)"))
			{
				if(!Configs.fe_oven.Value){
					Utils.FindChild(__instance.transform, "SmokeSpawner").gameObject.GetComponent<SmokeSpawner>().enabled = false; 
				}else{
					Utils.FindChild(__instance.transform, "SmokeSpawner").gameObject.GetComponent<SmokeSpawner>().enabled = true; 
				}
			}
		}
	}
    [HarmonyPatch]
    internal class CookingStation_SetFuel_Patch
    {
        [HarmonyPatch(typeof(CookingStation))]
        [HarmonyPatch("SetFuel")]
        [HarmonyPrefix]
		private static void CookingStation_SetFuel(CookingStation __instance,  ref float fuel)
		{
			if (__instance.name.Contains("piece_FrostFoundry")) return;
			if (!Configs.fe_piece_oven.Value) return;

			if (Configs.fe_piece_oven.Value)
			{
				fuel = __instance.m_maxFuel;
			}
		}		
    }

    [HarmonyPatch]
    internal class CookingStation_Awake_Patch
    {
        [HarmonyPatch(typeof(CookingStation))]
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        private static void CookingStation_Awake(CookingStation __instance, ref ZNetView ___m_nview)
        {
			// Stations that wake while there is no local player, or while the player is
			// teleporting, keep their stored fuel as it is.
			if (!___m_nview.isActiveAndEnabled || Player.m_localPlayer == null || Player.m_localPlayer.IsTeleporting())
			{
				return;
			}
			if (__instance.name.Contains("piece_FrostFoundry")) return;
			if (!Configs.fe_piece_oven.Value) return;
			ZDO zdo = ___m_nview.GetZDO();
			if (zdo == null)
			{
				return;
			}
			if (Configs.fe_piece_oven.Value)
			{
				zdo.Set("fuel", (float)__instance.m_maxFuel);
			}
        }		
    }

	[HarmonyPatch(typeof(CookingStation), "Update")]
	internal static class CookingStation_Refuel_Patch
	{
		private static void Postfix(CookingStation __instance)
		{
			if (__instance == null) return;
			if (__instance.name.Contains("piece_FrostFoundry")) return;
			if (!Configs.fe_piece_oven.Value) return;
			if (!AutomaticFuelPlugin._configEnabled.Value || !Configs.isOn.Value) return;

			var nview = __instance.m_nview;
			// Only the owner writes fuel, so clients that merely see the station do not each set
			// it.
			if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;

			if (__instance.GetFuel() < __instance.m_maxFuel)
				__instance.SetFuel(__instance.m_maxFuel);
		}
	}

	[HarmonyPatch(typeof(CookingStation), "UpdateCooking")]
	internal class CookingStation_AutoPopDoneFood_Patch
	{
		private static void Postfix(CookingStation __instance)
		{
			if (__instance.name.Contains("piece_FrostFoundry")) return;
			if (!Configs.autoPopCookedFood.Value) return;
			if (Player.m_localPlayer == null) return;
			if (__instance == null || __instance.m_nview == null || !__instance.m_nview.IsOwner() || !__instance.m_nview.IsValid()) return;
			if (!Configs.isOn.Value) return;

			try
			{
				for (int i = 0; i < __instance.m_slots.Length; ++i)
				{
					// Each pass removes one finished item through the game's RPC handler. The loop
					// runs at most once per slot and stops as soon as no slot holds a Done item.
					if (!HasDoneItem(__instance)) break;
					__instance.RPC_RemoveDoneItem(0L, __instance.transform.position, 1);
				}
			}
			catch (System.Exception) { }
		}

		private static bool HasDoneItem(CookingStation station)
		{
			for (int i = 0; i < station.m_slots.Length; ++i)
			{
				station.GetSlot(i, out string itemName, out float _, out CookingStation.Status status, out bool _);
				if (itemName != "" && status == CookingStation.Status.Done)
					return true;
			}
			return false;
		}
	}
}
