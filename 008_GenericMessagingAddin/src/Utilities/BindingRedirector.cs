using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Evritra.VantageService.Utilities;

namespace GenericMessagingAddin.Utilities
{
    public class BindingRedirector
    {
        /// <summary>
        /// Call once at startup; each call adds another handler.
        /// </summary>
        public static void Redirect()
        {
            try
            {
                var workingDirFiles = new DirectoryInfo(Path.GetDirectoryName(typeof(BindingRedirector).Assembly.Location))
                    .GetFiles()
                    .Where(x => x.Name.EndsWith("dll"))
                    .ToDictionary(x => x.Name, x => x.FullName);

                AppDomain.CurrentDomain.AssemblyResolve += (object _, ResolveEventArgs args) =>
                {
                    var name = new AssemblyName(args.Name);
                    // Prefix match on the file name, so a request for "A" can load "A.B.dll"; the
                    // first match in directory order wins and the requested version is ignored.
                    var key = workingDirFiles.Where(x => x.Key.StartsWith(name.Name));
                    foreach (var item in key)
                    {
                        return Assembly.Load(AssemblyName.GetAssemblyName(item.Value));
                    }

                    // Returning null lets other resolve handlers or the default failure take over.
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
