/*
 * Loads the sample instruction against different registered versions, params file contents and
 * settings. It checks the status the loader picks, the other versions it lists and the path it
 * chooses. Each test sets up the registry before Load, because the loader reads registration while
 * it loads. Version 1.2.0 is the sample's own version, the key its install writes; any other
 * number counts as another version.
 */
using System;
using System.IO;
using InstInterface;
using Microsoft.Win32;
using Xunit;

namespace InstHostWpf.Tests
{
    /// <summary>
    /// What the start decides from the registered versions of the product.
    /// </summary>
    public class InstructionLoaderTests : HostTestBase
    {
        [Fact]
        public void CleanRegistryInstalls()
        {
            var loader = Load(new TestProcessor());

            Assert.Equal(ProductInstructionStatusEnum.Install, loader.product.Status);
            Assert.Empty(loader.OtherProducts);
        }

        [Fact]
        public void InstalledVersionIsReinstalledInItsFolder()
        {
            var processor = new TestProcessor { InstallPath = WorkFolder };
            var product = Load(processor).product;
            product.DoActions();
            Assert.True(processor.Done);
            Assert.True(File.Exists(product.GetRunAfterProcess().Path));
            // RegisterVersion writes no IS_INSTALLED value, and CheckProductRegistration skips a
            // version without it, so the test sets the value itself.
            Registry.CurrentUser.OpenSubKey(ProductKey + @"\1.2.0", true).SetValue("IS_INSTALLED", true);

            // The first load happened before the version was registered, so a fresh loader is
            // needed to see it.
            ResetSingletons();
            var loader = Load(new TestProcessor());

            Assert.Equal(ProductInstructionStatusEnum.Reinstall, loader.product.Status);
            Assert.Equal(WorkFolder, loader.ChoosenPath);
        }

        [Fact]
        public void OtherVersionLeavesStatusUnknown()
        {
            // Only another version is registered, so CheckProductRegistration returns false with a
            // single entry in its list of others.
            Register("1.1.0", @"C:\Apps\LANG\ru", SampleBuildDate);

            var loader = Load(new TestProcessor());

            Assert.Equal(ProductInstructionStatusEnum.Unknown, loader.product.Status);
            Assert.Single(loader.OtherProducts);
        }

        [Fact]
        public void UpdateParamUpdatesNewestOtherVersion()
        {
            // The params file asks for an update. With several other versions registered, the
            // newest one is expected to be the one updated.
            File.WriteAllText(ParamsFile, "StatusOfInstruction=" + Constants.CreateUpdateForInteractiveProduct);
            Register("1.1.0", @"C:\Old\LANG\ru", SampleBuildDate);
            Register("1.3.0", @"C:\Release\LANG\ru", SampleBuildDate);
            Register("1.3.0beta1", @"C:\Beta\LANG\ru", SampleBuildDate);

            var loader = Load(new TestProcessor());

            Assert.Equal(ProductInstructionStatusEnum.Update, loader.product.Status);
            Assert.Equal("1.3.0", loader.product.UpdatedProduct.Version);
            // The expected order ranks a release above its own beta of the same number, and both
            // above the older version.
            Assert.Equal(new[] { "1.3.0", "1.3.0beta1", "1.1.0" }, loader.OtherProducts.ConvertAll(p => p.Version));
        }

        [Fact]
        public void UninstallOfSameBuildCutsPathAtLanguageFolder()
        {
            // Same version and same build date as the sample, so uninstall goes ahead. ChosenPath
            // is cut before the LANG folder: C:\Apps\Sample\LANG\ru gives C:\Apps\Sample.
            InstHost.AppSettings.Instance.Uninstall = true;
            Register("1.2.0", @"C:\Apps\Sample\LANG\ru", SampleBuildDate);
            var processor = new TestProcessor();

            var loader = Load(processor);

            Assert.Equal(ProductInstructionStatusEnum.Uninstall, loader.product.Status);
            Assert.Equal(@"C:\Apps\Sample", processor.ChosenPath);
        }

        [Fact]
        public void UninstallOfAnotherBuildReinstalls()
        {
            InstHost.AppSettings.Instance.Uninstall = true;
            // The registered build is one day older than the sample's, so the loader is expected
            // to reinstall and to leave ChosenPath unset.
            Register("1.2.0", @"C:\Apps\Sample\LANG\ru", SampleBuildDate.AddDays(-1));
            var processor = new TestProcessor();

            var loader = Load(processor);

            Assert.Equal(ProductInstructionStatusEnum.Reinstall, loader.product.Status);
            Assert.Null(processor.ChosenPath);
        }

        [Fact]
        public void ExternalInstructionsAreLoadedFromBesideTheProgram()
        {
            // With this flag set, the instructions come from beside the program, yet on a clean
            // registry the same sample still loads for install.
            EntryPoint.ExtInstallInstruction = true;

            var loader = Load(new TestProcessor());

            Assert.Equal("Sample Notes", loader.product.ProductDescription.Name);
            Assert.Equal(ProductInstructionStatusEnum.Install, loader.product.Status);
        }
    }
}
