/*
 * Holds one entry of the keyword list: either a keyword, which carries the query Value, or a
 * topic, which carries the Id, Version and Locale used to build the page URL.
 */
using System;

namespace Microsoft.HelpViewerKeywordIndex
{
    public class KwdItem
    {
        public KwdItem()
        {
        }

        public KwdItem(string name, string value)
        {
            Name = name;
            Value = value;
            Disambiguated = false;
        }

        public KwdItem(string name, string id, string version, string locale, bool istopic)
        {
            Name = name;
            Id = id;
            Version = version;
            Locale = locale;
            Disambiguated = false;
            IsTopic = istopic;
        }

        public string Value { get; set; }

        public string Name { get; set; }

        public string Id { get; set; }

        public string Version { get; set; }

        public string Locale { get; set; }

        /// <summary>
        /// Set once a keyword's topics have been inserted below it, so selecting that keyword again
        /// does not insert them a second time.
        /// </summary>
        public Boolean Disambiguated { get; set; }

        public Boolean IsTopic { get; set; }

    }
}
