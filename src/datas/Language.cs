/*
 * Language pairs an id with a key-to-text dictionary, LanguageID lists the id strings, and
 * Languages finds a Language in a static list by id. Get throws KeyNotFoundException for an
 * unknown key, while GetLanguage returns null when no id matches. Languages.list must be assigned
 * before GetLanguage runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace datas
{
    [Serializable]
    public class Language
    {
        public string id;
        public Dictionary<string, string> keys;
        public string Get(string key)
        {
            return keys[key];
        }
    }

    public class LanguageID
    {
        public static string EN =
            "en";

        public static string TR =
            "tr";

        public static string DE =
            "de";

        public static string FR =
            "fr";

        public static string ES =
            "es";

        public static string IT =
            "it";

        public static string PT =
            "pt";

        public static string RU =
            "ru";

        public static string ZH =
            "zh";

        public static string JP =
            "jp";

        public static string KR =
            "kr";
    }

    public class Languages : MonoBehaviour
    {
        public static List<Language> list;

        public static Language GetLanguage(string id)
        {
            for (int i = 0; i < list.Count; i++)
            {
                // Exact, case-sensitive string comparison; the first match wins.
                if (list[i].id == id)
                    return list[i];
            }

            return null;
        }
    }
}
