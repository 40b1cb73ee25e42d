/*
 * Marks a field as a warning with an optional resource key; HasUserMessage is false for the
 * parameterless form, which sets a null key, or for an empty key.
 */
using System;

namespace Interfaces
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false)]
    public class WarningAttribute : Attribute
    {
        public WarningAttribute()
        {
            ResourceKey = null;
        }

        public WarningAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }

        public bool HasUserMessage => !String.IsNullOrEmpty(ResourceKey);
    }
}
