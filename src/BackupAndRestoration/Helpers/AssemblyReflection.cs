using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BackupAndRestoration.Helpers.Logging;
using EPNetUtils.Core;
using LogLevel = EPNetUtils.Core.LogLevel;

namespace BackupAndRestoration.Helpers
{
    public static class AssemblyReflection
    {
        /// <summary>
        /// Returns the non-abstract types assignable to T from the named DLL next to the executing
        /// assembly. This includes T itself when T is concrete. If loading or type listing throws,
        /// the method returns null, not an empty list.
        /// </summary>
        public static List<Type> GetTypes<T>(string assemblyName) where T : class
        {
            // 1. Prepare the assembly full file name.
            string assemblyPath = string.Format("{0}\\{1}", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyName);

            // 2. Get the type that we inherit.
            Type inherit = typeof(T);

            // 3. The return list,
            var retList = new List<Type>();

            /*
             * 4. Lets try to load the assembly (DLL file that must be next to the executing assembly)
             */
            try
            {
                // GetTypes throws ReflectionTypeLoadException when any one type fails to load, and
                // then the whole result becomes null.
                Assembly afDLL = Assembly.LoadFile(assemblyPath);
                Type[] types = afDLL.GetTypes();
                foreach (var type in types)
                {
                    if (!type.IsAbstract && inherit.IsAssignableFrom(type))
                    {
                        retList.Add(type);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(typeof(AssemblyReflection), LogLevel.ERROR, "Load Assembly has failed, Exception = {0}", ex.ToString());
                retList = null;
            }
            // 6. Return the list with the types from the assembly.
            return retList;
        }

        public static object InitializeSingleton(Type t, string methodName = "Instance")
        {
            // Reads a public static property, including one inherited from a base type. If the
            // property doesn't exist, GetProperty returns null and the GetValue call throws
            // NullReferenceException.
            return t.GetProperty(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy).GetValue(null);
        }

        public static object CreateInstance(Type t)
        {
            return Activator.CreateInstance(t);
        }
    }
}
