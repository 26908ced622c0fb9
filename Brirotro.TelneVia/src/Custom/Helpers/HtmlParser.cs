using System.Net;
using System.Text.RegularExpressions;

namespace Brirotro.TelneVia.Custom.Helpers
{
    internal static class HtmlParser
    {
        /// <summary>The text of an HTML fragment: line breaks for br, p, div and li, tags removed, entities decoded.</summary>
        internal static string HtmlToPlainText(string html)
        {
            var text = Regex.Replace(html, @"[\r\n]+", " ");
            text = Regex.Replace(text, @"<\s*br\s*/?\s*>|<\s*/\s*(p|div|li|tr|h\d)\s*>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<\s*li[^>]*>", "- ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            return WebUtility.HtmlDecode(text);
        }
    }
}
