/*
 * Carries one verification result: a code, a counter or an error. Each constructor sets only its
 * own value, leaving the others null or zero.
 */
using System;

namespace Brirotro.TelneVia.Custom.Main
{
    public class VerificationEventArgs : EventArgs
    {
        internal VerificationEventArgs(string verificationCode)
        {
            VerificationCode = verificationCode;
        }

        internal VerificationEventArgs(int counter)
        {
            Counter = counter;
        }

        /// <summary>
        /// Only this constructor is public, so callers outside the assembly can raise just the
        /// error form.
        /// </summary>
        public VerificationEventArgs(Exception e)
        {
            Error = e;
        }

        internal string VerificationCode { get; private set; }
        internal int Counter { get; private set; }
        internal Exception Error { get; private set; }
    }
}
