/*
 * Looks up mod interface text by key in a table that maps each key to per-language text. The table
 * is read lazily from a JSON resource embedded in the assembly this code is built into. Lookup
 * tries the game's current language, then English, then the key itself, and logs each gap once.
 * Init must run before the first Get, which throws otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Logging;
using System.Text.Json;
using System.Text.RegularExpressions;
using SandSailorStudio.Localization;

namespace AskaShared.Game;

/// <summary>
/// Translated strings for a mod's own UI, from the <c>Strings.json</c>
/// embedded in the assembly.
///
/// A key with no English text shows the key itself; a key with English
/// text but none in the current language falls back to English. The table
/// is read once, on first use; if it cannot be read, every string shows
/// its key.
/// </summary>
public static class ModStrings
{
    /// <summary>
    /// Inner keys of the table are matched case-sensitively against this name or a Language enum
    /// name.
    /// </summary>
    private const string FallbackLanguage = "english";

    /// <summary>
    /// Stays null after a failed read, and _loadFailed then stops further attempts.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>>? _table;
    private static bool _loadFailed;
    private static readonly Regex Placeholder = new(@"\{\d+\}");
    /// <summary>
    /// Ids are either the key alone or key/language, so each gap warns once per language.
    /// </summary>
    private static readonly HashSet<string> _warned = new();
    private static ManualLogSource? _log;
    private static string? _prefix;

    /// <summary>
    /// Sets the log source and line prefix used when a string or placeholder
    /// is missing. Call once from the mod's Load().
    /// </summary>
    public static void Init(ManualLogSource log, string logPrefix)
    {
        _log = log ?? throw new ArgumentNullException(nameof(log));
        _prefix = logPrefix ?? throw new ArgumentNullException(nameof(logPrefix));
    }

    /// <summary>
    /// The string for <paramref name="key"/> in the current language.
    /// </summary>
    public static string Get(string key) => Lookup(key);

    /// <summary>
    /// The string for <paramref name="key"/> in the current language,
    /// formatted with <paramref name="args"/>. A string whose placeholders
    /// cannot be formatted is returned unformatted with a warning.
    /// </summary>
    public static string Get(string key, params object?[]? args)
    {
        string s = Lookup(key);
        // Without args the text is returned as is, so literal braces need no escaping.
        if (args == null || args.Length == 0) return s;

        try
        {
            // Example: "Found {0} items" with 3 gives "Found 3 items", while "{1}" with one
            // argument throws and the raw text is returned.
            return string.Format(s, args);
        }
        catch (FormatException ex)
        {
            _log!.LogWarning($"{_prefix} '{key}' has a bad placeholder: {ex.Message}");
            return s;
        }
    }

    private static string Lookup(string key)
    {
        if (_log == null)
            throw new InvalidOperationException("ModStrings.Get was called before ModStrings.Init.");
        Dictionary<string, Dictionary<string, string>>? table = Table();
        if (table == null) return key;

        // A missing key, a missing english entry or empty english text all show the key.
        if (!table.TryGetValue(key, out Dictionary<string, string>? langs)
            || !langs.TryGetValue(FallbackLanguage, out string? english)
            || string.IsNullOrEmpty(english))
        {
            WarnOnce(key, $"'{key}' has no english text; showing the key");
            return key;
        }

        string language = CurrentLanguage();
        // An empty translation counts as missing.
        if (langs.TryGetValue(language, out string? translated) && !string.IsNullOrEmpty(translated))
            return translated;

        WarnOnce(key + "/" + language, $"'{key}' has no {language} text; showing english");
        return english;
    }

    private static string CurrentLanguage()
    {
        LocalizationManager? manager = LocalizationManager.Instance;
        // Without a localization manager the fallback language is used.
        return manager == null ? FallbackLanguage : Name(manager.SystemLanguage);
    }

    private static string Name(Language language) => language == Language.none
        ? FallbackLanguage
        : language.ToString();

    private static void WarnOnce(string id, string message)
    {
        if (_warned.Add(id))
            _log!.LogWarning($"{_prefix} {message}");
    }

    private static Dictionary<string, Dictionary<string, string>>? Table()
    {
        if (_table != null || _loadFailed)
            return _table;

        Assembly self = Assembly.GetExecutingAssembly();
        // An assembly named X looks for the resource X.Strings.json.
        string resource = self.GetName().Name + ".Strings.json";
        try
        {
            using Stream? stream = self.GetManifestResourceStream(resource);
            if (stream == null)
                throw new InvalidOperationException($"the embedded resource '{resource}' is missing");
            using var reader = new StreamReader(stream);
            _table = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(reader.ReadToEnd());
        }
        catch (Exception ex)
        {
            // Marking the failure makes later calls return null at once, so every string shows its
            // key without the resource being read again.
            _loadFailed = true;
            _log!.LogError($"{_prefix} the string table could not be read, every string shows its key: {ex}");
        }
        return _table;
    }
}
