/*
 * Part of the sample install instruction: writes each received licence into a .key file of the
 * install folder.
 */
using System.Collections.Generic;
using System.IO;

namespace Instructions.StepActions
{
    public class WriteLicenses : StepAction
    {
        private readonly List<string> written = new List<string>();

        public WriteLicenses(SampleInstruction instruction) : base(instruction)
        {
        }

        public override string Name => "Запись лицензий";

        public override void Do()
        {
            for (var i = 0; i < Instruction.Licenses.Count; i++)
            {
                // The host adds its licence even when it received none.
                if (Instruction.Licenses[i] == null)
                    continue;
                var keyFile = Path.Combine(Instruction.InstallFolder, $"license{i + 1}.key");
                File.WriteAllText(keyFile, Instruction.Licenses[i].Key);
                written.Add(keyFile);
            }
        }

        public override void Undo()
        {
            written.ForEach(File.Delete);
            written.Clear();
        }
    }
}
