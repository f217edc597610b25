using System.Collections.Generic;
using UnityEngine;
using datas;

/// <summary>
/// Localization manager: holds the languages read by LocParser and gives the text of a key
/// in the selected language, falling back to English and then to the key itself.
/// </summary>
public static class LM
{
    public static Language currentLanguage;

    private static Language fallbackLanguage;
    private static HashSet<string> reportedKeys = new HashSet<string>();

    public static void Initialize(List<Language> languages)
    {
        Languages.list = languages;
        reportedKeys.Clear();

        // English is the start language and the fallback for every later lookup and selection.
        fallbackLanguage = Languages.GetLanguage(LanguageID.EN);
        currentLanguage = fallbackLanguage;
    }

    public static void SelectLanguage(string languageID)
    {
        // Before Initialize the list is null; an unknown id falls back to English with a warning.
        Language language = Languages.list == null ? null : Languages.GetLanguage(languageID);
        if (language == null)
        {
            Debug.LogWarning("LM: no texts for language " + languageID + ", using " + LanguageID.EN);
            language = fallbackLanguage;
        }
        currentLanguage = language;
    }

    public static string Get(string key)
    {
        string text;
        if (currentLanguage != null && currentLanguage.keys.TryGetValue(key, out text))
        {
            return text;
        }
        if (fallbackLanguage != null && fallbackLanguage.keys.TryGetValue(key, out text))
        {
            return text;
        }

        // Logs each missing key once until Initialize clears the set; the key itself is then shown
        // as the text.
        if (reportedKeys.Add(key))
        {
            Debug.LogWarning("LM: missing localization key " + key);
        }
        return key;
    }
}
