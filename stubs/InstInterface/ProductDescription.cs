/*
 * Stand-in for the maker's InstInterface library: the description of a product version.
 */
using System;

namespace InstInterface
{
    public class ProductDescription
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string Locale { get; set; }

        public string Manufacturer { get; set; }

        public DateTime BuildDate { get; set; }

        public string InstallDir { get; set; }

        /// <summary>
        /// Size of the installed product in MiB.
        /// </summary>
        public long ProductSize { get; set; }

        public int TypeID { get; set; }
    }
}
