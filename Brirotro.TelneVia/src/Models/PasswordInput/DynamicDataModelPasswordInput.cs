/*
 * Holds the state of a password input: a server-generated password string, flags for whether the
 * entered password meets the requirements and matches its confirmation, three password-state
 * flags, and a visibility flag plus five strength-level flags for an indicator. Every setter
 * stores the value and then passes the property's own name to OnPropertyChanged from ModelBase. A
 * notification goes out on each assignment, even when the new value equals the old one. Nothing
 * here computes any flag or links one flag to another; keeping only one state or strength flag set
 * at a time is up to the code that writes them.
 */
namespace Brirotro.TelneVia.Models.PasswordInput
{
    using NLog;
    using System.Windows;

    /// <summary>DynamicDataModelPasswordInput dynamic model
    /// This dynamic model initialize the password input view
    /// </summary>
    public class DynamicDataModelPasswordInput : ModelBase
    {
        /// <summary>
        /// Backing field for a password supplied from outside this class; the model only stores it
        /// and never checks or transforms it.
        /// </summary>
        private string _serverGeneratedPassword;
        public string ServerGeneratedPassword
        {
            get { return _serverGeneratedPassword;}
            set
            {
                _serverGeneratedPassword = value;
                OnPropertyChanged("ServerGeneratedPassword");
            }
        }

        /// <summary>
        /// The two validation results are stored as given; no code in this class derives them from
        /// the password text.
        /// </summary>
        private bool _passwordFulfillRequirements;
        public bool PasswordFulfillRequirements
        {
            get { return _passwordFulfillRequirements;}
            set
            {
                _passwordFulfillRequirements = value;
                OnPropertyChanged("PasswordFulfillRequirements");
            }
        }

        private bool _passwordsEqual;
        public bool PasswordsEqual
        {
            get { return _passwordsEqual; }
            set
            {
                _passwordsEqual = value;
                OnPropertyChanged("PasswordsEqual");
            }
        }

        /// <summary>
        /// These three flags describe which password source is in use, but the class does not clear
        /// the other two when one is set, so callers must reset them explicitly.
        /// </summary>
        private bool _passwordStateNoPassword;
        public bool PasswordStateNoPassword
        {
            get { return _passwordStateNoPassword; }
            set
            {
                _passwordStateNoPassword = value;
                OnPropertyChanged("PasswordStateNoPassword");
            }
        }

        private bool _passwordStateGeneratedPassword;
        public bool PasswordStateGeneratedPassword
        {
            get { return _passwordStateGeneratedPassword; }
            set
            {
                _passwordStateGeneratedPassword = value;
                OnPropertyChanged("PasswordStateGeneratedPassword");
            }
        }

        private bool _passwordStateOwnPassword;
        public bool PasswordStateOwnPassword
        {
            get { return _passwordStateOwnPassword; }
            set
            {
                _passwordStateOwnPassword = value;
                OnPropertyChanged("PasswordStateOwnPassword");
            }
        }

        /// <summary>
        /// This flag controls whether the strength indicator is shown at all; it is independent of
        /// the five level flags below, which keep their values while it is false.
        /// </summary>
        private bool _showPasswordIndicator;
        public bool ShowPasswordIndicator
        {
            get { return _showPasswordIndicator; }
            set
            {
                _showPasswordIndicator = value;
                OnPropertyChanged("ShowPasswordIndicator");
            }
        }

        /// <summary>
        /// The five strength-level flags are separate booleans rather than one enum, so moving from
        /// one level to another takes two assignments: clear the old flag and set the new one.
        /// </summary>
        private bool _passwordIndicatorVeryWeak;
        public bool PasswordIndicatorVeryWeak
        {
            get { return _passwordIndicatorVeryWeak; }
            set
            {
                _passwordIndicatorVeryWeak = value;
                OnPropertyChanged("PasswordIndicatorVeryWeak");
            }
        }

        private bool _passwordIndicatorWeak;
        public bool PasswordIndicatorWeak
        {
            get { return _passwordIndicatorWeak; }
            set
            {
                _passwordIndicatorWeak = value;
                OnPropertyChanged("PasswordIndicatorWeak");
            }
        }

        private bool _passwordIndicatorSufficient;
        public bool PasswordIndicatorSufficient
        {
            get { return _passwordIndicatorSufficient; }
            set
            {
                _passwordIndicatorSufficient = value;
                OnPropertyChanged("PasswordIndicatorSufficient");
            }
        }

        private bool _passwordIndicatorGood;
        public bool PasswordIndicatorGood
        {
            get { return _passwordIndicatorGood; }
            set
            {
                _passwordIndicatorGood = value;
                OnPropertyChanged("PasswordIndicatorGood");
            }
        }

        private bool _passwordIndicatorVeryGood;
        public bool PasswordIndicatorVeryGood
        {
            get { return _passwordIndicatorVeryGood; }
            set
            {
                _passwordIndicatorVeryGood = value;
                OnPropertyChanged("PasswordIndicatorVeryGood");
            }
        }
    }
}
