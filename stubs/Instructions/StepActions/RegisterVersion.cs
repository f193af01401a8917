/*
 * Part of the sample install instruction: registers the installed version under
 * HKCU\Software\<manufacturer>\<locale>\<name>\<version>.
 */
using System.Globalization;
using Microsoft.Win32;
using SupportLib;

namespace Instructions.StepActions
{
    public class RegisterVersion : StepAction
    {
        private static readonly string[] values =
        {
            Utils.Constants.RegistryPathToInstallFolder,
            Utils.Constants.RegistryRequiredAdmRights,
            Utils.Constants.RegistryBuildDate,
            Utils.Constants.RegistryInstallDir
        };

        public RegisterVersion(SampleInstruction instruction) : base(instruction)
        {
        }

        public override string Name => "Регистрация версии";

        public override void Do()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Instruction.RegistryKeyPath))
            {
                key.SetValue(Utils.Constants.RegistryPathToInstallFolder, Instruction.MainFilePath);
                key.SetValue(Utils.Constants.RegistryRequiredAdmRights, bool.TrueString);
                key.SetValue(Utils.Constants.RegistryBuildDate,
                    Instruction.ProductDescription.BuildDate.ToString("o", CultureInfo.InvariantCulture));
                key.SetValue(Utils.Constants.RegistryInstallDir, Instruction.InstallFolder);
            }
        }

        public override void Undo()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(Instruction.RegistryKeyPath, true))
            {
                foreach (var value in values)
                    key?.DeleteValue(value, false);
            }
        }
    }
}
