using System;
using System.Globalization;
using NLog;

namespace Brirotro.TelneVia.Custom.Helpers
{
    internal static class TimeHelper
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        internal static long ConvertToUnixTime(DateTime date)
        {
            return (long)(date.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }

        /// <summary>Converts an RFC 822/2822 date (e.g. "Thu, 11 Dec 2026 06:00:00 +0100" or, as EmailFactory writes it, "... GMT") to local time.</summary>
        /// <exception cref="InvalidCastException">The text is no such date.</exception>
        internal static DateTime ConvertRFC822ToDateTime(string rfc822Date)
        {
            DateTimeOffset date;
            var text = (rfc822Date ?? "").Trim();
            if (text.EndsWith(" GMT"))
                text = text.Substring(0, text.Length - 3) + "+0000";
            if (text.Length > 5 && (text[text.Length - 5] == '+' || text[text.Length - 5] == '-'))
                text = text.Insert(text.Length - 2, ":");
            if (!DateTimeOffset.TryParseExact(text, new[] { "ddd, d MMM yyyy HH:mm:ss zzz", "d MMM yyyy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm zzz" },
                    CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date))
                throw new InvalidCastException("'" + rfc822Date + "' is no RFC 822 date.");
            return date.LocalDateTime;
        }

        /// <summary>
        /// Shifts a date chosen on the client by the difference between the server's time zone and the client's.
        /// </summary>
        internal static DateTime CalculateTimeDifferenceOfServerAndClient(DateTime clientDate, string serverTimeZone, DateTime clientNow)
        {
            try
            {
                var serverNow = TimeZoneInfo.ConvertTime(clientNow, TimeZoneInfo.FindSystemTimeZoneById(serverTimeZone));
                return clientDate + (serverNow - clientNow);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Unknown server time zone '{0}'; the date is kept as it is.", serverTimeZone);
                return clientDate;
            }
        }
    }
}
