/*
 * Attaches a resource key string to a field, such as an InternalErrorCode member; not inherited,
 * and fixed at construction.
 */
using System;

namespace Interfaces
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false)]
    public class ResourceKeyAttribute : Attribute
    {
        public ResourceKeyAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }
    }
}
