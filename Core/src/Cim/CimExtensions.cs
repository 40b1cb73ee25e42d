/*
 * Reads a named property from a CIM property collection as T, returning a fallback instead of
 * failing when the name is missing or its value is null.
 */
namespace Core.Cim
{
    using System;
    using System.Linq;
    using Microsoft.Management.Infrastructure;
    using Microsoft.Management.Infrastructure.Generic;

    public static class CimExtensions
    {
        public static T GetPropertyValueAs<T>(
            this CimKeyedCollection<CimProperty> cimInstanceProperties,
            string name)
        {
            // The fallback is default(T), except for string, which gets an empty string instead of
            // null.
            T value = default(T);
            if (typeof(T) == typeof(string))
            {
                value = (T)Convert.ChangeType(string.Empty, typeof(T));
            }

            if (!cimInstanceProperties.Any(p => p.Name == name))
            {
                return value;
            }

            object answer = cimInstanceProperties[name].Value;
            if (answer == null)
            {
                return value;
            }

            return (T)answer;
        }
    }
}
