using System;

namespace Brirotro.TelneVia.Utils
{
    /// <summary>
    /// Argument checks.
    /// </summary>
    public static class Args
    {
        public static T AsRequired<T>([ValidatedNotNull] T value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);

            return value;
        }

        public static void AsRequiredAndNotEmpty([ValidatedNotNull] string value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);

            if (value.Length == 0)
                throw new ArgumentException("The value may not be empty.", name);
        }
    }
}
