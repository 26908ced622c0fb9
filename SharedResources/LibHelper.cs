using System;
using System.Reflection;

namespace SharedResources
{
    public static class LibHelper
    {
        /// <summary>
        /// Name and version of the assembly, comma separated: "Name,Major,Minor,Build,Revision".
        /// </summary>
        public static string GetAssemblyVersion(Assembly assembly)
        {
            var name = assembly.GetName();
            var version = name.Version;
            return string.Join(",", name.Name, version.Major, version.Minor, version.Build, version.Revision);
        }

        /// <summary>
        /// The folder the program runs from.
        /// </summary>
        public static string GetProgPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
