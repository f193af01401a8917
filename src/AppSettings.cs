namespace InstHost
{
    /// <summary>
    /// Settings of this run, set from the command line.
    /// </summary>
    class AppSettings
    {
        private static AppSettings instance;

        public static AppSettings Instance => instance ?? (instance = new AppSettings());

        /// <summary>
        /// Started to uninstall the product.
        /// </summary>
        public bool Uninstall { get; set; }
    }
}
