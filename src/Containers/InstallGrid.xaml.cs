using System.Windows.Controls;

namespace InstHostWpf.Containers
{
    /// <summary>
    /// Row of the product list that installs the product.
    /// </summary>
    public partial class InstallGrid : Grid
    {
        public InstallGrid()
        {
            InitializeComponent();
        }
    }
}
