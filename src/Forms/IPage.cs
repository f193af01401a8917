namespace InstHostWpf.Forms
{
    /// <summary>
    /// A wizard step that can be skipped, run without UI, prepared, paused and resumed.
    /// </summary>
    public interface IPage
    {
        /// <summary>
        /// Checks the need for the program, the next step
        /// </summary>
        /// <returns>Need for a session?</returns>
        bool IsWorkNeeded();

        /// <summary>
        /// Performs an operation without a UI
        /// </summary>
        void DoWork();

        /// <summary>
        /// Prepares the object for work
        /// </summary>
        void Prepare(object param = null);

        /// <summary>
        /// Pause option for page interaction
        /// </summary>
        void Pause();

        /// <summary>
        /// Continue option for page interaction
        /// </summary>
        void Continue();
    }
}
