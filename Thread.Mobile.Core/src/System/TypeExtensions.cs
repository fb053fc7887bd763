/*
 * Finds every type in an assembly that can be assigned to a base type, leaving out the base type
 * itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System
{
    public static class TypeExtensions
    {
        public static IEnumerable<Type> GetAllDerivedTypes(this Type baseType)
        {
            return GetAllDerivedTypes(baseType, baseType.Assembly);
        }

        public static IEnumerable<Type> GetAllDerivedTypes(this Type baseType, Assembly assembly)
        {
            // IsAssignableFrom includes indirect subclasses and interface implementers.
            return assembly.GetTypes()
                .Where(t => t != baseType && baseType.IsAssignableFrom(t));
        }
    }
}
