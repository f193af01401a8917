/*
 * Finds the product install instruction and decides from per-user registry data whether it should
 * install, update, reinstall or uninstall. The instruction comes from Instruction*.dll files
 * beside the executable or from the built-in instructions assembly. LoadSoftInstructions picks the
 * assemblies and hands each to LoadInstruction. LoadInstruction creates the first matching
 * instruction type, attaches the processor, queries earlier registrations and stores the outcome
 * in product, ChoosenPath and OtherProducts. The single shared instance keeps that state, so
 * services such as path validation may read product only after loading has run. CompareVersions
 * orders version strings that may carry a beta suffix.
 */
using InstInterface;
using InstInterface.Requirements;
using SupportLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;

namespace InstHostWpf.Services
{
    /// <summary>
    /// Single shared instance; the constructor is private, so GetInstance is the only way to obtain
    /// it.
    /// </summary>
    class InstructionLoader
    {
        private static InstructionLoader instance;

        private InstructionLoader()
        {
            OtherProducts = new List<ProductDescription>();
        }

        /// <summary>
        /// Stays null until a matching instruction type is fully processed; once set, later
        /// matching types are ignored.
        /// </summary>
        public IProductInstallInstruction product { get; private set; }

        /// <summary>
        /// Другие версии данного продукта
        /// </summary>
        public List<ProductDescription> OtherProducts { get; private set; }
        /// <summary>
        /// Install root of a registered earlier copy, set only when the reinstall case is chosen
        /// outside uninstall mode.
        /// </summary>
        public string ChoosenPath { get; set; }

        /// <summary>
        /// Possibility to create only one instruction loader instance
        /// </summary>
        public static InstructionLoader GetInstance()
        {
            // Lazily creates the instance on first use, without locking.
            return instance ?? (instance = new InstructionLoader());
        }

        /// <summary>
        /// Load instruction of product from instruction assemblies
        /// </summary>
        public void LoadSoftInstructions(IProductInstallInstructionProcessor processor)
        {
            var interfaceNamespace = "InstInterface";
            var interfaceName = "IProductInstallInstruction";

            // External mode scans the application base directory; any DLL that fails to load or to
            // yield an instruction is logged and skipped, so one bad file does not stop the rest.
            if (EntryPoint.ExtInstallInstruction)
            {
                var directory = AppDomain.CurrentDomain.BaseDirectory;
                Logger.Write("Loaded Instructions Directory " + directory);
                var dlls = Directory.GetFiles(directory, "Instruction*.dll");
                foreach (var file in dlls)
                {
                    try
                    {
                        Assembly assembly;
                        try
                        {
                            assembly = Assembly.LoadFile(file);
                        }
                        catch (Exception e)
                        {
                            Logger.Write(String.Empty, e);
                            continue;
                        }
                        // Each assembly is offered in turn, but because product is kept once set,
                        // the first assembly that yields an instruction wins.
                        LoadInstruction(assembly, interfaceNamespace, interfaceName, processor);
                    }
                    catch (Exception e)
                    {
                        Logger.Write(String.Empty, e);
                    }
                }
            }
            else
            {
                // Otherwise the instructions come from the assembly that defines the type returned
                // by Instructions.Loader.Init().
                var assembly = Assembly.GetAssembly(Instructions.Loader.Init());
                try
                {
                    LoadInstruction(assembly, interfaceNamespace, interfaceName, processor);
                    // When no instruction was found, an exception is thrown and immediately logged
                    // below; nothing propagates and product remains null.
                    if (product == null)
                        throw new Exception();
                }
                catch (Exception e)
                {
                    Logger.Write(String.Empty, e);
                }
            }
        }

