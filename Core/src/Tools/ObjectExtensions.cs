using System;

namespace SetupRST.Tools
{
    /// <summary>
    /// Null checks shared by the guard clauses of the setup classes.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Throws ArgumentNullException, naming the argument, when the value is null.
        /// </summary>
        public static void ThrowOnNull(this object value, string name = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for null and ArgumentException for an empty string.
        /// </summary>
        public static void ThrowOnNullOrEmpty(this string value, string name = null)
        {
            value.ThrowOnNull(name);
            if (value.Length == 0)
            {
                throw new ArgumentException("Value cannot be empty.", name);
            }
        }

        public static bool IsNull(this object value) => value == null;

        public static bool IsNotNull(this object value) => value != null;
    }
}
