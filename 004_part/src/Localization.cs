using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

public class Localization : MonoBehaviour
{
    public enum FontContext
    {
        UI
    }

    public static Localization Instance;

    // the string table that ships with the game: one "tag<TAB>text" line per tag
    static readonly string tablePath = Path.Combine(System.AppContext.BaseDirectory, "Localization", "strings.tsv");
    static Dictionary<string, string> table;

    // set when the loaded table is in a non-Western script; its UI font then replaces the Western one
    public bool nonWesternTable;
    public Font nonWesternUIFont;

    private void Awake()
    {
        Instance = this;
    }

    public Font CheckNonWesternFont(FontContext context)
    {
        return nonWesternTable ? nonWesternUIFont : null;
    }

    // A tag the table lacks shows as the tag itself
    public static string GetString(string tag)
    {
        if (table == null)
        {
            table = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(tablePath))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0)
                {
                    table[line.Substring(0, tab)] = line.Substring(tab + 1);
                }
            }
        }
        string text;
        if (tag != null && table.TryGetValue(tag, out text))
        {
            return text;
        }
        return tag;
    }

    public static string RemoveDiacritics(string text)
    {
        StringBuilder plain = new StringBuilder();
        foreach (char c in text.Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
            {
                plain.Append(c);
            }
        }
        return plain.ToString().Normalize(NormalizationForm.FormC);
    }
}
