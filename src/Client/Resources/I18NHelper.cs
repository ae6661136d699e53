/*
 * Loads every embedded locale resource into a per-language dictionary once, in the static
 * constructor, and resolves keys against the selected language. CurrentLanguage starts as "en" and
 * only changes to a language that has a loaded bundle.
 */
using System.Resources;
using Shared.Utility.Json;

namespace Shared.Client.Resources;

public static class I18NHelper {
    public static string CurrentLanguage { get; private set; } = "en";
    private static readonly Dictionary<string, Dictionary<string, string>> _bundle;

    static I18NHelper() {
        _bundle = [];

        foreach (var resource in System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames().Where(r => r.Contains("locale-"))) {
            // For example "App.locale-de.json" splits to "de.json" and then "de"; the first
            // resource found for a language wins.
            var language = resource.Split("-")[1].Split(".")[0];
            if (!_bundle.ContainsKey(language)) {
                using (var stream = System.Reflection.Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream(resource)) {
                    using var reader = new StreamReader(stream!);
                    var text = reader.ReadToEnd();
                    var values = Serializer.ToObject<Dictionary<string, string>>(text);
                    _bundle.Add(language, values);
                }
            }
        }

        if (_bundle.Keys.Count == 0) {
            Debug.Log.Fatal("Unable to load locale bundle files!");
        }
    }

    public static void SetLanguageFromLocale(string locale) {
        // assign default language if no match
        var divider = locale.IndexOf('-');
        // "de-AT" gives "de", "fr" stays "fr", and "-x" keeps the whole string because the divider
        // must be after position 0.
        var language = divider > 0 ? locale[..divider] : locale;
        if (!_bundle.ContainsKey(language)) {
            language = "en";
        }

        CurrentLanguage = language;
    }

    public static string Localize(string key) {
        // Assumes a bundle exists for CurrentLanguage; the outer indexer throws
        // KeyNotFoundException otherwise. A missing key returns an empty string.
        if (_bundle[CurrentLanguage].ContainsKey(key)) {
            return _bundle[CurrentLanguage][key];
        }
        return "";
    }
}
