// Stand-in for the AtlasPlatform library's AtlasAI memory: each key's last value is kept as a
// "key<TAB>value" line in a small file in the user's application data folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AtlasPlatform
{
    public static class AtlasAI
    {
        private static string Store => AtlasApp.DataFile("memory.txt");

        public static string Recall(string key) => File.Exists(Store)
            ? File.ReadLines(Store).Where(l => l.StartsWith(key + "\t")).Select(l => l.Substring(key.Length + 1)).LastOrDefault()
            : null;

        public static void Remember(string key, string value)
        {
            var lines = File.Exists(Store) ? File.ReadLines(Store).Where(l => !l.StartsWith(key + "\t")).ToList() : new List<string>();
            lines.Add(key + "\t" + value);
            File.WriteAllLines(Store, lines);
        }
    }
}
