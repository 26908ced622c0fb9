namespace Brirotro.TelneVia.Controllers.Main
{
    /// <summary>
    /// Plain result holder; Result and Redirected default to false, and Msg to null.
    /// </summary>
    public class CustomConnectionResult
    {
        /// <summary>
        /// Get or Set Result.
        /// </summary>
        public bool Result { get; set; }
        /// <summary>
        /// Get or Set Redirected.
        /// </summary>
        public bool Redirected { get; set; }
        /// <summary>
        /// Get or Set Msg.
        /// </summary>
        public string Msg { get; set; }
    }
}
