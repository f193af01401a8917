using System.Windows.Controls;

namespace InstHostWpf.Containers
{
    /// <summary>
    /// Row of the product list that updates an installed version.
    /// </summary>
    public partial class UpdateControl : Grid
    {
        public UpdateControl()
        {
            InitializeComponent();
        }
    }
}
