using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Net.Mail;
using System.Text;
using System.Web;

namespace Brirotro.TelneVia.Custom.Helpers
{
  /// <summary>
  /// A helper class to provide different methods regarding to string manipulation and so on.
  /// </summary>
  internal static class StringHelper
  {
    /// <summary>
    /// Core instance of the NLog logger
    /// Initiate logger singleton from factory
    /// More information found at <see cref="https://github.com/NLog/NLog/wiki/Tutorial"/>
    /// </summary>
    private static Logger _logger = LogManager.GetCurrentClassLogger();
    private static readonly RandomNumberGenerator _rng = RandomNumberGenerator.Create();
    private const string _chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

    /// <summary>
    /// This methods simply retrieves a byte[] from a given string.
    /// </summary>
    /// <param name="str">A string.</param>
    /// <returns>A byte array.</returns>
    internal static byte[] GetBytes(string str)
    {
      _logger.Trace("Getting byte array from string...");

      byte[] bytes = new byte[str.Length * sizeof(char)];
      System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
      return bytes;
    }

    /// <summary>
    /// This method retrieves a string out of the given byte array. 
    /// </summary>
    /// <param name="bytes">A byte array.</param>
    /// <returns>A string.</returns>
    internal static string GetString(byte[] bytes)
    {
      _logger.Trace("Getting string from byte array...");

      char[] chars = new char[bytes.Length / sizeof(char)];
      System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
      return new string(chars);
    }

    /// <summary>
    /// This methods encodes a given UTF8 string.
    /// </summary>
    /// <param name="utf8_String">A UTF8 string.</param>
    /// <returns>Returns an encoded string.</returns>
    internal static string DecodeFromUtf8(this string utf8_String)
    {
      _logger.Trace("Decoding from UTF8 string...");
      byte[] utf8Bytes = System.Text.Encoding.Default.GetBytes(utf8_String);
      return System.Text.Encoding.UTF8.GetString(utf8Bytes);
    }

    /// <summary>
    /// This methods generates a random string with the given length.
    /// </summary>
    /// <param name="size">Specifies the length of the random string.</param>
    /// <returns>The generated random string.</returns>
    internal static string RandomString(int size)
    {
      _logger.Trace($"Creating random string with the size {size}...");

      char[] buffer = new char[size];
      byte[] randomByte = new byte[1];
      for (int i = 0; i < size; i++)
      {
        do
        {
          _rng.GetBytes(randomByte);
        }
        while (randomByte[0] >= 256 - (256 % _chars.Length));

        buffer[i] = _chars[randomByte[0] % _chars.Length];
      }

      string result = new string(buffer);

      _logger.Trace($"Result is: {result}");
      return result;
    }

    /// <summary>
    /// This method is used to trim and to delete all slashes at the end of a string.
    /// </summary>
    /// <param name="url">The URL that needs to be trimmed.</param>
    /// <returns>The trimmed string.</returns>
    internal static string TrimURL(string url)
    {
      _logger.Trace($"Trimming URL and remove slashes from the end ({url})...");

      url = url.Trim();

      url = url.EndsWith("/") ? url.TrimEnd(new char[] { '/' }) : url;

      return url;
    }

    /// <summary>
    /// This method is used to add a given prefix to a list of strings.
    /// </summary>
    /// <param name="strings">A list of strings.</param>
    /// <param name="prefix">A given prefix.</param>
    /// <returns>The prepended list of strings.</returns>
    internal static List<string> PrependToListOfStrings(this List<string> strings, string prefix)
    {
      _logger.Trace("Adding prefixes to list of strings...");

      if (strings == null)
        throw new ArgumentException("Argument cannot be null.", nameof(strings));

      return strings.Select(value => prefix + value).ToList();
    }

