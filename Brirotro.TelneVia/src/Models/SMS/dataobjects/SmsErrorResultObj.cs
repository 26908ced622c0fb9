namespace Brirotro.TelneVia.Models.SMS.dataobjects
{
    /// <summary>
    /// Reports error result of sms transfer
    /// </summary>
    public class SmsErrorResultObj
    {
        /// <summary>
        /// Construktor
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="number"></param>
        /// <param name="result"></param>
        /// <param name="error"></param>
        public SmsErrorResultObj(string displayName, string number, string result, string error)
        {
            // Values are stored exactly as given. No argument is checked, so any of them may be
            // null or empty.
            DisplayName = displayName;
            Number = number;
            Result = result;
            Error = error;
        }

        /// <summary>
        /// Diplay name of reported error result
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Associated phone number
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Service error
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// Error text
        /// </summary>
        public string Error { get; set; }
    }
}
