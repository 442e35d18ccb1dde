/*
 * Holds the plug-in's settings as static entries. Bind fills them, and it must run in the
 * plug-in's Awake before anything reads them, because until then they are null. Configs also reads
 * a fireplace's mode number from its ZDO and turns on/off states and mode numbers into localised
 * labels through TastyUtils.Loc.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace AutomaticFuel
{
    /// <summary>The plug-in's settings and the labels they show.</summary>
    internal static class Configs
    {
        internal static ConfigEntry<bool> isOn;
        internal static ConfigEntry<bool> turnOffHud;
        internal static ConfigEntry<bool> fe_piece_oven;
        internal static ConfigEntry<bool> fe_oven;
        internal static ConfigEntry<bool> autoPopCookedFood;
        internal static ConfigEntry<KeyboardShortcut> filterPanelKey;

        // The fireplace's mode in its ZDO.
        private const string TorchModeKey = "autofuel_torch_mode";

        /// <summary>
        /// Binds every setting. A configuration manager lists the higher Order first, so each entry gets a
        /// lower Order than the one bound before it.
        /// </summary>
        internal static void Bind(ConfigFile config)
        {
            // Add decrements order before each use, so the first entry gets -1, the second -2, and
            // filterPanelKey, bound seventh, gets -7 and is listed last.
            int order = 0;
            ConfigEntry<T> Add<T>(string section, string key, T value, string description) =>
                config.Bind(section, key, value, new ConfigDescription(description, null, new ConfigurationManagerAttributes { Order = --order }));

            // This entry lives on the plug-in class rather than here, but it is bound in the same
            // sequence and gets Order -1.
            AutomaticFuelPlugin._configEnabled = Add("1 - General", "Enabled", true, "Turns the whole plug-in on or off.");
            isOn = Add("1 - General", "Automatic fuel", true, "Keeps the smelters that are switched on, and ovens, full of fuel.");
            turnOffHud = Add("1 - General", "Hide hover lines", false, "Hides the lines the plug-in adds to hover texts.");
            fe_piece_oven = Add("2 - Oven", "Fuel ovens", true, "Ovens start full and never run out of fuel.");
            fe_oven = Add("2 - Oven", "Oven smoke", true, "Lets an oven's chimney smoke.");
            autoPopCookedFood = Add("2 - Oven", "Pop cooked food", true, "Cooked food leaves the station by itself.");
            filterPanelKey = Add("3 - Filter panel", "Key", new KeyboardShortcut(KeyCode.F7), "Opens the input filter of the smelter you look at.");
        }

        /// <summary>
        /// true gives "$autofuel_state_on". Like every label here, it falls back to the raw key
        /// while the game has no localisation.
        /// </summary>
        internal static string StationStateLabel(bool on) => TastyUtils.Loc(on ? "$autofuel_state_on" : "$autofuel_state_off");

        internal static int GetTorchMode(ZNetView nv) => nv.GetZDO().GetInt(TorchModeKey);

        /// <summary>
        /// The key is built from the number alone: mode 2 looks up "$autofuel_mode_2".
        /// </summary>
        internal static string TorchModeLabel(int mode, string name) => TastyUtils.Loc("$autofuel_mode_" + mode);
    }
}
