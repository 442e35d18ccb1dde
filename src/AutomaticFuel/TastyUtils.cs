/*
 * Keeps a smelter's on/off flag and ore filter in its ZDO and reads them back, alongside text
 * helpers. Changes travel as RPCs: RegisterToggleRpcs must have run on the station's ZNetView
 * before ToggleStationOnOff or SetAllowedOres invoke them, and only the registered handlers write
 * the ZDO. GetStationStatus gathers on/off, fuel, queue and output into one snapshot, with names
 * already localised.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace AutomaticFuel
{
    /// <summary>Text, and a station's on/off switch and input filter, kept in its ZDO and written by its owner.</summary>
    internal static class TastyUtils
    {
        private const string OnKey = "autofuel_on";
        private const string FilterKey = "autofuel_filter";
        private const string ToggleRpc = "AutoFuel_Toggle";
        private const string FilterRpc = "AutoFuel_SetFilter";

        /// <summary>
        /// Snapshot of one smelter. FuelName and QueueName are localised text and are null when
        /// there is no fuel item or nothing is queued.
        /// </summary>
        internal sealed class StationStatus
        {
            public bool Enabled;
            public float Fuel;
            public int MaxFuel;
            public string FuelName;
            public int QueueSize;
            public int MaxOre;
            public string QueueName;
            public int Ready;
        }

        /// <summary>The game's text for a $key; the key itself while the game has no localisation.</summary>
        internal static string Loc(string key) => Localization.instance == null ? key : Localization.instance.Localize(key);

        /// <summary>
        /// True when Unity runs with no graphics device.
        /// </summary>
        internal static bool IsHeadless() => SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null;

        /// <summary>On where never switched.</summary>
        internal static bool IsStationOn(ZNetView nv) => nv.GetZDO().GetBool(OnKey, true);

        internal static void RegisterToggleRpcs(ZNetView nv)
        {
            // The handler reads the current value when it runs and flips it. A never-switched
            // station (default true) therefore turns off on the first toggle, and two toggles end
            // where they started.
            nv.Register(ToggleRpc, _ => nv.GetZDO().Set(OnKey, !IsStationOn(nv)));
            // The string is stored exactly as sent, so sending "" clears the filter and the
            // station accepts every ore again.
            nv.Register<string>(FilterRpc, (_, csv) => nv.GetZDO().Set(FilterKey, csv));
        }

        internal static void ToggleStationOnOff(Smelter smelter) => smelter.GetComponent<ZNetView>().InvokeRPC(ToggleRpc);

        internal static void SetAllowedOres(Smelter smelter, string csv) => smelter.GetComponent<ZNetView>().InvokeRPC(FilterRpc, csv);

        /// <summary>The stored filter; null where none was ever stored.</summary>
        internal static string AllowedOres(ZNetView nv) => nv.GetZDO().GetString(FilterKey, null);

        /// <summary>No filter, or "", accepts everything; otherwise only the ';'-separated prefabs it lists.</summary>
        internal static bool IsItemAllowedByFilter(ZNetView nv, string prefab)
        {
            string csv = AllowedOres(nv);
            // Entries match exactly and case-sensitively. With "CopperOre;TinOre", "CopperOre"
            // passes and "IronScrap" does not.
            return string.IsNullOrEmpty(csv) || csv.Split(';').Contains(prefab);
        }

        internal static string StationName(Smelter smelter, string fallback) =>
            string.IsNullOrEmpty(smelter.m_name) ? fallback : Loc(smelter.m_name);

        internal static StationStatus GetStationStatus(Smelter smelter)
        {
            // A null smelter, a missing ZNetView or an invalid one all give null, so callers must
            // check the result.
            ZNetView nv = smelter == null ? null : smelter.GetComponent<ZNetView>();
            if (nv == null || !nv.IsValid()) return null;
            // An empty string means the queue is empty and gives a null QueueName. Otherwise the
            // first conversion whose input object is named after the queued prefab supplies the
            // item name; an unknown prefab is shown as its own name.
            string ore = smelter.GetQueuedOre();
            return new StationStatus
            {
                Enabled = IsStationOn(nv),
                Fuel = smelter.GetFuel(),
                MaxFuel = smelter.m_maxFuel,
                FuelName = smelter.m_fuelItem == null ? null : Loc(smelter.m_fuelItem.m_itemData.m_shared.m_name),
                QueueSize = smelter.GetQueueSize(),
                MaxOre = smelter.m_maxOre,
                QueueName = ore == "" ? null : Loc(smelter.m_conversion.FirstOrDefault(c => c.m_from.name == ore)?.m_from.m_itemData.m_shared.m_name ?? ore),
                Ready = smelter.GetOutputAmount(),
            };
        }
    }
}
