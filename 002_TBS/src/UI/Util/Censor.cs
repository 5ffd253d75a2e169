using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using AngelXNA.Infrastructure;

namespace TBS
{
    /// <summary>
    /// Masks the listed words in chat text. The list is content: one word a line in
    /// "censor.txt" in the content folder; without the file nothing is masked.
    /// </summary>
    public class Censor
    {
        public const string FILE_NAME = "censor.txt";
        public const char MASK = '*';

        private static Censor s_instance;

        public static Censor Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new Censor();
                    string dir = World.Instance.ContentDirectory ?? string.Empty;
                    string path = Path.Combine(dir, FILE_NAME);
                    if (File.Exists(path))
                        s_instance.AddWords(File.ReadAllLines(path));
                }
                return s_instance;
            }
        }

        private HashSet<string> m_words = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public void AddWords(IEnumerable<string> words)
        {
            foreach (string w in words)
            {
                string word = w != null ? w.Trim() : null;
                if (!string.IsNullOrEmpty(word))
                    m_words.Add(word);
            }
        }

        /// <summary>
        /// Each whole word of the list is replaced by as many mask characters.
        /// </summary>
        public string CensorText(string text)
        {
            if (string.IsNullOrEmpty(text) || m_words.Count == 0)
                return text;

            StringBuilder result = new StringBuilder(text.Length);
            int i = 0;
            while (i < text.Length)
            {
                if (!char.IsLetterOrDigit(text[i]))
                {
                    result.Append(text[i++]);
                    continue;
                }
                int start = i;
                while (i < text.Length && char.IsLetterOrDigit(text[i]))
                    ++i;
                string word = text.Substring(start, i - start);
                if (m_words.Contains(word))
                    result.Append(MASK, word.Length);
                else
                    result.Append(word);
            }
            return result.ToString();
        }
    }
}
