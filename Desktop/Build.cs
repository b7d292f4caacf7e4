/*
 * Reports the running build and machine: assembly version, locale, user-agent strings, a packed
 * numeric build number, a hardware summary from WMI, and the per-user data folder. The user-agent
 * builders nest: the short form carries the version, and the full form adds the OS version and a
 * caller tag.
 */
using System;
using Desktop;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using System.Management;
using Desktop.Properties;
using System.IO;
using System.Globalization;

namespace Desktop
{
    public class Build
    {
        public static String GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }


        public static String GetLocale()
        {
            return CultureInfo.CurrentCulture.Name;
        }

        internal static String GetTinyUserAgent()
        {
            // Adds a debug marker after the product name only when IsDevBuild is true.
            return String.Format("Jaltetra{1}/Windows v{0}",
                                 Assembly.GetExecutingAssembly().GetName().Version,
                                 Build.IsDevBuild() ? "-Debug" : "");
        }

        private static String GetUserAgent(String suffix)
        {
            // Example: tag API with OS version 10.0.19045.0 gives '<short agent> (Windows
            // 10.0.19045.0; API)'.
            return String.Format("{0} (Windows {1}; {2})",
                                 Build.GetTinyUserAgent(),
                                 Environment.OSVersion.Version,
                                 suffix);
        }

        public static String GetMiscUserAgent()
        {
            return GetUserAgent("Misc");
        }

        public static String GetApiUserAgent()
        {
            return GetUserAgent("API");
        }

        public static int GetBuildNumber()
        {
            return GetBuildNumber(Assembly.GetExecutingAssembly().GetName().Version);
        }

        public static int GetBuildNumber(Version version)
        {
            // Each part must be at most 99 so the four two-digit fields do not overlap in the
            // packed number.
            Check.True(version.Major <= 99 && version.Minor <= 99 && version.Build <= 99 && version.Revision <= 99);
            return version.Major * 1000000 + version.Minor * 10000 + version.Build * 100 + version.Revision;
        }

        public static bool IsDevBuild()
        {
            return (false);
        }


        public static String GetMakeAndModel()
        {
            String[] computerSystemProperties = { "Manufacturer", "Model", "NumberOfProcessors", "TotalPhysicalMemory" };
            StringBuilder makeAndModel = new StringBuilder("");

            try
            {
                var computerSystemClass = new ManagementClass("Win32_ComputerSystem");
                var computerSystems = computerSystemClass.GetInstances();
                if (computerSystems.Count > 0)
                {
                    foreach (var computerSystem in computerSystemClass.GetInstances())
                    {
                        foreach (var property in computerSystemProperties)
                        {
                            String value;
                            try
                            {
                                // A missing value makes ToString throw, and that property alone is
                                // then recorded as 'error'.
                                value = computerSystem[property].ToString();
                            }
                            catch (Exception)
                            {
                                value = "error";
                            }
                            // Each property adds " Name: 'value'"; the final Trim removes the
                            // leading space.
                            makeAndModel.Append(String.Format(" {0}: '{1}'", property, value));
                        }
                    }
                }
            }
            catch (Exception)
            {}
            // If WMI access fails, whatever was gathered so far, possibly nothing, is returned.
            return makeAndModel.ToString().Trim();
        }

        public static String GetBaseDataPath()
        {
            String suffix = "Jaltetra";
            if (Build.IsDevBuild())
            {
                suffix += "Dev";
            }
            if (Properties.Settings.Default.UseLocalServer)
            {
                suffix += "Local";
            }

            // Folder under the roaming application-data directory, with Dev and Local suffixes so
            // different build or server modes keep separate data; it is created on first call.
            String baseDataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                          suffix);
            if (!Directory.Exists(baseDataPath))
            {
                Directory.CreateDirectory(baseDataPath);
            }
            return baseDataPath;
        }

    }
}
