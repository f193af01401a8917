/*
 * Part of the sample install instruction: removes the installed files, the whole product folder or
 * the application-data folder as the user chose.
 */
using System;
using System.IO;

namespace Instructions.StepActions
{
    public class RemoveProduct : StepAction
    {
        public RemoveProduct(SampleInstruction instruction) : base(instruction)
        {
        }

        public override string Name => "Удаление файлов";

        public override void Do()
        {
            var folder = Instruction.UninstallIsDeleteFromProgramFiles
                ? Instruction.InstructionProcessor.ChosenPath
                : Instruction.InstallFolder;
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);

            var appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Instruction.ProductDescription.Manufacturer, Instruction.ProductDescription.Name);
            if (Instruction.UninstallIsDeleteFromAppData && Directory.Exists(appData))
                Directory.Delete(appData, true);
        }

        /// <summary>
        /// Removed files can't be put back.
        /// </summary>
        public override void Undo()
        {
        }
    }
}
