using System.Windows.Controls;

namespace InstHostWpf.Containers
{
    /// <summary>
    /// Row of the licence list.
    /// </summary>
    public partial class LicenseGrid : Grid
    {
        public LicenseGrid()
        {
            InitializeComponent();
        }
    }
}
