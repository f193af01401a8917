using System.Collections.Generic;
using System.IO;
using System.Text;
using InstResources;

namespace InstHostWpf.Services
{
    /// <summary>
    /// Phrases of the pages, read once from the phrases file embedded in the program.
    /// </summary>
    static class Translator
    {
        private const string PhrasesResource = "InstResources.Phrases.txt";

        private static Dictionary<string, string> phrases;

        /// <summary>
        /// Returns the phrase for key, or the key itself when the file has none.
        /// </summary>
        public static string GetPhrase(string key)
        {
            if (phrases == null)
                phrases = LoadPhrases();
            return phrases.TryGetValue(key, out var phrase) ? phrase : key;
        }

        private static Dictionary<string, string> LoadPhrases()
        {
            var loaded = new Dictionary<string, string>();
            using (var reader = new StreamReader(ResourcesProvider.GetStream(PhrasesResource), Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var separator = line.IndexOf('=');
                    if (separator > 0 && !line.StartsWith("#"))
                        loaded[line.Substring(0, separator)] = line.Substring(separator + 1);
                }
            }
            return loaded;
        }
    }
}
