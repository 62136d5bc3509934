using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SyreTec
{
    /// <summary>
    /// Libraries shipped inside SyreTec.exe as resources, handed to the runtime when it asks for
    /// one by name.
    /// </summary>
    static class EmbeddedAssembly
    {
        private static readonly Dictionary<string, Assembly> assemblies = new Dictionary<string, Assembly>();

        /// <summary>
        /// Reads the library of that resource and keeps it by its full name.
        /// </summary>
        public static void Load(string embeddedResource, string fileName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("The resource " + embeddedResource + " is missing.", fileName);
                }
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                Assembly assembly = Assembly.Load(bytes);
                assemblies[assembly.FullName] = assembly;
            }
        }

        public static Assembly Get(string assemblyFullName)
        {
            Assembly assembly;
            return assemblies.TryGetValue(assemblyFullName, out assembly) ? assembly : null;
        }
    }
}
