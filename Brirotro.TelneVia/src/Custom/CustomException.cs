using System;

namespace Brirotro.TelneVia.Custom
{
    /// <summary>
    /// An error of the add-in whose message is already meant for the user.
    /// </summary>
    public class CustomException : Exception
    {
        public CustomException(string message) : base(message)
        {
        }

        public CustomException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// An e-mail could not be found, created or sent in the mailbox.
    /// </summary>
    public class MailboxException : CustomException
    {
        public MailboxException(string message) : base(message)
        {
        }

        public MailboxException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
