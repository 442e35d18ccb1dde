/*
 * Entry point of the plug-in. Awake runs once, in this order: it stores the logger, binds the
 * settings, installs the library load guard, loads translations and then applies every Harmony
 * patch in this assembly. Each frame, Update first reapplies the localisation fallback and then
 * opens or closes the filter panel of the hovered smelter when the panel shortcut goes down. OnGUI
 * draws that panel.
 */
using System.Reflection;
using AutomaticFuel.Patches;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using LocalizationManager;

namespace AutomaticFuel
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class AutomaticFuelPlugin : BaseUnityPlugin
    {
        internal const string ModName = "AutomaticFuel";
        internal const string ModVersion = "1.0.0";
        internal const string ModGUID = "IxriNor.AutomaticFuel";

        internal static ManualLogSource AutomaticFuelLogger;
        internal static ConfigEntry<bool> _configEnabled;

        private void Awake()
        {
            // The logger is kept in a static field so that Dbgl and other static code can log. It
            // is set first, before any later step could write a line.
            AutomaticFuelLogger = Logger;
            Configs.Bind(Config);
            LibraryLoadGuard.Install();
            Localizer.Load();
            // Patching comes last, so the Configs fields are already assigned before any patched
            // method can read them.
            new Harmony(ModGUID).PatchAll(Assembly.GetExecutingAssembly());
        }

        private void Update()
        {
            LocalizationFallback.Apply();
            if (Configs.filterPanelKey.Value.IsDown())
                FilterPanel.ToggleForHoveredSmelter();
        }

        private void OnGUI() => FilterPanel.Draw();

        /// <summary>Writes a debug line; pref adds the "[AutomaticFuel] " prefix the other log lines carry.</summary>
        internal static void Dbgl(string str, bool pref = false) =>
            AutomaticFuelLogger.LogDebug((pref ? "[AutomaticFuel] " : "") + str);
    }
}
