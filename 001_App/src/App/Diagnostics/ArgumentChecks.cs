/*
 * Guard helpers that throw ArgumentNullException for a null argument, or ArgumentException for a
 * null or empty string, and otherwise return the value so a caller can check and assign in one
 * expression.
 */
using System;

namespace App.Diagnostics
{
    internal static class ArgumentChecks
    {
        public static T ArgumentNotNull<T>(T value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
            return value;
        }

        public static string ArgumentCannotBeEmpty(string value, string name)
        {
            if (String.IsNullOrEmpty(value))
            {
                throw new ArgumentException("The value cannot be empty.", name);
            }
            return value;
        }
    }
}
