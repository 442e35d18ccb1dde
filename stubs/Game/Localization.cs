// Stand-in for the game's Localization: the words of the language set up, AddWord and Localize.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    /// <summary>Set once the game has set up its language; null before that.</summary>
    public static Localization instance;
    private readonly Dictionary<string, string> _words = new();
    private string _language;

    /// <summary>The game's start: a new Localization sets up the language, then becomes the instance.</summary>
    public static void Initialize(string language = "English")
    {
        Localization localization = new();
        localization.SetupLanguage(language);
        instance = localization;
    }

    public bool SetupLanguage(string language)
    {
        _language = language;
        _words.Clear();
        return true;
    }
    public string GetSelectedLanguage() => _language;
    public void AddWord(string key, string value) => _words[key] = value;
    /// <summary>Replaces each $word with its text, or [word] where it has none.</summary>
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => _words.TryGetValue(m.Groups[1].Value, out string word) ? word : "[" + m.Groups[1].Value + "]");
}
