using System;
using System.Collections.Generic;
using System.IO;

// Texts by key from Localization.txt (tab-separated: key, then one column per language).
public static class Localization
{
    public static int Language; // 0 = English, 1 = French

    private static Dictionary<string, string[]> _table;

    public static string Get(string key)
    {
        if (_table == null)
        {
            Load();
        }
        string[] row;
        return _table.TryGetValue(key, out row) && Language + 1 < row.Length ? row[Language + 1] : key;
    }

    static void Load()
    {
        _table = new Dictionary<string, string[]>();
        string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Localization.txt"));
        for (int i = 1; i < lines.Length; i++)
        {
            string[] row = lines[i].Split('\t');
            _table[row[0]] = row;
        }
    }
}