    /// <summary>
    /// This method is used to truncate a given string if it is longer than the given max length. Notice to add "..." if it is need to truncate.
    /// </summary>
    /// <param name="value">The string to truncate.</param>
    /// <param name="maxLength">The maximal length to which the string should be truncated.</param>
    /// <returns>The truncated string.</returns>
    internal static string Truncate(this string value, int maxLength)
    {
      _logger.Trace($"Truncating string '{value}' to max length {maxLength}...");

      if (string.IsNullOrEmpty(value)) return value; // No need to do more if string has a length of 0

      return value.Length > maxLength ? value.Substring(0, maxLength) + "..." : value;
    }
    
    /// <summary>
    /// This method takes a char[] and converts it to SecureString.
    /// </summary>
    /// <param name="input">The char[] that should be converted.</param>
    /// <returns>The result SecureString.</returns>
    internal static SecureString ConvertCharArrayToSecureString(this char[] input)
    {
      _logger.Trace("Converting char array to SecureString...");
      if (input == null)
        throw new ArgumentNullException(nameof(input));

      var result = new SecureString();
      Array.ForEach(input, result.AppendChar);
      result.MakeReadOnly();
      return result;
    }

    /// <summary>
    /// This method converts a SecureString to char[].
    /// </summary>
    /// <param name="secureString">The SecureString that should be converted.</param>
    /// <returns>The result char[].</returns>
    internal static char[] ConvertSecureStringToCharArray(SecureString secureString)
    {
      _logger.Trace("Converting SecureString to char array...");
      char[] chars;
      IntPtr ptr = IntPtr.Zero;

      try
      {
        ptr = Marshal.SecureStringToBSTR(secureString);
        chars = new char[secureString.Length];
        Marshal.Copy(ptr, chars, 0, secureString.Length);
      }
      catch
      {
        throw;
      }
      finally
      {
        if (ptr != IntPtr.Zero)
          Marshal.ZeroFreeBSTR(ptr);
      }

      return chars;
    }

    /// <summary>
    /// This method checks if the given host is a valid URI.
    /// </summary>
    /// <param name="host">The host that should be checked.</param>
    /// <returns>True if host is a valid URI</returns>
    internal static bool IsValidUri(string host)
    {
      _logger.Trace($"Validating if '{host}' is URI...");

      bool blnRetVal = Uri.TryCreate(host, UriKind.Absolute, out var outUri) && (outUri.Scheme == Uri.UriSchemeHttp || outUri.Scheme == Uri.UriSchemeHttps);

      _logger.Trace($"Result is: {blnRetVal}");

      return blnRetVal;
    }

    /// <summary>
    /// This methods checks if a given string is a valid SMTP address.
    /// </summary>
    /// <param name="email">A address.</param>
    /// <returns>True if address is a valid SMTP address.</returns>
    internal static bool IsValidSmtpAddress(this string email)
    {
      _logger.Trace($"Validating if '{email}' is SMTP address...");
      try
      {
        var addr = new MailAddress(email);
        bool blnRetVal = addr.Address == email;

        _logger.Trace($"Result is: {blnRetVal}");

        return blnRetVal;
      }
      catch
      {
        _logger.Trace("Result is: false");
        return false;
      }
    }

    /// <summary>
    /// This method extracts the major Outlook version out of a version string.
    /// </summary>
    /// <param name="versionString">A version string.</param>
    /// <returns>The extracted number.</returns>
    internal static short ExtractMajorOutlookVersion(string versionString)
    {
      _logger.Trace($"Extracting Major Outlook Version from '{versionString}'...");
      string strMajorOutlookVersion = versionString.Split('.').First();
      _logger.Trace($"Result is: {short.Parse(strMajorOutlookVersion)}");
      return short.Parse(strMajorOutlookVersion);
    }

    /// <summary>
    /// This method UrlEncodes the given string.
    /// </summary>
    /// <param name="input">The string to be UrlEncoded.</param>
    /// <returns>The encoded string.</returns>
    internal static String UrlEncode(String input)
    {
      return HttpUtility.UrlEncode(input);
    }
  }
}
