using System;
using System.IO;
using System.Reflection;

namespace OnboardMemoryManager.Helpers
{
    /// <summary>
    /// Makes the dependency assemblies bundled in this executable loadable. Every manifest resource
    /// named "*.dll" is written to the cache directory under its resource name, and
    /// AppDomain.AssemblyResolve loads a requested assembly from there. Dispose unhooks and tries to
    /// remove the directory; loaded files stay locked until the process exits, so the directory
    /// usually survives and Program cleans it up afterwards.
    /// </summary>
    public sealed class AssemblyLoader : IDisposable
    {
        private readonly string _cacheDirectory;

        public AssemblyLoader(string cacheDirectory)
        {
            _cacheDirectory = cacheDirectory;
            Directory.CreateDirectory(_cacheDirectory);

            Assembly assembly = Assembly.GetExecutingAssembly();
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (!name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                using (Stream resource = assembly.GetManifestResourceStream(name))
                using (FileStream file = File.Create(Path.Combine(_cacheDirectory, name)))
                {
                    resource.CopyTo(file);
                }
            }

            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }

        /// <summary>
        /// Returns null, so the resolve fails as usual, when the cache holds no file for the name.
        /// </summary>
        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            string path = Path.Combine(_cacheDirectory, new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }

        public void Dispose()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
            try
            {
                Directory.Delete(_cacheDirectory, true);
            }
            catch (Exception)
            {
                // Locked files keep the directory; Program restarts itself with "clean" for it.
            }
        }
    }
}
