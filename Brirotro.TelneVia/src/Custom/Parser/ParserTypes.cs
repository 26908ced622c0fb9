/*
 * Tests text against a regex: the abstract Parser compiles one pattern at construction, and each
 * subclass chooses the text it tests. PlainParser tests the whole content. JsonParser first picks
 * one value out of a JSON object by path, tests that value, and can pick a second value as the
 * error message. In both, the ParserResponse gets Result (and ErrorMessage) only when the match
 * fails.
 */
using System;
using System.Text.RegularExpressions;
using Brirotro.TelneVia.Models.Main.DataObjects;

namespace Brirotro.TelneVia.Custom.Parser
{
    internal abstract class Parser
    {
        private readonly Regex _regEx;

        /// <summary>
        /// A null or empty pattern is rejected here, so CheckContentByRegex always has a compiled
        /// regex to use.
        /// </summary>
        public Parser(string regExPattern)
        {
            if (string.IsNullOrEmpty(regExPattern))
            {
                throw new ArgumentException("Regex pattern is not defined.");
            }

            this._regEx = new Regex(regExPattern);
        }

        /// <summary>
        /// Success means a match anywhere in the content, not that the whole string fits, unless
        /// the pattern is anchored.
        /// </summary>
        internal bool CheckContentByRegex(string content)
        {
            return this._regEx.Match(content).Success;
        }


        public abstract ParserResponse Parse(string contentToParse);
    }

    internal class JsonParser : Parser
    {
        private readonly JsonPropertySet _jsonPropertySet;

        public JsonParser(string regExPattern, JsonPropertySet jsonPropertySet) : base(regExPattern)
        {
            this._jsonPropertySet = jsonPropertySet ?? throw new ArgumentException("JsonPropertySet is null.");
        }

        public override ParserResponse Parse(string contentToParse)
        {
            var result = new ParserResponse();
            var token = this.PickValue(this._jsonPropertySet.ResponsePropertyName, contentToParse);
            // The regex tests the picked value, so when PickValue fails, the exception text is
            // what gets matched.
            result.Success = this.CheckContentByRegex(token);

            if (result.Success == false)
            {
                result.Result = token;
                if (!string.IsNullOrEmpty(this._jsonPropertySet.ErrorPropertyName))
                {
                    // The error property is read only after a failed match and is copied only if
                    // it resolves to non-empty text.
                    var errorValue = this.PickValue(this._jsonPropertySet.ErrorPropertyName, contentToParse);
                    if (!string.IsNullOrEmpty(errorValue))
                    {
                        result.ErrorMessage = errorValue;
                    }
                }
            }

            return result;
        }


        internal string PickValue(string jsonPathNotation, string json)
        {
            var valueToReturn = "";
            try
            {
                // A name such as "data.status" is looked up as "$.data.status"; passing true makes
                // SelectToken throw on no match instead of returning null.
                valueToReturn = Newtonsoft.Json.Linq.JObject.Parse(json).SelectToken("$." + jsonPathNotation, true).ToString();

            }
            catch (Exception exception)
            {
                // Invalid JSON or a missing path returns the exception message in place of a
                // value.
                valueToReturn = exception.Message;
            }

            return valueToReturn;
        }
    }

    internal class PlainParser : Parser
    {
        public PlainParser(string regExPattern) : base(regExPattern)
        {
        }

        public override ParserResponse Parse(string contentToParse)
        {
            var result = new ParserResponse();
            result.Success = this.CheckContentByRegex(contentToParse);
            if (result.Success == false)
            {
                result.Result = contentToParse;
            }


            return result;
        }
    }
}
