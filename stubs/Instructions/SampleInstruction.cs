/*
 * A sample install instruction, standing in for a real product's: installs a small product's files
 * into <install folder>\LANG\<locale>, writes its licences and registers the version; an uninstall
 * removes them again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Instructions.StepActions;
using InstInterface;
using InstInterface.Requirements;

namespace Instructions
{
    public class SampleInstruction : IProductInstallInstruction
    {
        /// <summary>
        /// key=value lines beside the assembly that set custom params.
        /// </summary>
        private const string ParamsFileName = "Instructions.params";

        private const string MainFileName = "SampleNotes.cmd";

        private readonly Dictionary<string, string> customParams = new Dictionary<string, string>();

        private readonly List<StepAction> doneSteps = new List<StepAction>();

        public SampleInstruction()
        {
            ProductDescription = new ProductDescription
            {
                Name = "Sample Notes",
                Version = "1.2.0",
                Locale = "ru",
                Manufacturer = "SampleSoft",
                BuildDate = new DateTime(2026, 7, 15),
                ProductSize = 1,
                TypeID = 1
            };
            Licenses = new List<ILicense>();

            var paramsFile = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), ParamsFileName);
            if (File.Exists(paramsFile))
            {
                foreach (var line in File.ReadAllLines(paramsFile))
                {
                    var separator = line.IndexOf('=');
                    if (separator > 0)
                        customParams[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
        }

        public ProductDescription ProductDescription { get; }

        public ProductInstructionStatusEnum Status { get; set; }

        public IProductInstallInstructionProcessor InstructionProcessor { get; set; }

        public bool OnlyUpdateOldVersion => false;

        public ProductDescription UpdatedProduct { get; set; }

        public bool UninstallIsDeleteFromAppData { get; set; }

        public bool UninstallIsDeleteFromProgramFiles { get; set; }

        public List<ILicense> Licenses { get; }

        public int SaleId { get; set; }

        public Dictionary<string, string> ProductShortcuts =>
            new Dictionary<string, string> { { ProductDescription.Name, MainFilePath } };

        /// <summary>
        /// The folder with the product's files: the updated version's for an update, otherwise
        /// LANG\&lt;locale&gt; in the folder that the host gives.
        /// </summary>
        internal string InstallFolder
        {
            get
            {
                if (Status == ProductInstructionStatusEnum.Update)
                    return UpdatedProduct.InstallDir;
                var root = Status == ProductInstructionStatusEnum.Uninstall ? InstructionProcessor.ChosenPath : InstructionProcessor.InstallPath;
                return Path.Combine(root, "LANG", ProductDescription.Locale);
            }
        }

        internal string MainFilePath => Path.Combine(InstallFolder, MainFileName);

        internal string RegistryKeyPath =>
            $@"Software\{ProductDescription.Manufacturer}\{ProductDescription.Locale}\{ProductDescription.Name}\{ProductDescription.Version}";

        public string GetCustomParam(string name)
        {
            return customParams.TryGetValue(name, out var value) ? value : null;
        }

        public void AddCustomParam(string name, string value)
        {
            customParams[name] = value;
        }

        public List<ProductRequirement> GetRequirements()
        {
            return new List<ProductRequirement> { new NetFramework48Requirement() };
        }

        public ProcessDescription GetRunAfterProcess()
        {
            return new ProcessDescription { Path = MainFilePath };
        }

        public void DoActions()
        {
            var steps = Status == ProductInstructionStatusEnum.Uninstall
                ? new StepAction[] { new RemoveProduct(this), new UnregisterVersion(this) }
                : new StepAction[] { new CopyPayload(this), new WriteLicenses(this), new RegisterVersion(this) };
            doneSteps.Clear();
            for (var i = 0; i < steps.Length; i++)
            {
                if (InstructionProcessor.IsAbortedByUser)
                {
                    InstructionProcessor.InstallProcessError(steps[i].Name + ": операция прервана пользователем");
                    return;
                }
                try
                {
                    steps[i].Do();
                    doneSteps.Add(steps[i]);
                }
                catch (Exception e)
                {
                    Logger.Write(steps[i].Name, e);
                    InstructionProcessor.InstallProcessError(steps[i].Name + ": " + e.Message);
                    return;
                }
                InstructionProcessor.ReportProgress(steps[i].Name, (i + 1) * 100 / steps.Length);
            }
            InstructionProcessor.InstallProcessDone(true);
        }

        public void RollbackActions()
        {
            for (var i = doneSteps.Count - 1; i >= 0; i--)
            {
                try
                {
                    doneSteps[i].Undo();
                }
                catch (Exception e)
                {
                    Logger.Write("Откат: " + doneSteps[i].Name, e);
                }
            }
            doneSteps.Clear();
            InstructionProcessor.InstallProcessDone(false);
        }
    }
}
