using System.Collections.Generic;
using System.Xml;

namespace com.game.manager
{
    /// <summary>
    /// The language table: words by key, read from the XML text of the language bundle,
    /// &lt;words&gt;&lt;word key="UpdateView.NetFail"&gt;...&lt;/word&gt;...&lt;/words&gt;.
    /// </summary>
    public class LanguageManager
    {
        private static readonly Dictionary<string, string> words = new Dictionary<string, string>();

        public static void SetUp(string xmlText)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlText);
            words.Clear();
            foreach (XmlElement word in doc.DocumentElement.GetElementsByTagName("word"))
            {
                words[word.GetAttribute("key")] = word.InnerText;
            }
        }

        /// <summary>
        /// A key the table lacks gives the key itself, so the missing word shows where it is used.
        /// </summary>
        public static string GetWord(string key)
        {
            string word;
            return words.TryGetValue(key, out word) ? word : key;
        }
    }
}
