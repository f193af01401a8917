/*
 * Stand-in for the maker's InstInterface library: what an install instruction calls back in the host
 * and reads from it.
 */
namespace InstInterface
{
    public interface IProductInstallInstructionProcessor
    {
        /// <summary>
        /// The folder chosen for an install or a reinstall.
        /// </summary>
        string InstallPath { get; }

        /// <summary>
        /// The folder of the installed product that an uninstall removes.
        /// </summary>
        string ChosenPath { get; set; }

        /// <summary>
        /// Set when the user stops the run; the instruction checks it between steps.
        /// </summary>
        bool IsAbortedByUser { get; }

        void ReportProgress(string operationName, int progressState, bool writeToLog = true);

        /// <summary>
        /// Reports a failure as "step: reason".
        /// </summary>
        void InstallProcessError(string errorMessage);

        void InstallProcessDone(bool isSuccess);
    }
}
