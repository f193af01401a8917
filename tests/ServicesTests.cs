/*
 * Tests four host services against the test processor loaded through the base class: the
 * requirement check over a software list, path validation with folder creation, registry writes
 * with and without key creation, and phrase lookup.
 */
using System;
using System.IO;
using InstHostWpf.Services;
using Instructions;
using InstInterface;
using Xunit;

namespace InstHostWpf.Tests
{
    /// <summary>
    /// The system check, the folder check, the registry helpers and the page phrases.
    /// </summary>
    public class ServicesTests : HostTestBase
    {
        [Fact]
        public void SystemCheckReportsMissingRequirementOnce()
        {
            var service = RequirementService.GetInstance();
            var defined = 0;
            service.Soft = new System.Collections.Generic.List<IProductInstallInstruction> { Load(new TestProcessor()).product, new SampleInstruction() };
            // Defined is a callback counted here to prove Define raises it exactly once.
            service.Defined = () => defined++;

            service.Define();

            Assert.Equal(1, defined);
            Assert.True(service.ContainsMissing);
            var requirement = Assert.Single(service.Requirements);
            Assert.False(string.IsNullOrEmpty(requirement.WarningText));
            Assert.False(service.NeedReboot);
        }

        [Fact]
        public void FolderCheckAcceptsDrivePathAndCreatesMissingFolder()
        {
            Load(new TestProcessor());
            var service = PathValidationService.GetInstance();
            // A drive prefix followed by the 32 hex digits of a fresh GUID gives a name that
            // cannot already exist, so FolderNotFound is reliably reached.
            var folder = "Z:" + Guid.NewGuid().ToString("N");

            // A bare drive, and a path whose drive letter lacks its colon, are both rejected as
            // Incorrect.
            service.Path = "C:";
            Assert.Equal(PathState.Incorrect, service.CurrentPathState);
            service.Path = @"C\Program Files";
            Assert.Equal(PathState.Incorrect, service.CurrentPathState);

            service.Path = folder;
            Assert.Equal(PathState.FolderNotFound, service.CurrentPathState);
            try
            {
                Assert.True(service.CreateFolder());
                Assert.True(Directory.Exists(folder));
                // A second call returns false because the folder now exists.
                Assert.False(service.CreateFolder());
            }
            finally
            {
                // Runs even when an assertion fails, so the created folder is removed.
                Directory.Delete(folder);
            }
        }

        [Fact]
        public void RegistryWriteCreatesMissingKeyOnlyWhenAsked()
        {
            const string key = @"Software\SampleSoft\RegistryActionsTest";

            // Without create the write to an absent key fails and leaves no key, while with
            // create: true the key is made and the value reads back.
            Assert.False(RegistryActions.WriteValueToSubKey(key, "Value", "1"));
            Assert.False(RegistryActions.IsSubKeyExists(key));

            Assert.True(RegistryActions.WriteValueToSubKey(key, "Value", "2", create: true));
            Assert.Equal("2", RegistryActions.GetSubKeyValue(key, "Value"));
        }

        [Fact]
        public void TranslatorGivesShippedPhrases()
        {
            Assert.Equal("Продолжить", Translator.GetPhrase("button_continue"));
            // The license_file phrase must name a file present beside the test binaries.
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Translator.GetPhrase("license_file"))));
        }
    }
}
