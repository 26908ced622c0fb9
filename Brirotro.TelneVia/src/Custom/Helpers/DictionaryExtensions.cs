/*
 * Looks up a localized string by culture and falls back step by step: first the exact culture,
 * then its neutral language, then English, and last the first entry in the dictionary. Every call
 * with a non-empty dictionary therefore returns a value.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NLog;

namespace Brirotro.TelneVia.Custom.Helpers
{
  public static class DictionaryExtensions
  {
    private static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();

    public static string GetClosestMatch(
      this IDictionary<CultureInfo, string> dictionary,
      CultureInfo key)
    {
      DictionaryExtensions.log.Trace(string.Format("Trying to get closest match of the available cultures ({0})...", key));
      // An empty dictionary is the only case that throws.
      if (dictionary.Count == 0)
        throw new KeyNotFoundException();
      // A null key is retried as "en". If "en" is not present, that retry ends at the first entry,
      // so it cannot recurse again.
      if (key == null)
        return dictionary.GetClosestMatch(CultureInfo.GetCultureInfo("en"));
      if (dictionary.ContainsKey(key))
        return dictionary[key];
      // Example: a de-AT key that is missing is looked up as the neutral "de" culture.
      if (dictionary.ContainsKey(CultureInfo.GetCultureInfo(key.TwoLetterISOLanguageName)))
        return dictionary[CultureInfo.GetCultureInfo(key.TwoLetterISOLanguageName)];
      if (dictionary.ContainsKey(CultureInfo.GetCultureInfo("en")))
      {
        DictionaryExtensions.log.Warn(string.Format("Failed to find '{0}' key in the given dictionary, falling back to 'en'...", key));
        return dictionary[CultureInfo.GetCultureInfo("en")];
      }
      DictionaryExtensions.log.Warn(string.Format("Failed to find '{0}' or another suitable key in the given dictionary, returning a random entry....", key));
      // This is the dictionary's enumeration order, which for a hash-based dictionary is not a
      // defined sort order.
      return dictionary.First<KeyValuePair<CultureInfo, string>>().Value;
    }
  }
}
