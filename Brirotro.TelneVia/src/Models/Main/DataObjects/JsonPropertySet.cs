namespace Brirotro.TelneVia.Models.Main.DataObjects
{
    /// <summary>
    /// The JSON properties (JSONPath below the root) that a JsonParser reads: the answer and the error message.
    /// </summary>
    public class JsonPropertySet
    {
        public string ResponsePropertyName { get; set; }
        public string ErrorPropertyName { get; set; }
    }
}
