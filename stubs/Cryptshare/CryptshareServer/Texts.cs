// Stand-in for a Cryptshare server, written for this project.
// E-mail templates, language packs and passwords.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace CryptshareServer
{
    internal static class Templates
    {
        /// <summary>
        /// Fills a template. "$name" and "${name}" take the replacement of that name (lists: one line per item),
        /// "#if($name) ... #end" keeps its text only when the replacement is given and not empty/"false".
        /// Placeholders without a replacement stay as they are (the client fills $linkref, $message etc. itself).
        /// </summary>
        internal static string Fill(string template, IDictionary<string, List<string>> values, bool html)
        {
            string Text(string name)
            {
                var items = values[name].Select(v => html ? WebUtility.HtmlEncode(v ?? "") : v ?? "");
                return string.Join(html ? "<br/>" : Environment.NewLine, items);
            }
            bool Given(string name) => values.TryGetValue(name, out var v) && v.Any(x => !string.IsNullOrEmpty(x) && x != "false");

            var result = Regex.Replace(template, @"#if\(\$\{?(\w+)\}?\)(.*?)#end", m => Given(m.Groups[1].Value) ? m.Groups[2].Value : "", RegexOptions.Singleline);
            result = Regex.Replace(result, @"\$\{(\w+)\}", m => values.ContainsKey(m.Groups[1].Value) ? Text(m.Groups[1].Value) : m.Value);
            return Regex.Replace(result, @"\$(\w+)", m => values.ContainsKey(m.Groups[1].Value) ? Text(m.Groups[1].Value) : m.Value);
        }

        /// <summary>Template from the data folder (templates/&lt;name&gt;[.&lt;language&gt;].html|.txt), else the built-in one.</summary>
        internal static string Load(string dataFolder, string name, string language, bool html)
        {
            var extension = html ? ".html" : ".txt";
            var shortLanguage = language.Split('-')[0];
            foreach (var candidate in new[] { name + "." + language, name + "." + shortLanguage, name })
            {
                var file = Path.Combine(dataFolder, "templates", candidate + extension);
                if (candidate.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(file)) return File.ReadAllText(file);
            }
            string body;
            switch (name)
            {
                case "recipient": body = Recipient; break;
                case "sender": body = Sender; break;
                default: body = "<p>$subject</p>\n<p>$message</p>\n#if($trackingId)<p>Transfer: $trackingId</p>#end"; break;
            }
            return html
                ? "<html><head><meta charset=\"utf-8\"/><!-- CUSTOM_STYLE_PLACEHOLDER --></head><body>\n" + body + "\n</body></html>"
                : Regex.Replace(Regex.Replace(body.Replace("<br/>", "\n"), "<a href=\"([^\"]*)\">[^<]*</a>", "$1"), "<[^>]+>", "");
        }

        private const string Recipient =
@"#if($showClassificationAbove)<div>$classification</div>#end
<p>$name ($email#if($phone), $phone#end) has sent you a Cryptshare transfer.</p>
<p>Subject: $subject</p>
<div>$message</div>
#if($list_3)<p>Files:<br/>$list_3</p>#end
<p>Download: <a href=""$linkref"">$esc.html($linkref)</a> (available until $date_1)</p>
#if($securityMode)<p>Security: $securityMode</p>#end
#if($passwordSendViaSms)<p>You receive the password by SMS at {{PHONE_NUMBER}}.</p>#end
<p>To: $list_1#if($list_2)<br/>Cc: $list_2#end</p>
<p>Transfer $trackingId on $baseurl. <a href=""$replyURL"">Reply with Cryptshare</a></p>
#if($showClassificationBelow)<div>$classification</div>#end";

        private const string Sender =
@"<p>Your transfer $trackingId was provided on $date_2 and is available until $date_1.</p>
<p>Subject: $subject</p>
#if($list_3)<p>Files:<br/>$list_3</p>#end
#if($willnotify)<p>You will be informed when the recipients download the files.</p>#end
#if($passwordarchived)<p>The password is kept in your transfer history.</p>#end
#if($sentviatextmessage)<p>The password was sent by SMS.</p>#end
<p>Recipient language: $recipientlang. Security mode: $securityMode.</p>
<div>$message</div>
<p><a href=""$revocationURL"">Revoke this transfer</a> on $baseurl</p>";

        /// <summary>Language pack file "lang.xml": languages/&lt;culture&gt;.xml of the data folder, else a small built-in one.</summary>
        internal static byte[] LanguagePack(string dataFolder, string culture)
        {
            var file = Path.Combine(dataFolder, "languages", culture + ".xml");
            if (File.Exists(file)) return File.ReadAllBytes(file);
            bool german = culture.StartsWith("de", StringComparison.OrdinalIgnoreCase);
            var info = System.Globalization.CultureInfo.GetCultureInfo(culture);
            var entries = german
                ? new[] { ("NoteMsgBox", "Hinweis"), ("WarningMsgBox", "Warnung"), ("UnknownErrorText", "Unbekannter Fehler.") }
                : new[] { ("NoteMsgBox", "Note"), ("WarningMsgBox", "Warning"), ("UnknownErrorText", "Unknown error.") };
            var xml = new XDocument(new XElement("Dictionary",
                new XAttribute("EnglishName", info.EnglishName), new XAttribute("CultureName", info.NativeName), new XAttribute("Culture", culture),
                entries.Select(e => new XElement("Value", new XAttribute("Id", e.Item1), new XAttribute("Text", e.Item2)))));
            using (var buffer = new MemoryStream())
            {
                xml.Save(buffer);
                return buffer.ToArray();
            }
        }
    }

    internal static class Passwords
    {
        private const string Letters = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ";
        private const string Digits = "23456789";
        private const string Specials = "!#$%&*+-=?@";

        internal static List<string> Check(PasswordRules rules, string password)
        {
            var failed = new List<string>();
            password = password ?? "";
            if (password.Length < rules.MinimumLength) failed.Add("minimumLength:" + rules.MinimumLength);
            if (password.Length > rules.MaximumLength) failed.Add("maximumLength:" + rules.MaximumLength);
            if (rules.RequireLetters && !password.Any(char.IsLetter)) failed.Add("letters");
            if (rules.RequireDigits && !password.Any(char.IsDigit)) failed.Add("digits");
            if (rules.RequireSpecialCharacters && password.All(char.IsLetterOrDigit)) failed.Add("specialCharacters");
            return failed;
        }

        internal static string Generate(PasswordRules rules, int length)
        {
            length = Math.Min(Math.Max(length, Math.Max(rules.MinimumLength, 4)), Math.Max(rules.MaximumLength, 4));
            var alphabet = Letters + Digits + (rules.RequireSpecialCharacters ? Specials : "");
            var data = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
            {
                for (int attempt = 0; attempt < 1000; attempt++)
                {
                    rng.GetBytes(data);
                    var password = new string(data.Select(b => alphabet[b % alphabet.Length]).ToArray());
                    if (Check(rules, password).Count == 0) return password;
                }
            }
            throw new ServerError(500, 132, "The password policy cannot be fulfilled.");
        }
    }
}
