using System;
using System.Collections.Generic;
using System.IO;

// Texts by key from Localization.txt (tab-separated: key, then one column per language; the header row holds the language
// codes). The column is GameData.Language's; a key missing from the table (or a text already localized) comes back as it is.
public static class Localization
{
    private static Dictionary<string, string[]> _table;
    private static string[] _codes;

    public static string Get(string key)
    {
        if (_table == null)
        {
            Load();
        }
        int column = Math.Max(1, Array.IndexOf(_codes, GameData.Language));
        string[] row;
        return _table.TryGetValue(key, out row) && column < row.Length ? row[column] : key;
    }

    static void Load()
    {
        _table = new Dictionary<string, string[]>();
        string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Localization.txt"));
        _codes = lines[0].Split('\t');
        for (int i = 1; i < lines.Length; i++)
        {
            string[] row = lines[i].Split('\t');
            _table[row[0]] = row;
        }
    }
}
