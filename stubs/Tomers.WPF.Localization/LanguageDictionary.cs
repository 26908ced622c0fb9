// Stand-in for the localisation library Tomers.WPF.Localization: dictionaries read from language
// files of the form <Dictionary><Value Id="uid" Text="..."/></Dictionary>, registered per culture;
// Current is the dictionary of LanguageContext.Instance.Culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Tomers.WPF.Localization
{
    public class LanguageContext
    {
        public static LanguageContext Instance { get; } = new LanguageContext();

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;
    }

    public class LanguageDictionary
    {
        private static readonly Dictionary<CultureInfo, LanguageDictionary> Registered = new Dictionary<CultureInfo, LanguageDictionary>();
        private readonly Dictionary<string, XElement> _values;

        private LanguageDictionary(IEnumerable<XElement> values)
        {
            _values = values.ToDictionary(v => (string)v.Attribute("Id"));
        }

        public static void RegisterDictionary(CultureInfo culture, string xmlFilePath)
        {
            Registered[culture] = new LanguageDictionary(XDocument.Load(xmlFilePath).Root.Elements("Value"));
        }

        public static LanguageDictionary Current
        {
            get
            {
                LanguageDictionary dictionary;
                return Registered.TryGetValue(LanguageContext.Instance.Culture, out dictionary)
                    ? dictionary
                    : new LanguageDictionary(Enumerable.Empty<XElement>());
            }
        }

        /// <summary>The value <paramref name="vid"/> of the entry <paramref name="uid"/>, or default(T) when there is none.</summary>
        public T Translate<T>(string uid, string vid)
        {
            XElement value;
            var text = _values.TryGetValue(uid, out value) ? (string)value.Attribute(vid) : null;
            return text == null ? default(T) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
