// Stand-in for Redemption's import and export of message files (RDOMail.Import/SaveAs): a plain RFC 822/MIME
// writer and reader for what 006 needs: headers (kept as the message's transport headers), sender and
// recipients, subject, date, a text/plain or text/html body, base64 attachments. .msg files are written
// and read in the same MIME form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    internal static class Mime
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
        private static readonly string[] Written = { "From", "To", "Cc", "Bcc", "Subject", "Date", "MIME-Version", "Content-Type", "Content-Transfer-Encoding" };

        internal static void Write(RDOMail mail, string path)
        {
            var text = new StringBuilder();
            void Header(string name, string value)
            {
                if (!string.IsNullOrEmpty(value))
                    text.Append(name + ": " + value + "\r\n");
            }
            Header("From", Address(mail.SenderName, mail.SenderEmailAddress));
            var recipients = mail.Mail.Recipients.Cast<Recipient>().ToList();
            foreach (var type in new[] { Tuple.Create(1, "To"), Tuple.Create(2, "Cc"), Tuple.Create(3, "Bcc") })
                Header(type.Item2, string.Join(", ", recipients.Where(r => r.Type == type.Item1).Select(r => Address(r.Name, r.AddressEntry?.Address ?? r.Address))));
            Header("Subject", Encode(mail.Subject));
            Header("Date", (mail.SentOn == DateTime.MinValue ? DateTime.Now : mail.SentOn).ToUniversalTime().ToString("r", CultureInfo.InvariantCulture));
            foreach (var field in Fields(mail.Mail.X.Get("Headers")).Where(f => !Written.Contains(f.Item1, StringComparer.OrdinalIgnoreCase)))
                Header(field.Item1, field.Item2);
            var boundary = "=_" + Guid.NewGuid().ToString("N");
            Header("MIME-Version", "1.0");
            Header("Content-Type", "multipart/mixed; boundary=\"" + boundary + "\"");
            var html = mail.BodyFormat == (int)rdoBodyFormat.olFormatHTML;
            text.Append("\r\n--" + boundary + "\r\nContent-Type: text/" + (html ? "html" : "plain") + "; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\n");
            text.Append(Base64(Encoding.UTF8.GetBytes(html ? mail.HTMLBody : mail.Body)));
            foreach (AttachmentObject attachment in mail.Mail.Attachments)
            {
                text.Append("--" + boundary + "\r\nContent-Type: application/octet-stream; name=\"" + attachment.FileName + "\"\r\n");
                text.Append("Content-Disposition: attachment; filename=\"" + attachment.FileName + "\"\r\n");
                Header("Content-ID", attachment.X.Get("ContentID") == null ? null : "<" + attachment.X.Get("ContentID") + ">");
                text.Append("Content-Transfer-Encoding: base64\r\n\r\n" + Base64(File.ReadAllBytes(attachment.FilePath)));
            }
            text.Append("--" + boundary + "--\r\n");
            File.WriteAllText(path, text.ToString(), Encoding.UTF8);
        }

        internal static void Read(RDOMail mail, string path)
        {
            var message = Split(File.ReadAllText(path, Latin1));
            var headers = Encoding.UTF8.GetString(Latin1.GetBytes(message.Item1));
            var fields = Fields(headers);
            mail.Mail.X.Set("Headers", headers + "\r\n");
            mail.Subject = Decode(Value(fields, "Subject") ?? "");
            var from = Addresses(Value(fields, "From")).FirstOrDefault();
            mail.SenderName = from?.Item1;
            mail.SenderEmailAddress = from?.Item2;
            foreach (var type in new[] { Tuple.Create(1, "To"), Tuple.Create(2, "Cc"), Tuple.Create(3, "Bcc") })
                foreach (var address in Addresses(Value(fields, type.Item2)))
                {
                    var recipient = mail.Mail.Recipients.Add(address.Item1);
                    recipient.X.Set("Address", address.Item2);
                    recipient.Type = type.Item1;
                }
            if (DateTimeOffset.TryParse(Regex.Replace(Regex.Replace(Value(fields, "Date") ?? "", @"\(.*\)", "").Trim(), @"([+-]\d\d)(\d\d)$", "$1:$2"),
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                mail.SentOn = mail.ReceivedTime = date.LocalDateTime;
            ReadPart(mail, fields, message.Item2);
        }

        private static void ReadPart(RDOMail mail, List<Tuple<string, string>> fields, string body)
        {
            var type = Value(fields, "Content-Type") ?? "text/plain";
            if (type.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var part in body.Split(new[] { "--" + Parameter(type, "boundary") }, StringSplitOptions.None).Skip(1).TakeWhile(p => !p.StartsWith("--")))
                {
                    var content = Split(Regex.Replace(part, @"^[^\n]*\n|\r?\n$", ""));
                    ReadPart(mail, Fields(content.Item1), content.Item2);
                }
                return;
            }
            var encoding = Value(fields, "Content-Transfer-Encoding") ?? "";
            var bytes = encoding.Equals("base64", StringComparison.OrdinalIgnoreCase) ? Convert.FromBase64String(Regex.Replace(body, @"\s", ""))
                : encoding.Equals("quoted-printable", StringComparison.OrdinalIgnoreCase) ? Latin1.GetBytes(QuotedPrintable(body))
                : Latin1.GetBytes(body);
            var name = Parameter(Value(fields, "Content-Disposition") ?? "", "filename") ?? Parameter(type, "name");
            if (name == null && type.StartsWith("text/", StringComparison.OrdinalIgnoreCase))
            {
                var text = Charset(Parameter(type, "charset")).GetString(bytes);
                if (type.StartsWith("text/html", StringComparison.OrdinalIgnoreCase))
                    mail.HTMLBody = text;
                else
                {
                    mail.Body = text;
                    if (mail.Mail.X.Get("HTMLBody") == null)
                        mail.BodyFormat = (int)rdoBodyFormat.olFormatPlain;
                }
                return;
            }
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, Path.GetFileName(Decode(name ?? "attachment")));
            File.WriteAllBytes(file, bytes);
            var attachment = mail.Attachments.Add(file);
            attachment.ContentID = Value(fields, "Content-ID")?.Trim('<', '>', ' ');
            Directory.Delete(dir, true);
        }

        private static Tuple<string, string> Split(string entity)
        {
            var end = Regex.Match(entity, @"\r?\n\r?\n");
            return end.Success ? Tuple.Create(entity.Substring(0, end.Index), entity.Substring(end.Index + end.Length)) : Tuple.Create(entity, "");
        }

        // The header fields (name, value) of a header block, folded lines joined.
        private static List<Tuple<string, string>> Fields(string headers)
        {
            return Regex.Replace(headers ?? "", @"\r?\n[ \t]+", " ").Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Contains(':'))
                .Select(l => Tuple.Create(l.Substring(0, l.IndexOf(':')).Trim(), l.Substring(l.IndexOf(':') + 1).Trim())).ToList();
        }

        private static string Value(List<Tuple<string, string>> fields, string name)
        {
            return fields.FirstOrDefault(f => f.Item1.Equals(name, StringComparison.OrdinalIgnoreCase))?.Item2;
        }

        private static string Parameter(string value, string name)
        {
            var match = Regex.Match(value, ";\\s*" + name + "\\s*=\\s*\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value.Trim() : null;
        }

        // (display name, address) of an address list such as: "Doe, John" <john@example.com>, jane@example.com
        private static IEnumerable<Tuple<string, string>> Addresses(string list)
        {
            foreach (Match entry in Regex.Matches(list ?? "", "(?:\"[^\"]*\"|[^,])+"))
            {
                var parts = Regex.Match(entry.Value, "^\\s*\"?([^\"<]*?)\"?\\s*<([^>]+)>\\s*$");
                if (parts.Success)
                    yield return Tuple.Create(Decode(parts.Groups[1].Value) is string name && name != "" ? name : parts.Groups[2].Value, parts.Groups[2].Value);
                else if (entry.Value.Trim() != "")
                    yield return Tuple.Create(entry.Value.Trim(), entry.Value.Trim());
            }
        }

        private static string Address(string name, string address)
        {
            return string.IsNullOrEmpty(address) ? null : string.IsNullOrEmpty(name) || name == address ? address : "\"" + Encode(name) + "\" <" + address + ">";
        }

        private static string Encode(string text)
        {
            return text.All(c => c < 128) ? text : "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) + "?=";
        }

        // Encoded words (RFC 2047) in header values.
        private static string Decode(string text)
        {
            return Regex.Replace(text, @"=\?([^?]+)\?([BbQq])\?([^?]*)\?=", m => Charset(m.Groups[1].Value).GetString(
                m.Groups[2].Value.ToUpperInvariant() == "B" ? Convert.FromBase64String(m.Groups[3].Value) : Latin1.GetBytes(QuotedPrintable(m.Groups[3].Value.Replace('_', ' ')))));
        }

        private static string QuotedPrintable(string text)
        {
            return Regex.Replace(Regex.Replace(text, @"=\r?\n", ""), "=([0-9A-Fa-f]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        }

        private static Encoding Charset(string name)
        {
            try
            {
                return Encoding.GetEncoding(name ?? "us-ascii");
            }
            catch (ArgumentException)
            {
                return Encoding.UTF8;
            }
        }

        private static string Base64(byte[] bytes)
        {
            return Convert.ToBase64String(bytes, Base64FormattingOptions.InsertLineBreaks) + "\r\n";
        }
    }
}
