/*
 * Wraps HttpUtility URL decoding and treats a string as encoded when decoding changes it.
 */
using System;
using System.Web;

namespace Brirotro.UrlSchemeServer
{
    internal static class StringHelper
    {
        internal static String UrlDecode(string input)
        {
            return HttpUtility.UrlDecode(input);
        }

        internal static Boolean IsUrlEncoded(this String input)
        {
            String decodedInput = HttpUtility.UrlDecode(input);
            // A plus sign or valid percent escape alters the decoded text, so "a+b" returns true.
            return input != decodedInput;
        }
    }
}
