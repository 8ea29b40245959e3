using Evritra.Uds.ClientEvents.Model;

using Microsoft.Win32;

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Evritra.Uds.ClientEvents.Utilities
{
    /// <summary>
    /// Populates the context portion of the events.
    /// </summary>
    public class ContextUtility
    {
        // OS version is expensive to get under some virtual machines so we cache this upon
        // first access.
        private static string cachedOsVersion;

        /// <summary>
        /// Gets the current context when syncing.
        /// </summary>
        /// <returns>Populated context contextinstance.</returns>
        public static Context GetCurrentContextForSync()
        {
            return new Context
            {
                Device = GetDeviceContext(),
                Environment = GetEnvironmentContext(),
                User = null,
                Product = GetProductContext(),
            };
        }

        /// <summary>
        /// Gets the device context.
        /// </summary>
        /// <returns>A populated instance of device context.</returns>
        public static DeviceContext GetDeviceContext()
        {
            // The serial number is only ever sent hashed, as the anonymous device ID.
            var smbios = SmbiosUtility.GetSystemInformation();

            return new DeviceContext
            {
                Manufacturer = smbios.Type1Manufacturer,
                ProductName = smbios.Type1Family,
                Model = smbios.Type1Model,
                DeviceType = smbios.Type3EnclosureType,
                AnonymousDeviceIdv1 = HashWithEvritraSalt(smbios.Type1SerialNumber),
            };
        }

        private static string TryGetRegKeyValue(string path, string name)
        {
            // Returns null when the key or value is missing; the opened key is not disposed here.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(path);

            if (rk == null)
            {
                return null;
            }

            object regkeyResult = rk.GetValue(name);
            if (regkeyResult == null)
            {
                return null;
            }

            return regkeyResult.ToString();
        }

        /// <summary>
        /// Gets the product context.
        /// </summary>
        /// <returns>A populated instance of product context.</returns>
        public static ProductContext GetProductContext()
        {
            return new ProductContext
            {
                SyncSdkVersion = GetCurrentSdkVersion(),
            };
        }

        /// <summary>
        /// Gets the environment context.
        /// </summary>
        /// <returns>A populated instance of environment context.</returns>
        public static EnvironmentContext GetEnvironmentContext()
        {
            return new EnvironmentContext
            {
                Os = "Windows",
                FirstRunDate = GetDeviceFirstRunDateAsText(),
                Geo = RegionInfo.CurrentRegion.TwoLetterISORegionName,
                Locale = CultureInfo.CurrentCulture.TwoLetterISOLanguageName,
                OsVersion = GetOsVersion(),
            };
        }

        /// <summary>
        /// Hashes a value with the salt. Returns an empty value when failure occurs.
        /// </summary>
        /// <param name="input">Input to hash.</param>
        /// <returns>A hashed value with salt or empty string when failure occurs.</returns>
        public static string HashWithEvritraSalt(string input)
        {
            // SHA-256 gives 32 bytes, written as 64 lowercase hex characters.
            string ret = string.Empty;

            // This is our well known salt that is added to all hashed values.
            string salt = "SALT_PLACEHOLDER";

            using (SHA256 sha256 = SHA256.Create())
            {
                // A null input hashes the salt alone, so every device without a serial number gets
                // the same ID.
                var saltedVerion = salt + (input ?? string.Empty);
                var data = sha256.ComputeHash(Encoding.UTF8.GetBytes(saltedVerion));
                var sb = new StringBuilder();

                for (int i = 0; i < data.Length; i++)
                {
                    sb.Append(data[i].ToString("x2"));
                }

                ret = sb.ToString();
            }

            return ret;
        }

        /// <summary>
        /// Returns the number of days from the device first run.
        /// -1 is return when an exception occurs.
        /// </summary>
        /// <returns>Age in days.</returns>
        public static int GetDeviceAgeInDays()
        {
            // DateTime.MinValue is the marker for failure, so a real creation time is never
            // confused with it.
            var docsDir = GetFirstRunDate();

            if (docsDir == DateTime.MinValue)
            {
                return -1;
            }

            // Abs keeps the age positive even when the creation time is in the future because of
            // clock skew.
            return (int)Math.Abs((DateTime.UtcNow - docsDir.ToUniversalTime()).TotalDays);
        }

        /// <summary>
        /// Returns the device first run as a string.
        /// Null is returned when a failure occurs.
        /// </summary>
        /// <returns>Device first run.</returns>
        public static string GetDeviceFirstRunDateAsText()
        {
            var docsDir = GetFirstRunDate();

            if (docsDir == DateTime.MinValue)
            {
                return null;
            }

            return TimeTools.ToString(docsDir);
        }

        /// <summary>
        /// Gets the first run date of the device.
        /// </summary>
        /// <returns>First run date.</returns>
        public static DateTime GetFirstRunDate()
        {
            // Any failure, such as an empty path or missing access, leaves MinValue, which callers
            // treat as unknown.
            DateTime ret = DateTime.MinValue;

            try
            {
                string documentsPath = GetDefaultUserDocumentsPath();
                if (Path.IsPathRooted(documentsPath) && Directory.Exists(documentsPath))
                {
                    ret = Directory.GetCreationTime(documentsPath);
                }
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception)
            {
            }
#pragma warning restore CA1031 // Do not catch general exception types

            return ret;
        }

        // I know this is crazy...but apparently it's the only way to get the default user documents path that will work on all OS
        // for a core dotnet app. SHGetKnownFolderPath is only available in full dotnet framework
        private static string GetDefaultUserDocumentsPath()
        {
            string ret = string.Empty;
            RegistryKey baseKey = null;
            RegistryKey profileListKey = null;
            try
            {
                // The 64-bit view is opened so a 32-bit process reads the real ProfileList and not
                // the redirected copy.
                baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                profileListKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList");
                string profileName = string.Empty;
                if (profileListKey != null)
                {
                    // A missing "Default" value makes ToString throw; the catch below then returns
                    // an empty string.
                    profileName = profileListKey.GetValue("Default").ToString();
                }

                // On 32-bit systems the profile folder itself is used, not its Documents
                // subfolder.
                if (Environment.Is64BitOperatingSystem)
                {
                    ret = Path.Combine(profileName, "Documents");
                }
                else
                {
                    ret = profileName;
                }
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception)
            {
            }
#pragma warning restore CA1031 // Do not catch general exception types
            finally
            {
                // Both keys are closed in finally, even when the read above throws.
                if (profileListKey != null)
                {
                    profileListKey.Close();
                }

                if (baseKey != null)
                {
                    baseKey.Close();
                }
            }

            return ret;
        }

        internal static string GetCurrentSdkVersion()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            if (assembly != null)
            {
                // This is the assembly version, which can differ from the file product version
                // returned by GetCurrentProcessVersion.
                return assembly.GetName().Version.ToString();
            }

            // Else return unknown..should never happen
            return string.Empty;
        }

        internal static string GetCurrentProcessVersion()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                if (assembly != null)
                {
                    // Location can be empty for assemblies loaded from memory; any exception that
                    // causes is swallowed and an empty string is returned.
                    return FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion;
                }
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch
            {
            }
#pragma warning restore CA1031 // Do not catch general exception types

            // Else return unknown..should never happen
            return string.Empty;
        }

        /// <summary>
        /// Gets the OS version we are installed on.
        /// </summary>
        /// <returns>OS version.</returns>
        public static string GetOsVersion()
        {
            // Used cached version if we have one
            if (cachedOsVersion != null)
            {
                // Only the version read from ntoskrnl is cached, so the fallback path is worked
                // out again on each call.
                return cachedOsVersion;
            }

            // Else attempt to get true version number from ntoskrnl
            var kernelPath = Path.Combine(Environment.SystemDirectory, "ntoskrnl.exe");

            if (File.Exists(kernelPath))
            {
                // The kernel file's product version includes the build number, such as
                // 10.0.19041.1, which Environment.OSVersion may report less accurately.
                var versionWithBuild = FileVersionInfo.GetVersionInfo(kernelPath).ProductVersion;

                if (!string.IsNullOrWhiteSpace(versionWithBuild))
                {
                    // Store for future calls
                    cachedOsVersion = versionWithBuild;

                    return versionWithBuild;
                }
            }

            // Else fall back on the less accurate Version enum method
            return Environment.OSVersion.Version.ToString();
        }
    }
}
