/*
 * Registers the mod's embedded English text with the game's Localization when the localisation
 * library's own loader has failed. Needed raises the shared _needed flag and tries Apply at once.
 * Apply can run any number of times: it does nothing until the fallback is needed and the game's
 * Localization.instance exists, then reads the embedded resource, parses it into a flat
 * key-to-text map and passes each pair to Localization.AddWord through reflection. _done ends all
 * later calls, and _attempts caps how many tries can be made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using HarmonyLib;
using LocalizationManager;
using UnityEngine;
using YamlDotNet.Serialization;

namespace AutomaticFuel
{
    /// <summary>
    /// Supplies the mod's own English text if the localisation library fails to load, by registering the
    /// embedded English file with the game's localisation directly.
    /// </summary>
    internal static class LocalizationFallback
    {
        private const int Attempts = 5;
        private static bool _needed;
        private static bool _done;
        private static int _attempts;

        /// <summary>A load has been refused: register the English once the game's text is ready.</summary>
        internal static void Needed() { _needed = true; Apply(); }

        /// <summary>
        /// Registers the English once the game's text is ready. Safe to call at any time.
        /// </summary>
        internal static void Apply()
        {
            // Once the strings are registered, or the attempt has been given up, every later call
            // returns here.
            if (!_needed || _done) return;
            // Returns before counting an attempt, so calls made before the game's text exists use
            // up none of the five tries.
            if (Localization.instance == null) return;
            // Counts only calls that get past the instance check: the first five each make a try,
            // and the sixth marks the fallback as done without trying.
            if (_attempts >= Attempts) { _done = true; return; }
            _attempts++;

            try
            {
                string english = ReadEmbeddedEnglish();
                if (english == null)
                {
                    AutomaticFuelPlugin.AutomaticFuelLogger.LogWarning("[AutomaticFuel] no embedded English to fall back to - the keys will show as keys.");
                    // Leaves _done false, so a later call can look for the resource again until
                    // the attempts run out.
                    return;
                }
                // The text must be a flat mapping of keys to strings; nested values make the
                // deserializer throw, and the catch then stops all retries.
                Dictionary<string, string> map = new DeserializerBuilder().IgnoreFields().Build()
                    .Deserialize<Dictionary<string, string>>(english);
                if (map == null || map.Count == 0)
                {
                    AutomaticFuelPlugin.AutomaticFuelLogger.LogWarning("[AutomaticFuel] the embedded English parsed to nothing - the keys stay as keys.");
                    _done = true;
                    return;
                }

                // Prefers the (string, string) overload; if there is none, it takes whatever
                // method is named AddWord.
                MethodInfo addWord = AccessTools.Method(typeof(Localization), "AddWord", new Type[] { typeof(string), typeof(string) })
                                     ?? AccessTools.Method(typeof(Localization), "AddWord");
                if (addWord == null)
                {
                    AutomaticFuelPlugin.AutomaticFuelLogger.LogWarning("[AutomaticFuel] the game's Localization.AddWord was not found - the keys will stay as keys.");
                    return;
                }
                int registered = 0;
                foreach (KeyValuePair<string, string> line in map)
                {
                    // Every key is distinct, because the parsed map can hold each key only once.
                    addWord.Invoke(Localization.instance, new object[] { line.Key, line.Value });
                    registered++;
                }
                AutomaticFuelPlugin.AutomaticFuelLogger.LogInfo("[AutomaticFuel] registered " + registered + " English strings with the game directly, so the " +
                    "text reads properly without the language files or the library's own loader.");
                _done = true;
            }
            catch (Exception e)
            {
                AutomaticFuelPlugin.AutomaticFuelLogger.LogError("[AutomaticFuel] could not register the fallback English: " + e);
                _done = true;
            }
        }

        private static string ReadEmbeddedEnglish()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // Takes the first resource whose name ends in English.json, ignoring case, so any
            // namespace prefix on the name is accepted.
            string name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("English.json", StringComparison.OrdinalIgnoreCase));
            if (name == null) return null;
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null) return null;
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }
    }
}
