// Stands in for EPNetAssemblyResolver.AssemblyResolver (the maker's assembly-resolver library).
// The first added folder hooks AppDomain.AssemblyResolve, which loads <simple name>.dll from the first
// added folder that holds it (Assembly.LoadFrom), or returns null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace EPNetAssemblyResolver
{
    public static class AssemblyResolver
    {
        private static readonly List<string> Directories = new List<string>();

        public static void AddDirectory(string dir)
        {
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                return;
            }
            string full = Path.GetFullPath(dir);
            lock (Directories)
            {
                if (Directories.Contains(full))
                {
                    return;
                }
                if (Directories.Count == 0)
                {
                    AppDomain.CurrentDomain.AssemblyResolve += Resolve;
                }
                Directories.Add(full);
            }
        }

        private static Assembly Resolve(object sender, ResolveEventArgs args)
        {
            string file = new AssemblyName(args.Name).Name + ".dll";
            lock (Directories)
            {
                foreach (string dir in Directories)
                {
                    string candidate = Path.Combine(dir, file);
                    if (File.Exists(candidate))
                    {
                        return Assembly.LoadFrom(candidate);
                    }
                }
            }
            return null;
        }
    }
}
