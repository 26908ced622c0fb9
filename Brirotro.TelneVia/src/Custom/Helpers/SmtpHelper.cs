/*
 * Pulls the value of a named header out of raw mail header text, matching the name with or without
 * an "x-" prefix and ignoring case.
 */
using NLog;
using System;
using System.Text.RegularExpressions;

namespace Brirotro.TelneVia.Custom.Helpers
{
    public class SmtpHelper
    {
        private const string SEARCH_HEADER_TAG_REGEX = @"^((x)-)?{0}:[ \t]*([^\n\f\r]*([\n\f\r]+[ \t][^\n\f\r]*)*)";

        public static string SearchForHeaderTag(string headerName, string mailHeader)
        {
            string result = "";

            _logger.Trace("Searching for header tag '"+ headerName + "' in mail headers...");
            // Multiline lets ^ match at each line start, and group 3 includes folded lines that
            // begin with a space or tab, so "Subject: Hi\r\n there" yields "Hi\r\n there". Only
            // the first match is used.
            Match match = Regex.Match(mailHeader, string.Format(SEARCH_HEADER_TAG_REGEX, headerName), RegexOptions.Multiline | RegexOptions.IgnoreCase);
            if (match.Success)
            {
                result = match.Groups[3].Value.Trim(); // this group starts with the actual header value
            }

            return result;
        }

        
        private static Logger _logger = LogManager.GetCurrentClassLogger();

    }
}
