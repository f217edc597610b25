using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using datas;

/// <summary>
/// Reads the localization text (References.locText) into one Language per column.
///
/// Format: plain UTF-8 text, one record a line, cells separated by a tab.
/// - Lines that are empty or whose first character is '#' are ignored.
/// - The first other line is the header: "key" and then one LanguageID per column, e.g.
///       key	en	tr	de	fr	es	it	pt	ru	zh	jp	kr
/// - Every following line is a key and its text in the header's languages, in the same order:
///       K_COMING_SOON	Coming soon	Yakında	Demnächst	...
/// - In a text, \n stands for a line break, \t for a tab and \\ for a backslash.
/// - An empty or missing cell leaves the key out of that language (LM.Get then falls back to English).
/// </summary>
public static class LocParser
{
    public static List<Language> Parse(TextAsset textAsset)
    {
        string text = textAsset == null ? null : textAsset.text;

        List<Language> languages = new List<Language>();
        if (string.IsNullOrEmpty(text))
        {
            return languages;
        }

        // Drops a leading byte order mark; splitting on '\n' and trimming '\r' below accepts both
        // line endings.
        string[] lines = text.TrimStart('\uFEFF').Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].TrimEnd('\r');
            // '#' counts only as the first character, so an indented '#' line is read as a record.
            if (line.Trim().Length == 0 || line[0] == '#')
            {
                continue;
            }

            string[] cells = line.Split('\t');

            // header
            if (languages.Count == 0)
            {
                // Cell 0 is skipped whatever it says; each other cell becomes a language, in
                // column order.
                for (int c = 1; c < cells.Length; c++)
                {
                    Language language = new Language();
                    language.id = cells[c].Trim();
                    language.keys = new Dictionary<string, string>();
                    languages.Add(language);
                }
                // Otherwise the list would stay empty and the next line would be taken as the
                // header again.
                if (languages.Count == 0)
                {
                    throw new FormatException("Localization header names no language: " + line);
                }
                continue;
            }

            // Keys are trimmed, texts are not; cells beyond the header's columns are ignored, and
            // a repeated key keeps the later text.
            string key = cells[0].Trim();
            for (int c = 1; c < cells.Length && c <= languages.Count; c++)
            {
                if (cells[c].Length > 0)
                {
                    languages[c - 1].keys[key] = Unescape(cells[c]);
                }
            }
        }

        return languages;
    }

    private static string Unescape(string cell)
    {
        if (cell.IndexOf('\\') < 0)
        {
            return cell;
        }

        StringBuilder builder = new StringBuilder(cell.Length);
        for (int i = 0; i < cell.Length; i++)
        {
            char ch = cell[i];
            // Other escapes and a trailing backslash stay as they are; pairs are consumed left to
            // right, so \\n gives a backslash and 'n'.
            if (ch == '\\' && i + 1 < cell.Length)
            {
                char next = cell[i + 1];
                if (next == 'n') { builder.Append('\n'); i++; continue; }
                if (next == 't') { builder.Append('\t'); i++; continue; }
                if (next == '\\') { builder.Append('\\'); i++; continue; }
            }
            builder.Append(ch);
        }
        return builder.ToString();
    }
}
