/*
 * String helpers that split a delimited string into a list, dropping empty pieces, and that map an
 * empty string to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Brirotro.TelneVia.Utils;

namespace Brirotro.TelneVia.Custom.Helpers
{
  internal static class StringExtensions
  {
    private static NLog.Logger log = LogManager.GetCurrentClassLogger();

    internal static List<string> GetListFromDelimitedString(this string delimitedString, string delimiter)
    {
      StringExtensions.log.Trace("Getting list from delimited string...");
      Args.AsRequiredAndNotEmpty(delimitedString, nameof (delimitedString));
      Args.AsRequiredAndNotEmpty(delimiter, nameof (delimiter));
      // Empty pieces are dropped: "a;;b;" with ";" gives ["a","b"]. The delimiter is matched as a
      // whole string, not as single characters.
      return delimitedString.Split(new string[1]
      {
        delimiter
      }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();
    }

    internal static string NullIfEmpty(this string s)
    {
      StringExtensions.log.Trace("Checking if string is null or empty and returns null or the string...");
      // Both null and "" give null; any other string, including whitespace, is returned unchanged.
      if (!string.IsNullOrEmpty(s))
        return s;
      return null;
    }
  }
}
