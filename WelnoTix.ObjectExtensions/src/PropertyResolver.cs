/*
 * Reads a value from an object by a dot-separated property path, resolving one public instance
 * property per segment, matched in any case.
 */
using System.Reflection;

namespace WelnoTix.ObjectExtensions
{
    public static class PropertyResolver
    {
        /// <summary>
        /// Liest einen Property-Wert per Reflection. Unterstützt verschachtelte Pfade
        /// mit Punkt-Notation, z.B. "Email.Address".
        /// </summary>
        public static object? GetValue(object obj, string path)
        {
            object? current = obj;

            foreach (var segment in path.Split('.'))
            {
                // A null intermediate value ends the walk with null, so "Email.Address" with Email
                // null gives null instead of throwing.
                if (current is null) return null;

                // An unknown segment, including the empty segment from an empty path, throws
                // ArgumentException naming the segment, type and full path.
                var prop = current.GetType()
                                  .GetProperty(segment, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                           ?? throw new ArgumentException(
                               $"Property '{segment}' nicht gefunden auf Typ '{current.GetType().Name}' (Pfad: '{path}')");

                current = prop.GetValue(current);
            }

            return current;
        }
    }
}
