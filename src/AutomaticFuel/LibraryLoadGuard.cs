using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using LocalizationManager;
using UnityEngine;

namespace AutomaticFuel
{
    /// <summary>
    /// Stops a failing load in the localisation library's loader from propagating: a finalizer swallows the
    /// exception and the mod's embedded English is registered instead.
    /// </summary>
    internal static class LibraryLoadGuard
    {
        // The library's language-load entry point.
        private const string TargetType = "LocalizationManager.Localizer";
        private const string TargetMethod = "LoadLocalization";
        private static bool _reported;

        /// <summary>Attaches the guarding finalizer to the library's loader.</summary>
        internal static void Install()
        {
            try
            {
                // The false means a missing type returns null instead of throwing. This mod's own
                // assembly is searched first.
                Type type = Assembly.GetExecutingAssembly().GetType(TargetType, false);
                if (type == null)
                {
                    // A differently-built copy may place the class elsewhere: find it by name.
                    type = AccessTools.TypeByName(TargetType);
                    if (type != null)
                        AutomaticFuelPlugin.AutomaticFuelLogger.LogWarning("[AutomaticFuel] the localisation library is not in this mod's own assembly; guarding the copy in " +
                            type.Assembly.GetName().Name + " instead. If a second copy is loaded as well, the guard is on the wrong one.");
                }
                else
                {
                    AutomaticFuelPlugin.AutomaticFuelLogger.LogInfo("[AutomaticFuel] guarding the localisation library's copy inside this mod.");
                }

                MethodInfo original = type == null ? null
                    : AccessTools.Method(type, TargetMethod, new Type[] { typeof(Localization), typeof(string) });
                if (original == null)
                {
                    // Nothing to guard.
                    AutomaticFuelPlugin.AutomaticFuelLogger.LogInfo("[AutomaticFuel] the localisation library's loader was not found to guard; if it fails, its error will still appear in the log.");
                    return;
                }

                // A separate Harmony id keeps these patches apart from the mod's other patches.
                Harmony harmony = new Harmony("IxriNor.AutomaticFuel.localisation-guard");
                harmony.Patch(original, finalizer: new HarmonyMethod(AccessTools.Method(typeof(LibraryLoadGuard), nameof(SwallowAndTakeOver))));

                // Counts every finalizer on the method, including any added by other mods.
                int finalizers = Harmony.GetPatchInfo(original)?.Finalizers?.Count ?? 0;
                AutomaticFuelPlugin.AutomaticFuelLogger.LogInfo("[AutomaticFuel] guarding " + (original.DeclaringType?.Name ?? "") + "." + original.Name +
                    " (" + finalizers + " finalizer(s) attached).");
            }
            catch (Exception e)
            {
                // If even this cannot be made to work, the game simply behaves as it did before this existed.
                AutomaticFuelPlugin.AutomaticFuelLogger.LogWarning("[AutomaticFuel] could not guard the localisation library's load: " + e.Message);
            }
        }

        /// <summary>
        /// Harmony runs this after every call, successful ones included, where __exception is null.
        /// The parameter name is what lets Harmony pass the exception in. Returning null suppresses
        /// it.
        /// </summary>
        private static Exception SwallowAndTakeOver(Exception __exception)
        {
            if (__exception == null) return null;
            // Called on every failure. Apply waits if the game's localisation does not exist yet
            // and does nothing once it has finished.
            LocalizationFallback.Needed();
            // Only the first failure is logged.
            if (!_reported)
            {
                _reported = true;
                AutomaticFuelPlugin.AutomaticFuelLogger.LogInfo("[AutomaticFuel] the localisation library could not load here (" +
                    __exception.GetType().Name + "); supplying the embedded English instead.");
            }
            return null;   // the exception is swallowed
        }
    }
}
