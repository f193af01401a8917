/*
 * Part of the sample install instruction: removes the registration of the uninstalled version.
 */
using Microsoft.Win32;

namespace Instructions.StepActions
{
    public class UnregisterVersion : StepAction
    {
        public UnregisterVersion(SampleInstruction instruction) : base(instruction)
        {
        }

        public override string Name => "Удаление регистрации";

        public override void Do()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Instruction.RegistryKeyPath, false);
        }

        /// <summary>
        /// The removed registration goes with the removed files and is not put back.
        /// </summary>
        public override void Undo()
        {
        }
    }
}