        /// <summary>
        /// Load instruction of product from DLL
        /// </summary>
        /// <param name="assembly">Loaded assembly</param>
        private void LoadInstruction(Assembly assembly, string interfaceNamespace, string interfaceName, IProductInstallInstructionProcessor processor)
        {
            foreach (var type in assembly.GetTypes())
            {
                // Matches types implementing InstInterface.IProductInstallInstruction by full name
                // and skips types declared in the InstInterface namespace itself;
                // Activator.CreateInstance then needs a public parameterless constructor.
                if (type.GetInterface(interfaceNamespace + "." + interfaceName) != null && type.Namespace != interfaceNamespace)
                {
                    var instruction = (IProductInstallInstruction)Activator.CreateInstance(type);
                    // Every matching type is instantiated, but only the first one found while
                    // product is null is configured and kept.
                    if (product == null)
                    {
                        // The product locale becomes the UI localization only when none was set
                        // before.
                        if (String.IsNullOrEmpty(UserAreaLocalization.Localization))
                            UserAreaLocalization.Localization = instruction.ProductDescription.Locale;
                        instruction.InstructionProcessor = processor;

                        Logger.Write(string.Format("Installer product {0} {1}, build date: {2}",
                            instruction.ProductDescription.Name,
                            instruction.ProductDescription.Version,
                            instruction.ProductDescription.BuildDate.ToShortDateString()));
                        ProductDescription previousProductDescription;
                        // A true result drives the reinstall and uninstall branches below; the out
                        // parameters supply the previous registration and the other registered
                        // versions.
                        var checkingResult = SupportLib.Utils.CheckProductRegistration(instruction.ProductDescription.Manufacturer, 
                                                                            instruction.ProductDescription.Locale, 
                                                                            instruction.ProductDescription.Name, 
                                                                            instruction.ProductDescription.Version, 
                                                                            out previousProductDescription,
                                                                            out var otherProducts);
                        OtherProducts = otherProducts;
                        // Arguments are swapped to sort newest first, so OtherProducts[0] is the
                        // highest version, which the update branch relies on.
                        OtherProducts.Sort((a, b) => CompareVersions(b.Version, a.Version));

                        string registryPath = null;
                        if (checkingResult)
                        {
                            // Read from HKEY_CURRENT_USER, the only hive RegistryActions uses.
                            var registryKeyPath = String.Format(@"Software\{0}\{1}\{2}\{3}", instruction.ProductDescription.Manufacturer,
                                                                                     instruction.ProductDescription.Locale,
                                                                                     instruction.ProductDescription.Name,
                                                                                     instruction.ProductDescription.Version);
                            registryPath = RegistryActions.GetSubKeyValue(registryKeyPath, SupportLib.Utils.Constants.RegistryPathToInstallFolder) as string;
                            var registryAdmRights = RegistryActions.GetSubKeyValue(registryKeyPath, SupportLib.Utils.Constants.RegistryRequiredAdmRights) as string;
                            if (registryPath != null)
                            {
                                var separator = Path.DirectorySeparatorChar;
                                // Drops the last three path segments: C:\Apps\Prod\LANG\en\bin
                                // splits into six parts, and the loop keeps parts 0 to 2 and joins
                                // them as C:\Apps\Prod; a path of three or fewer segments becomes
                                // an empty string.
                                var splittedPath = registryPath.Split(separator);
                                registryPath = string.Empty;
                                for (var i = 0; i < splittedPath.Length - 3; ++i)
                                {
                                    registryPath += splittedPath[i];
                                    if (i < splittedPath.Length - 4)
                                        registryPath += separator;
                                }
                            }
                            // A missing admin-rights value counts as true; text other than true or
                            // false makes Boolean.Parse throw, which ends this assembly's scan in
                            // the caller's catch.
                            var requireAdmContains = registryAdmRights == null ? true : Boolean.Parse(registryAdmRights);
                            // Reinstall is possible only when the registration exists, admin
                            // rights resolve to true and an install folder was recorded.
                            checkingResult = checkingResult && requireAdmContains && registryPath != null;
                        }

                        // In install mode, a complete earlier registration means reinstall into
                        // its folder. Other registered versions lead to update or an unknown
                        // status. No registration at all means a fresh install.
                        if (!InstHost.AppSettings.Instance.Uninstall)
                        {
                            if (checkingResult)
                            {
                                Logger.Write(String.Format("Previous version of product {0} {1}, build date: {2}",
                                    previousProductDescription.Name,
                                    previousProductDescription.Version,
                                    previousProductDescription.BuildDate.ToShortDateString()));
                                instruction.Status = ProductInstructionStatusEnum.Reinstall;
                                ChoosenPath = registryPath;
                                Logger.Write(String.Format("Reinstall product {0}", instruction.ProductDescription.Name));
                            }
                            else if (OtherProducts.Count > 0)
                            {
                                // Updating needs either the instruction's own flag or its
                                // StatusOfInstruction custom parameter equal to
                                // Constants.CreateUpdateForInteractiveProduct; the newest other
                                // version becomes the update target.
                                if (instruction.OnlyUpdateOldVersion || instruction.GetCustomParam("StatusOfInstruction") == Constants.CreateUpdateForInteractiveProduct)
                                {
                                    instruction.Status = ProductInstructionStatusEnum.Update;
                                    instruction.UpdatedProduct = OtherProducts[0];
                                    Logger.Write(String.Format("Update product {0}", instruction.ProductDescription.Name));
                                }
                                else
                                {
                                    instruction.Status = ProductInstructionStatusEnum.Unknown;
                                    Logger.Write(String.Format("Unknown status for product {0}", instruction.ProductDescription.Name));
                                }
                            }
                            else
                            {
                                instruction.Status = ProductInstructionStatusEnum.Install;
                                Logger.Write(String.Format("Install product {0}", instruction.ProductDescription.Name));
                            }
                        }
                        else
                        {
                            // Uninstall mode removes the product only when the registered copy has
                            // the same version and build date; any mismatch or an absent
                            // registration falls back to reinstall.
                            if (checkingResult)
                            {
                                Logger.Write(String.Format("Previous version of product {0} {1}, build date: {2}",
                                    previousProductDescription.Name,
                                    previousProductDescription.Version,
                                    previousProductDescription.BuildDate.ToShortDateString()));
                                if (CompareVersions(instruction.ProductDescription.Version, previousProductDescription.Version) == 0 &&
                                    instruction.ProductDescription.BuildDate == previousProductDescription.BuildDate)
                                {
                                    // Cuts the install directory at \LANG\<locale> and keeps the
                                    // part before it, so C:\Apps\Prod\LANG\en gives C:\Apps\Prod;
                                    // without that marker the whole directory is kept.
                                    var splitedPath = previousProductDescription.InstallDir.Split(new string[] { @"\LANG\" + previousProductDescription.Locale },
                                                                                                  StringSplitOptions.RemoveEmptyEntries);
                                    // This sets the path on the processor attached above, not
                                    // ChoosenPath on the loader.
                                    instruction.InstructionProcessor.ChosenPath = splitedPath[0];

                                    instruction.Status = ProductInstructionStatusEnum.Uninstall;
                                    Logger.Write(String.Format("Uninstall product {0}", instruction.ProductDescription.Name));
                                }
                                else
                                {
                                    instruction.Status = ProductInstructionStatusEnum.Reinstall;
                                    Logger.Write(String.Format("Reinstall product {0}", instruction.ProductDescription.Name));
                                }
                            }
                            else
                            {
                                instruction.Status = ProductInstructionStatusEnum.Reinstall;
                                Logger.Write(String.Format("Reinstall product {0}", instruction.ProductDescription.Name));
                            }
                        }
                        // Assigned last, so an exception in the steps above leaves product null.
                        product = instruction;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a negative, zero or positive value like CompareTo; the text before the first
        /// beta must parse as System.Version with two to four numeric parts, or the constructor
        /// throws.
        /// </summary>
        private static int CompareVersions(string v1, string v2)
        {
            if (v1 == v2)
                return 0;

            var tempV1 = v1;
            var betaV1 = string.Empty;
            var tempV2 = v2;
            var betaV2 = string.Empty;

            // Splits 1.2.3beta2 into 1.2.3 and beta2.
            if (v1.Contains("beta"))
            {
                tempV1 = v1.Substring(0, v1.IndexOf("beta"));
                betaV1 = v1.Substring(v1.IndexOf("beta"), v1.Length - v1.IndexOf("beta"));
            }

            if (v2.Contains("beta"))
            {
                tempV2 = v2.Substring(0, v2.IndexOf("beta"));
                betaV2 = v2.Substring(v2.IndexOf("beta"), v2.Length - v2.IndexOf("beta"));
            }

            var ver1 = new Version(tempV1);
            var ver2 = new Version(tempV2);
            // Differing numeric parts decide alone, so 1.3beta1 ranks above 1.2.9.
            if (!ver1.Equals(ver2))
            {
                return ver1.CompareTo(ver2);
            }
            else
            {
                // With equal numbers a release outranks a beta, so 1.2.3 against 1.2.3beta1 gives
                // 1; two beta suffixes are compared as culture-sensitive strings.
                if (betaV1 == string.Empty && betaV2 != string.Empty)
                    return 1;
                else if (betaV1 != string.Empty && betaV2 == string.Empty)
                    return -1;
                else
                    return betaV1.CompareTo(betaV2);
            }
        }
    }
}
