/*
 * Part of the sample install instruction: one step of an install or an uninstall.
 */
namespace Instructions.StepActions
{
    public abstract class StepAction
    {
        protected StepAction(SampleInstruction instruction)
        {
            Instruction = instruction;
        }

        protected SampleInstruction Instruction { get; }

        /// <summary>
        /// Shown in the progress and before ':' in an error; holds no ':' itself.
        /// </summary>
        public abstract string Name { get; }

        public abstract void Do();

        /// <summary>
        /// Removes what Do did.
        /// </summary>
        public abstract void Undo();
    }
}
