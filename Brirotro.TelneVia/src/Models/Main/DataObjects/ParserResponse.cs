namespace Brirotro.TelneVia.Models.Main.DataObjects
{
    /// <summary>
    /// Result of a parser (Custom.Parser): whether the content matched, else the content and an error message.
    /// </summary>
    public class ParserResponse
    {
        public bool Success { get; set; }
        public string Result { get; set; }
        public string ErrorMessage { get; set; }
    }
}
