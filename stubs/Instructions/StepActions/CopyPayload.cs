/*
 * Part of the sample install instruction: copies the product's files, carried in the assembly, into
 * the install folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Instructions.StepActions
{
    public class CopyPayload : StepAction
    {
        private const string ResourcePrefix = "Instructions.Payload.";

        private readonly List<string> written = new List<string>();

        public CopyPayload(SampleInstruction instruction) : base(instruction)
        {
        }

        public override string Name => "Копирование файлов";

        public override void Do()
        {
            Directory.CreateDirectory(Instruction.InstallFolder);
            var assembly = typeof(CopyPayload).Assembly;
            foreach (var resource in assembly.GetManifestResourceNames().Where(name => name.StartsWith(ResourcePrefix)))
            {
                var target = Path.Combine(Instruction.InstallFolder, resource.Substring(ResourcePrefix.Length));
                using (var input = assembly.GetManifestResourceStream(resource))
                using (var output = File.Create(target))
                {
                    input.CopyTo(output);
                }
                written.Add(target);
            }
        }

        public override void Undo()
        {
            written.ForEach(File.Delete);
            written.Clear();
        }
    }
}
