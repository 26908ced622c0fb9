/*
 * Extension helpers that lower-case string lists, join strings or attachment file paths with a
 * delimiter, and treat a null list as empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using NLog;
using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
using Brirotro.TelneVia.Utils;

namespace Brirotro.TelneVia.Custom.Helpers
{
  public static class ListExtensions
  {
    private static NLog.Logger log = LogManager.GetCurrentClassLogger();

    public static List<string> ToLower(this List<string> list)
    {
      ListExtensions.log.Trace("Converting list content to lower case...");
      // Returns a new list and leaves the input unchanged. A null entry throws
      // NullReferenceException.
      return list.ConvertAll<string>(entry => entry.ToLower());
    }

    public static string ToDelimitedString(this List<string> list, string delimiter)
    {
      ListExtensions.log.Trace("Converting list to string with delimiter...");
      Args.AsRequired<List<string>>(list, nameof (list));
      Args.AsRequired<string>(delimiter, nameof (delimiter));
      StringBuilder stringBuilder = new StringBuilder();
      // The delimiter is appended after every entry, including the last one: ["a","b"] with ";"
      // gives "a;b;". An empty list gives "".
      foreach (string entry in list)
      {
        ListExtensions.log.Trace("Appending " + entry + delimiter + "...");
        stringBuilder.Append(entry);
        stringBuilder.Append(delimiter);
      }
      return stringBuilder.ToString();
    }

    public static string GetDelimitedList(this ObservableCollection<AttachmentObj> list, char delimiter)
    {
      ListExtensions.log.Trace("Converting list to string with delimiter...");
      StringBuilder stringBuilder = new StringBuilder();
      foreach (AttachmentObj attachmentObj in list)
      {
        ListExtensions.log.Trace(string.Format("Appending {0}{1}...", attachmentObj, delimiter));
        // Only each attachment's FilePath is joined, and the result also ends with a trailing
        // delimiter.
        stringBuilder.Append(attachmentObj.FilePath + delimiter.ToString());
      }
      return stringBuilder.ToString();
    }

    public static bool IsNullOrEmpty(this List<string> list)
    {
      // A null list counts as empty, so callers can skip their own null check.
      return list == null || !(list.Count > 0);
    }
  }
}
