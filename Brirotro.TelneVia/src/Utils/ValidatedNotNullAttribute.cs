using System;

namespace Brirotro.TelneVia.Utils
{
    /// <summary>
    /// Tells code analysis that the marked parameter is checked against null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ValidatedNotNullAttribute : Attribute
    {
    }
}
