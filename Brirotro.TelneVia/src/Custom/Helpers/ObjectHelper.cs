/*
 * Copies property values by reflection from one object onto another of any type, matching
 * properties by name.
 */
using NLog;
using System;
using System.Linq;
using System.Reflection;

namespace Brirotro.TelneVia.Custom.Helpers
{
    static class ObjectHelper
    {

        /// <summary>
        /// A property is copied only when the source's public property is readable and the
        /// destination has a public property of the same name with a non-private, non-static setter
        /// whose type accepts the source type. Any property failing one of these is skipped
        /// silently.
        /// </summary>
        public static void CopyProperties(this object source, object destination)
        {

            _logger.Trace("Copying source object to destination object...");

            // Checked before any property is read, so a null on either side copies nothing.
            if (source == null || destination == null)
            {
                // Throw Arguments are null.
                throw new ArgumentNullException("Source or/and Destination Objects are null.");
            }

            // assign destenation type object.
            var typeDest = destination.GetType();

            // Do the copy from source to destenation

            (from srcProp in source.GetType().GetProperties()
             let targetProperty = typeDest.GetProperty(srcProp.Name)
             where srcProp.CanRead
                && targetProperty != null
                && (targetProperty.GetSetMethod(true) != null && !targetProperty.GetSetMethod(true).IsPrivate)
                && (targetProperty.GetSetMethod(true).Attributes & MethodAttributes.Static) == 0
                && targetProperty.PropertyType.IsAssignableFrom(srcProp.PropertyType)
             select new { sourceProperty = srcProp, targetProperty = targetProperty }).ToList().ForEach(property => {
                 // The value is assigned as is, so properties of reference type end up pointing to
                 // the same object.
                 property.targetProperty.SetValue(destination, property.sourceProperty.GetValue(source, null), null);
             });
        }

        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
