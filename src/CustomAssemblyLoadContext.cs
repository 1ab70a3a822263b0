/*
 * Provides a collectible assembly load context that redirects native requests for wkhtmltox or
 * wkhtmltopdf to a copy under the application's runtimes folder for the current process bitness.
 * Any other native name, or a miss on both candidate files, falls back to default resolution, and
 * managed assemblies are left to the base behaviour.
 */
using System;
using System.Reflection;
using System.Runtime.Loader;
using System.IO;

namespace EllaDex
{
    public class CustomAssemblyLoadContext : AssemblyLoadContext
    {
        public CustomAssemblyLoadContext() : base(isCollectible: true) { }

        protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
        {
            // Matching is by case-insensitive substring, so names such as "libwkhtmltox" or
            // "wkhtmltopdf.dll" both enter this branch.
            if (unmanagedDllName.Contains("wkhtmltopdf", StringComparison.OrdinalIgnoreCase) || unmanagedDllName.Contains("libwkhtmltox", StringComparison.OrdinalIgnoreCase))
            {
                var baseDirectory = AppContext.BaseDirectory;
                // Only Windows identifiers are built: a 64-bit process probes
                // runtimes\win-x64\native, a 32-bit one runtimes\win-x86\native.
                var osArchitecture = Environment.Is64BitProcess ? "win-x64" : "win-x86";
                var dllName = "libwkhtmltox.dll";

                string dllPathInApplicationDirectory = System.IO.Path.Combine(baseDirectory, "runtimes", osArchitecture, "native", dllName);

                if (File.Exists(dllPathInApplicationDirectory))
                {
                    Console.WriteLine($"Chargement de la DLL non gérée depuis : {dllPathInApplicationDirectory}");
                    return LoadUnmanagedDllFromPath(dllPathInApplicationDirectory);
                }
                else
                {
                    // This second file name is probed only when libwkhtmltox.dll is absent.
                    dllName = "wkhtmltopdf.dll";
                    dllPathInApplicationDirectory = System.IO.Path.Combine(baseDirectory, "runtimes", osArchitecture, "native", dllName);
                    if (File.Exists(dllPathInApplicationDirectory))
                    {
                        Console.WriteLine($"Chargement de la DLL non gérée depuis : {dllPathInApplicationDirectory}");
                        return LoadUnmanagedDllFromPath(dllPathInApplicationDirectory);
                    }
                    else
                    {
                        Console.WriteLine($"Impossible de trouver la DLL wkhtmltopdf aux chemins attendus pour RID : {osArchitecture}");
                    }
                }
            }
            // Reached on a miss or a non-matching name, leaving the runtime's default native
            // probing to continue.
            return base.LoadUnmanagedDll(unmanagedDllName);
        }

        protected override Assembly? Load(AssemblyName assemblyName)
        {
            return base.Load(assemblyName);
        }
    }
}
