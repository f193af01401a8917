/*
 * Starts every test from a clean host and supplies a processor that records how a run ends. The
 * base class resets before each test and again on Dispose: it deletes the whole SampleSoft
 * registry tree and the params file, and clears the static instance field of four host singletons.
 * Dispose also deletes the per-test WorkFolder. Parallel runs are disabled because the registry,
 * the params file and the singletons are shared by every test class.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using InstHostWpf.Services;
using InstInterface;
using Microsoft.Win32;
using SupportLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstHostWpf.Tests
{
    /// <summary>
    /// Starts each test as a fresh run of the host: singletons reset, no registration of the sample
    /// product and no custom params file.
    /// </summary>
    public abstract class HostTestBase : IDisposable
    {
        /// <summary>
        /// The same path that Utils.CheckProductRegistration opens: Software, then manufacturer,
        /// locale and name.
        /// </summary>
        protected const string ProductKey = @"Software\SampleSoft\ru\Sample Notes";
        /// <summary>
        /// Tests shift this build date to make a registered build differ from the sample's.
        /// </summary>
        protected static readonly DateTime SampleBuildDate = new DateTime(2026, 7, 15);
        /// <summary>
        /// The loader reads custom params from this file. Reset deletes it so that a test which
        /// writes it affects no other test.
        /// </summary>
        protected static readonly string ParamsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Instructions.params");
        /// <summary>
        /// A separate GUID-named folder for each test instance, created only by the tests that need
        /// one.
        /// </summary>
        protected readonly string WorkFolder = Path.Combine(Path.GetTempPath(), "insthost-tests", Guid.NewGuid().ToString("N"));

        protected HostTestBase()
        {
            Reset();
        }

        public virtual void Dispose()
        {
            Reset();
            if (Directory.Exists(WorkFolder))
                Directory.Delete(WorkFolder, true);
        }

        /// <summary>
        /// The loader is a singleton, so a test that changes the registry after loading calls
        /// ResetSingletons before loading again.
        /// </summary>
        internal static InstructionLoader Load(IProductInstallInstructionProcessor processor)
        {
            var loader = InstructionLoader.GetInstance();
            loader.LoadSoftInstructions(processor);
            return loader;
        }

        /// <summary>
        /// Registers an installed version as the instruction and the installation page leave it.
        /// </summary>
        protected static void Register(string version, string installDir, DateTime buildDate)
        {
            // CreateSubKey creates any missing parent keys, so Register also works on a cleaned
            // registry.
            using (var key = Registry.CurrentUser.CreateSubKey(ProductKey + @"\" + version))
            {
                // A bool passed to SetValue is stored as the string True, which bool.TryParse in
                // CheckProductRegistration accepts.
                key.SetValue("IS_INSTALLED", true);
                // Tests pass installDir ending in LANG and the locale, so this gives the main-file
                // form that the constant documents.
                key.SetValue(Utils.Constants.RegistryPathToInstallFolder, installDir + @"\SampleNotes.cmd");
                key.SetValue(Utils.Constants.RegistryRequiredAdmRights, "True");
                // The round-trip format in the invariant culture matches how
                // CheckProductRegistration parses the date back.
                key.SetValue(Utils.Constants.RegistryBuildDate, buildDate.ToString("o", CultureInfo.InvariantCulture));
                key.SetValue(Utils.Constants.RegistryInstallDir, installDir);
            }
        }

        private static void Reset()
        {
            // With false, a tree that is already missing raises no error. This also drops every
            // registered version of every SampleSoft product.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\SampleSoft", false);
            File.Delete(ParamsFile);
            ResetSingletons();
        }

        /// <summary>
        /// Forgets what this run loaded, as a new start of the host does.
        /// </summary>
        protected static void ResetSingletons()
        {
            // Each type must keep its singleton in a private static field named exactly instance.
            // Otherwise GetField gives null and SetValue throws.
            foreach (var singleton in new[] { typeof(InstructionLoader), typeof(AuthorizationService), typeof(PathValidationService), typeof(RequirementService) })
                singleton.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Settings that tests flip are set back, so an uninstall or external-instruction test
            // does not leak into the next test.
            InstHost.AppSettings.Instance.Uninstall = false;
            EntryPoint.ExtInstallInstruction = false;
        }
    }

    /// <summary>
    /// The host side of an install run, as the installation page is.
    /// </summary>
    public class TestProcessor : IProductInstallInstructionProcessor
    {
        public string InstallPath { get; set; }

        public string ChosenPath { get; set; }

        public bool IsAbortedByUser { get; set; }

        /// <summary>
        /// Null until InstallProcessDone is called, then whether the run succeeded.
        /// </summary>
        public bool? Done { get; private set; }

        public void ReportProgress(string operationName, int progressState, bool writeToLog = true)
        {
        }

        public void InstallProcessError(string errorMessage)
        {
            // Throwing turns any error the instruction reports into a test failure at the point
            // where it happens.
            throw new InvalidOperationException(errorMessage);
        }

        public void InstallProcessDone(bool isSuccess)
        {
            Done = isSuccess;
        }
    }
}
