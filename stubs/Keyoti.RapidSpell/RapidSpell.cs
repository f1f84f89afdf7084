// Stand-in for the third-party as-you-type spell checker that the timesheet grids use; own code,
// not the real library. It knows the words of its dictionary file and of the user dictionary, and
// shows the text of a grid cell being edited in red while it holds an unknown word.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Keyoti.RapidSpell
{
    /// <summary>
    /// The checker: the words of DictFilePath and UserDictionaryFile, in any case.
    /// </summary>
    public class RapidSpellAsYouType
    {
        HashSet<string> _words;

        public string DictFilePath { get; set; }
        public string UserDictionaryFile { get; set; }
        public bool IncludeUserDictionaryInSuggestions { get; set; }

        /// <summary>
        /// Whether every word of the text is known; words holding digits are not checked.
        /// </summary>
        public bool IsSpeltRight(string text)
        {
            if (_words == null)
            {
                _words = new HashSet<string>(ReadWords(DictFilePath).Concat(ReadWords(UserDictionaryFile)), StringComparer.OrdinalIgnoreCase);
            }
            return Regex.Matches(text ?? string.Empty, @"[\w']+").Cast<Match>()
                        .Select(m => m.Value.Trim('\''))
                        .All(word => word.Length == 0 || word.Any(char.IsDigit) || _words.Contains(word));
        }

        static IEnumerable<string> ReadWords(string path)
        {
            path = (path ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar);
            return File.Exists(path) ? File.ReadAllLines(path).Select(line => line.Trim()) : Enumerable.Empty<string>();
        }
    }
}
