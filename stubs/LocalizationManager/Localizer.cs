// Stand-in for the localisation library that the plug-in ships merged into its own assembly (so it is
// compiled into the plug-in here too): it registers the plug-in's embedded translation with the game
// whenever the game sets up a language.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using YamlDotNet.Serialization;

namespace LocalizationManager
{
    public static class Localizer
    {
        /// <summary>Loads the translation each time the game sets up a language, and at once where it has one.</summary>
        public static void Load()
        {
            new Harmony("LocalizationManager.Localizer").Patch(AccessTools.Method(typeof(Localization), nameof(Localization.SetupLanguage)),
                postfix: new HarmonyMethod(typeof(Localizer), nameof(LoadLocalization)));
            if (Localization.instance != null)
                LoadLocalization(Localization.instance, Localization.instance.GetSelectedLanguage());
        }

        /// <summary>Registers each line of the embedded {language}.json (English.json where there is none); throws where it can't.</summary>
        private static void LoadLocalization(Localization __instance, string language)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string[] names = assembly.GetManifestResourceNames();
            string name = names.FirstOrDefault(n => n.EndsWith("." + language + ".json")) ?? names.FirstOrDefault(n => n.EndsWith(".English.json"))
                ?? throw new InvalidOperationException("no embedded translation for " + language);
            using StreamReader reader = new(assembly.GetManifestResourceStream(name));
            foreach (KeyValuePair<string, string> word in new DeserializerBuilder().Build().Deserialize<Dictionary<string, string>>(reader))
                __instance.AddWord(word.Key, word.Value);
        }
    }
}
