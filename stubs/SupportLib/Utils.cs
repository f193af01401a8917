/*
 * Stand-in for the maker's SupportLib library: finds the registered versions of a product under
 * HKCU\Software\<manufacturer>\<locale>\<name>\<version>.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using InstInterface;
using Microsoft.Win32;

namespace SupportLib
{
    public static class Utils
    {
        /// <summary>
        /// Names of the values of a registered version.
        /// </summary>
        public static class Constants
        {
            /// <summary>
            /// Path of the installed main file, &lt;install folder&gt;\LANG\&lt;locale&gt;\&lt;file&gt;.
            /// </summary>
            public const string RegistryPathToInstallFolder = "PathToInstallFolder";
            public const string RegistryRequiredAdmRights = "RequiredAdmRights";
            public const string RegistryIsInstalled = "IS_INSTALLED";
            public const string RegistryBuildDate = "BuildDate";
            public const string RegistryInstallDir = "InstallDir";
        }

        /// <summary>
        /// Returns true when this version is registered as installed, with previous its description
        /// and others the descriptions of the other installed versions.
        /// </summary>
        public static bool CheckProductRegistration(string manufacturer, string locale, string name, string version,
            out ProductDescription previous, out List<ProductDescription> others)
        {
            previous = null;
            others = new List<ProductDescription>();
            using (var productKey = Registry.CurrentUser.OpenSubKey($@"Software\{manufacturer}\{locale}\{name}"))
            {
                if (productKey == null)
                    return false;

                foreach (var registered in productKey.GetSubKeyNames())
                {
                    using (var versionKey = productKey.OpenSubKey(registered))
                    {
                        if (!bool.TryParse(Convert.ToString(versionKey.GetValue(Constants.RegistryIsInstalled)), out var installed) || !installed)
                            continue;

                        DateTime.TryParse(Convert.ToString(versionKey.GetValue(Constants.RegistryBuildDate)),
                            CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var buildDate);
                        var description = new ProductDescription
                        {
                            Name = name,
                            Version = registered,
                            Locale = locale,
                            Manufacturer = manufacturer,
                            BuildDate = buildDate,
                            InstallDir = versionKey.GetValue(Constants.RegistryInstallDir) as string
                        };
                        if (registered == version)
                            previous = description;
                        else
                            others.Add(description);
                    }
                }
            }
            return previous != null;
        }
    }
}
