/*
 * Installs an AssemblyResolve handler that satisfies failed assembly loads using the DLLs beside
 * this assembly. The file list is captured once, when Redirect runs, so DLLs added later are not
 * found. Redirect must run before the loads it is meant to rescue, and each call adds another
 * handler.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Evritra.VantageService.Utilities;

namespace GenericMessagingAddin.Utilities
{
    public class BindingRedirector
    {
        public static void Redirect()
        {
            try
            {
                // Keeps files whose names end in "dll", keyed by file name and mapped to the full
                // path.
                var workingDirFiles = new DirectoryInfo(Path.GetDirectoryName(typeof(BindingRedirector).Assembly.Location))
                    .GetFiles()
                    .Where(x => x.Name.EndsWith("dll"))
                    .ToDictionary(x => x.Name, x => x.FullName);

                AppDomain.CurrentDomain.AssemblyResolve += (object _, ResolveEventArgs args) =>
                {
                    var name = new AssemblyName(args.Name);
                    // Exact match on the file name without extension; the requested version is ignored.
                    var key = workingDirFiles.Where(x => string.Equals(Path.GetFileNameWithoutExtension(x.Key), name.Name, StringComparison.OrdinalIgnoreCase));
                    foreach (var item in key)
                    {
                        return Assembly.Load(AssemblyName.GetAssemblyName(item.Value));
                    }

                    // Returning null lets other handlers try, or the load fails.
                    return null;
                };
            }
            catch (Exception exc)
            {
                LogUtil.Logger.Fatal("Exception while binding redirect. ErrMsg:" + exc.Message);
            }
        }
    }
}
