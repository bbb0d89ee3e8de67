using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Plugin.Sdk.Extensions
{
    internal static class AssemblyExtensions
    {
        /// <summary>The assembly's public concrete classes that can be loaded (a type whose base can't be loaded is left out).</summary>
        internal static IEnumerable<Type> GetConcreteTypes(this Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // When some types fail to load, their slots in ex.Types are null and are skipped.
                types = ex.Types.Where(type => type != null).ToArray();
            }

            return types.Where(type => type.IsClass && type.IsPublic && !type.IsAbstract && CanLoad(type));
        }

        /// <summary>False where the runtime can't set the type up, as a WPF type on a machine without WPF.</summary>
        private static bool CanLoad(Type type)
        {
            try
            {
                // The check is always true for a class. Its real purpose is to force the type to
                // load, so the result tells whether loading threw.
                return typeof(object).IsAssignableFrom(type);
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is IOException)
            {
                return false;
            }
        }
    }
}
