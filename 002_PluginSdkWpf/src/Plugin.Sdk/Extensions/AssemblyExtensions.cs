using System;
using System.Collections.Generic;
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
                types = ex.Types.Where(type => type != null).ToArray();
            }

            return types.Where(type => type.IsClass && type.IsPublic && !type.IsAbstract);
        }
    }
}
